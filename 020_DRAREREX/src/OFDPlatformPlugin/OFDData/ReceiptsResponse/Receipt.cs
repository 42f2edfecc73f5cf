/*
 * Receipt is filled from the receipts JSON, whose root object is ReceiptData with its receipts
 * array. Serialized through XmlRoot, a receipt becomes the TransactionBlock of the opening event.
 * Every property except items is written, and the plugin sends items separately.
 */
using System.Xml.Serialization;

namespace OFDPlatformPlugin.OFDData.ReceiptsResponse
{
    [XmlRoot("TransactionBlock")]
    public class Receipt
    {
        #region PROPERTIES
        public int provisionSum { get; set; }
        public int shiftNumber { get; set; }
        public string fiscalDriveNumber { get; set; }
        public object[] modifiers { get; set; }
        public string @operator { get; set; }
        /// <summary>
        /// Also copied into the closing event as text.
        /// </summary>
        public long rqId { get; set; }
        public int requestNumber { get; set; }
        public int ecashTotalSum { get; set; }
        public int fiscalDocumentNumber { get; set; }
        public int taxationType { get; set; }
        public int ndsNo { get; set; }
        /// <summary>
        /// Kept out of the XML so the opening event holds only receipt fields; each item becomes
        /// its own event.
        /// </summary>
        [XmlIgnore]
        public Item[] items { get; set; }
        public string userInn { get; set; }
        public int creditSum { get; set; }
        /// <summary>
        /// Key of every event raised for this receipt.
        /// </summary>
        public string kktRegId { get; set; }
        public string kktName { get; set; }
        public string receiptDate { get; set; }
        public int receiptCode { get; set; }
        public string rqDate { get; set; }
        public int cashTotalSum { get; set; }
        public int totalSum { get; set; }
        public object[] stornoItems { get; set; }
        public long fiscalSign { get; set; }
        public int operationType { get; set; }
        public int prepaidSum { get; set; }
        public string user { get; set; }
        #endregion
    }

    public class ReceiptData
    {
        public Receipt[] receipts { get; set; }
    }
}
