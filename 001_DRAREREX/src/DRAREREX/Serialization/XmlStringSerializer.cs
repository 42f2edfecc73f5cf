/*
 * Keeps an XML text in a field and converts between it and an object of T using the base class's
 * XmlSerializer. Serialize writes the object into a StringWriter and stores the text, which the
 * XML property exposes. Deserialize reads an object back from the stored text, which comes either
 * from the constructor or from an earlier Serialize. Failures never throw out of these methods:
 * they are raised through the inherited OnError event and show up as false or null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;


namespace DRAREREX.Serialization
{
    /// <summary>
    /// Конвертер между XML-представлением и строкой.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "False Positive.")]
    public class XmlStringSerializer<T> : XmlValidatingSerializer<T>, ISerializer<T> where T : class, new()
    {
        /// <summary>
        /// XML.
        /// </summary>
        private string _xml;


        /// <summary>
        /// Конструктор.
        /// </summary>
        public XmlStringSerializer()
            : this(null)
        {
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public XmlStringSerializer(string xml)
            : this(xml, null)
        {
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public XmlStringSerializer(string xml, string schemaName)
            : base(schemaName)
        {
            // The schema name goes to the base class and is used only when deserializing.
            _xml = xml;
        }


        /// <summary>
        /// Получение XML.
        /// </summary>
        public string XML
        {
            get { return _xml; }
        }

        /// <summary>
        /// Преобразует объект в XML-строку.
        /// </summary>
        /// <param name="value">Объект.</param>
        /// <returns>XML.</returns>
        public static string ToXML(T value)
        {
            // The temporary serializer has no OnError subscriber, so a failure just gives a null
            // result with no report.
            XmlStringSerializer<T> serializer = new XmlStringSerializer<T>();
            serializer.Serialize(value);

            return serializer.XML;
        }

        /// <summary>
        /// Сериализация.
        /// </summary>
        /// <param name="value">Объект для сериализации.</param>
        /// <returns>true, если была произведена сериализация.</returns>
        public bool Serialize(T value)
        {
            // Cleared first so that a failed call leaves XML null instead of the previous text.
            _xml = null;

            using (StringWriter writer = new StringWriter())
            {
                // Calls the base overload that takes a TextWriter, which catches and reports its
                // own exceptions.
                if (Serialize(writer, value))
                {
                    _xml = writer.ToString();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Десериализация.
        /// </summary>        
        /// <returns>Десериализованный объект, или null, если десериализовать неудалось.</returns>
        public T Deserialize()
        {
            // A null or empty stored text returns null without raising OnError.
            if (!string.IsNullOrEmpty(_xml))
            {
                try
                {
                    using (StringReader reader = new StringReader(_xml))
                    {
                        return Deserialize(reader);
                    }
                }
                catch (Exception e)
                {
                    Error(e);
                }
            }

            return null;
        }
    }
}
