/*
 * Builds a small XML document with a root TransactionBlock element. The constructor first adds
 * FunctionNumber, FunctionName and the current local time as TransactionTimestamp. AddValue then
 * appends more child elements in call order, and the result is read through Xml.
 */
using System;
using System.Xml;

namespace SecurOSPlugin
{
    class TransactionBlock
    {
        private const string TRANSACTION_BLOCK = "TransactionBlock";
        private const string FUNCTION_NUMBER = "FunctionNumber";
        private const string FUNCTION_NAME = "FunctionName";
        private const string TIMESTAMP = "TransactionTimestamp";
        /// <summary>
        /// Local time with milliseconds; colons are fine here because the value is element text,
        /// not a file name.
        /// </summary>
        private const string TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";

        public XmlDocument Xml { get; private set; }

        public TransactionBlock(int functionNumber, string functionName)
        {
            Xml = new XmlDocument();
            Xml.AppendChild(Xml.CreateElement(TRANSACTION_BLOCK));
            AddValue(FUNCTION_NUMBER, functionNumber.ToString());
            AddValue(FUNCTION_NAME, functionName);
            AddValue(TIMESTAMP, DateTime.Now.ToString(TIME_FORMAT));
        }

        public void AddValue(string name, string value)
        {
            XmlElement e = Xml.CreateElement(name);
            // InnerText escapes markup characters, so any string value is stored as plain text.
            e.InnerText = value;
            // DocumentElement exists because the constructor appends the root before any AddValue
            // call.
            Xml.DocumentElement.AppendChild(e);
        }
    }
}
