/*
 * Builds one XML document per record with a TransactionBlock root. The constructor adds
 * FunctionNumber, FunctionName and a local-time TransactionTimestamp with milliseconds. Each
 * AddValue call then appends one text element, so the order in which the caller adds values fixes
 * the order of fields in the output.
 */
using System;
using System.Xml;

namespace AriusPlugin
{
    internal class TransactionBlock
    {
        private const string TRANSACTION_BLOCK = "TransactionBlock";
        private const string FUNCTION_NUMBER = "FunctionNumber";
        private const string FUNCTION_NAME = "FunctionName";
        private const string TIMESTAMP = "TransactionTimestamp";
        private const string TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";

        public XmlDocument Xml { get; private set; }

        public TransactionBlock(string functionNumber, string functionName)
        {
            Xml = new XmlDocument();
            Xml.AppendChild(Xml.CreateElement(TRANSACTION_BLOCK));
            AddValue(FUNCTION_NUMBER, functionNumber);
            AddValue(FUNCTION_NAME, functionName);
            AddValue(TIMESTAMP, DateTime.Now.ToString(TIME_FORMAT));
        }

        public void AddValue(string name, string value)
        {
            XmlElement element = Xml.CreateElement(name);
            element.InnerText = value;
            Xml.DocumentElement.AppendChild(element);
        }
    }
}
