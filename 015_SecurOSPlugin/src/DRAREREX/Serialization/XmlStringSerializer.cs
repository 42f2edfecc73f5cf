/*
 * Serializes objects to XML text and back, keeping the text in an instance field instead of a
 * file. Serialize stores the result in XML, and Deserialize reads the stored text, so a call to
 * Deserialize must follow a constructor or a Serialize call that supplied the text. Failures are
 * not thrown; they go out through the inherited OnError event.
 */
using System;
using System.IO;

namespace DRAREREX.Serialization
{
    // XmlSerializer for working with values, not files
    public class XmlStringSerializer<T>
        : XmlValidatingSerializer<T>, ISerializer<T> where T : class, new()
    {
        private string _xml;

        public XmlStringSerializer(
            )
            : this(
            null/*xml*/,
            null/*validate schema*/
            )
        {
        }

        public XmlStringSerializer(
            string xml)
            : this(
            xml,
            null/*validate schema*/
            )
        {
        }

        public XmlStringSerializer(
            string xml,
            string schemaName
            )
            : base(schemaName)
        {
            _xml = xml;
        }

        public string XML
        {
            get { return _xml; }
        }

        /// <summary>
        /// Returns null when serialization fails, and the error goes to a temporary instance that
        /// has no OnError subscribers.
        /// </summary>
        public static string ToXML(T value)
        {
            var serializer = new XmlStringSerializer<T>();
            serializer.Serialize(value);
            return serializer.XML;
        }

        public bool Serialize(T value)
        {
            // The old text is cleared first so that a failed call leaves XML null instead of
            // holding the previous result.
            _xml = null;

            using (var writer = new StringWriter())
            {
                if (Serialize(writer, value))
                {
                    _xml = writer.ToString();
                    return true;
                }

                return false;
            }
        }

        public T Deserialize()
        {
            // Null or empty text returns default(T), which is null for this class-constrained T,
            // and no error is reported.
            if (!string.IsNullOrEmpty(_xml))
            {
                try
                {
                    using (var reader = new StringReader(_xml))
                    {
                        return Deserialize(reader);
                    }
                }
                catch (Exception ex)
                {
                    Error(ex);
                }
            }

            return default(T);
        }

    }
}
