/*
 * Builds a flat XML document whose root TransactionBlock element gets one child element per value.
 * The constructor adds the function number, the function name and a timestamp, and each AddValue
 * call appends another child after them in call order.
 */
using System;
using System.Xml;

namespace LbvPlugin
{
    /// <summary>
    /// XML-блок транзакции.
    /// </summary>
    internal class TransactionBlock
    {
        private const string TRANSACTION_BLOCK = "TransactionBlock";
        private const string FUNCTION_NUMBER = "FunctionNumber";
        private const string FUNCTION_NAME = "FunctionName";
        private const string TIMESTAMP = "TransactionTimestamp";
        /// <summary>
        /// Local time down to milliseconds, with a literal T between the date and the time.
        /// </summary>
        private const string TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";

        /// <summary>
        /// XML-документ блока.
        /// </summary>
        public XmlDocument Xml { get; private set; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="functionNumber">Номер функции.</param>
        /// <param name="functionName">Имя функции.</param>
        public TransactionBlock(int functionNumber, string functionName)
        {
            Xml = new XmlDocument();
            // The root must exist before the AddValue calls below, since AddValue appends to
            // DocumentElement.
            Xml.AppendChild(Xml.CreateElement(TRANSACTION_BLOCK));

            AddValue(FUNCTION_NUMBER, functionNumber.ToString());
            AddValue(FUNCTION_NAME, functionName);
            // Taken once at construction, so it marks when the block was built, not when it is
            // sent.
            AddValue(TIMESTAMP, DateTime.Now.ToString(TIME_FORMAT));
        }

        /// <summary>
        /// Добавить значение в блок.
        /// </summary>
        /// <param name="name">Имя элемента.</param>
        /// <param name="value">Значение.</param>
        public void AddValue(string name, string value)
        {
            XmlElement element = Xml.CreateElement(name);
            // Setting InnerText stores the value as text, so characters such as < or & are escaped
            // rather than parsed as markup.
            element.InnerText = value;

            Xml.DocumentElement.AppendChild(element);
        }
    }
}
