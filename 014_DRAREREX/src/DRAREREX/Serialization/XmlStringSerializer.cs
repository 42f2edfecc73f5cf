/*
 * Serializes a T to an XML string and back, keeping the last XML in the instance. The actual
 * conversion and the optional schema validation come from the base class; this layer only moves
 * text through StringWriter and StringReader. Failures return false or null and are reported
 * through the inherited OnError event.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using DRAREREX.Misc;

namespace DRAREREX.Serialization
{
    public class XmlStringSerializer<T> : XmlValidatingSerializer<T>, ISerializer<T> where T : class, new()
    {
        #region Fields

        private string _xml;

        #endregion

        #region ctors
        public XmlStringSerializer()
            : this(null, null)
        {
        }

        public XmlStringSerializer(string xml)
            : this(xml, null)
        {
        }

        public XmlStringSerializer(string xml, string schemaName)
            : base(schemaName)
        {
            _xml = xml;
        }
        #endregion

        #region Properties

        public string XML
        {
            get
            {
                return _xml;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when serialization fails, because Serialize clears XML first.
        /// </summary>
        public static string ToXML(T value)
        {
            XmlStringSerializer<T> serializer = new XmlStringSerializer<T>();
            serializer.Serialize(value);
            return serializer.XML;
        }

        public bool Serialize(T value)
        {
            // Cleared first so a failed call never leaves the previous XML in place.
            _xml = null;
            using (StringWriter w = new StringWriter())
            {
                if (Serialize(w, value))
                {
                    _xml = w.ToString();
                    return true;
                }
                return false;
            }
        }

        public T Deserialize()
        {
            // Empty or null XML gives null without raising OnError.
            if (!String.IsNullOrEmpty(_xml))
            {
                try
                {
                    using (StringReader r = new StringReader(_xml))
                    {
                        return Deserialize(r);
                    }
                }
                catch(Exception e)
                {
                    Error(e);
                }
            }
            return null;
        }

        #endregion
    }
}
