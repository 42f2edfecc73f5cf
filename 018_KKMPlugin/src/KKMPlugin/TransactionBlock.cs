/*
 * Builds one XML record per packet. The record has a TransactionBlock root with FunctionNumber,
 * FunctionName and a local timestamp, followed by one child per AddValue call in call order. Each
 * value has its escape sequences decoded before it is stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;


namespace KKMPlugin
{
    class TransactionBlock
    {
        private const string TRANSACTION_BLOCK = "TransactionBlock";
        private const string FUNCTION_NUMBER = "FunctionNumber";
        private const string FUNCTION_NAME = "FunctionName";
        private const string TIMESTAMP = "TransactionTimestamp";
        private const string TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff"; //iso 8601 (yyyy-MM-ddTHH:mm:ss.ssssss-HH:mm) but without timezone

        /// <summary>
        /// Matches &amp; followed by exactly two hex digits, and captures the digits as val.
        /// </summary>
        Regex _regex = new Regex(@"\&(?<val>[0-9a-fA-F]{2})");

        public XmlDocument Xml { get; private set; }

        public TransactionBlock(int functionNumber, string functionName)
        {
            Xml = new XmlDocument();
            var rootElement = Xml.CreateElement(TRANSACTION_BLOCK);
            Xml.AppendChild(rootElement);
            AddValue(FUNCTION_NUMBER, functionNumber.ToString()); //атрибут типа операции у КПК
            AddValue(FUNCTION_NAME, functionName);
            // Local clock time with milliseconds and no time zone offset.
            AddValue(TIMESTAMP, DateTime.Now.ToString(TIME_FORMAT));            
        }

        public void AddValue(string name, string value)
        {
            Dictionary<string, string> foundEscape = new Dictionary<string, string>();
            // These replacements run before the regex, which would otherwise read &451 as &45
            // followed by a literal 1 and read &B8 as a single byte.
            value = value.Replace("&451", "ё"); //В разных пакетах разные кода букв ё
            value = value.Replace("&B8", "ё"); //В разных пакетах разные кода букв ё
            for (var match = _regex.Match(value); match.Success; match = match.NextMatch())
            {
                var escape = match.Groups["val"].Value;
                var b = Convert.ToByte(escape, 16);
                var newSymbol = Encoding.ASCII.GetString(new[] { b });
                escape = "&" + escape;                
                // Keyed by the escape text, so a repeated escape is stored once and the loop below
                // replaces every occurrence: &41 appearing twice becomes A twice.
                foundEscape[escape] = newSymbol;
            }

            //заменим все найденные escape-последовательности
            var newValue = value;
            foreach (var keyvalue in foundEscape)
            {
                newValue = newValue.Replace(keyvalue.Key, keyvalue.Value);
            }

            // The name becomes the element name, so field names from kkm.xml must be valid XML
            // names or CreateElement throws.
            var valueElement = Xml.CreateElement(name);
            valueElement.InnerText = newValue;
            Xml.DocumentElement.AppendChild(valueElement);
        }

    }

}
