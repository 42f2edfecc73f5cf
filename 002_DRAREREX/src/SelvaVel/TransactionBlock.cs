/*
 * Builds one XML document whose root TransactionBlock element holds a flat list of named text
 * elements, beginning with the function number and the function name.
 */
using System.Xml;

namespace SelvaVel
{
    // Класс конструирования пакета данных в формате xml
    internal class TransactionBlock
    {
        public XmlDocument Xml { get; private set; }

        private const string TRANSACTION_BLOCK = "TransactionBlock";

        private const string FUNCTION_NUMBER = "FunctionNumber";

        private const string FUNCTION_NAME = "FunctionName";
        
        public TransactionBlock(int functionNumber, string functionName)
        {
            // Каждый пакет начинается с элемента TransactionBlock
            Xml = new XmlDocument();
            // The root must exist before AddValue runs, because AddValue appends to
            // DocumentElement.
            Xml.AppendChild(Xml.CreateElement(TRANSACTION_BLOCK));
            AddValue(FUNCTION_NUMBER, functionNumber.ToString());
            AddValue(FUNCTION_NAME, functionName);
        }

        // Добавление данных в качестве пар "свойство" -> "значение"
        public void AddValue(string name, string value)
        {
            // CreateElement throws on a name that is not a valid XML name; InnerText escapes the
            // value's markup characters.
            XmlElement element = Xml.CreateElement(name);
            element.InnerText = value;
            Xml.DocumentElement.AppendChild(element);
        }
    }
}
