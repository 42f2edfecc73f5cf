/*
 * Element names shared by the plugin, ProcessElement and AlohaProcessor. ITEM_PRICE and ITEM_COUNT
 * must equal the regex group names AlohaProcessor writes as element names, or Process will not
 * find them to compute item_total.
 */
namespace AlohaSpyPlugin
{
    public static class AlohaXmlParams
    {
        public static readonly string FUNCTIONNUMBER = "FunctionNumber";
        public static readonly string FUNCTIONCODE = "FunctionCode";
        public static readonly string TRANSACTIONBLOCK = "TransactionBlock";
        public static readonly string SOURCE = "Source";
        public static readonly string DEVICEID = "DeviceID";
        public static readonly string CHECKNUMBER = "check_number";
        public static readonly string ITEM_PRICE = "item_price";
        public static readonly string ITEM_COUNT = "item_count";
        public static readonly string ITEM_TOTAL = "item_total";
    }
}
