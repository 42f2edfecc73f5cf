/*
 * Element names for the TransactionBlock document, where Command{0} and Item{0} are format
 * patterns that take a running index.
 */
namespace ThermalPlugin
{
    class ThremalXmlConst
    {
        public const string FUNCTIONNUMBER = "FunctionNumber";
        public const string FUNCTIONAME = "FunctionName";
        public const string FUNCTIONCODE = "FunctionCode";
        public const string TRANSACTIONBLOCK = "TransactionBlock";
        public const string TRANSACTIONTIMESTAMP = "TransactionTimestamp";
        public const string TAG_COMMAND = "Command{0}";
        public const string TAG_ITEMS = "Items";
        public const string TAG_ITEM = "Item{0}";

    }
}
