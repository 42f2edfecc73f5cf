/*
 * One receipt line as read from the receipts JSON; XmlRoot makes it serialize as TransactionBlock
 * for the add-item event.
 */
using System.Xml.Serialization;

namespace OFDPlatformPlugin.OFDData.ReceiptsResponse
{
    [XmlRoot("TransactionBlock")]
    public class Item
    {
        public int quantity { get; set; }
        public int ndsNo { get; set; }
        public int price { get; set; }
        public string name { get; set; }
        public int sum { get; set; }
        public object[] modifiers { get; set; }
        public int productType { get; set; }
        public int paymentType { get; set; }
    }
}
