/*
 * Serializes and deserializes a type with XmlSerializer, either through an in-memory string or
 * through supplied readers and writers, with optional validation against an XSD schema. Exceptions
 * are caught and raised through the OnError event as ContainingEventArgs, and the methods return
 * null or false instead. XmlStringSerializer keeps the last XML text in _xml, which the
 * constructor or Serialize sets and Deserialize reads.
 */
using DRAREREX.Misc;
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DRAREREX.Serialization
{
    public class XmlStringSerializer<T> : XmlValidatingSerializer<T>, ISerializer<T> where T : class, new()
    {
        string _xml;

        /// <summary>
        /// With no XML given, the string starts empty, so Deserialize returns null until Serialize
        /// runs.
        /// </summary>
        public XmlStringSerializer() : this(null, null) { }

        public XmlStringSerializer(string xml) : this(xml, null) { }

        public XmlStringSerializer(string xml, string schemaName) : base(schemaName) { _xml = xml; }

        public string XML { get { return _xml; } }

        /// <summary>
        /// Returns null when serialization fails, because Serialize clears _xml before writing.
        /// </summary>
        public static string ToXML(T value)
        {
            XmlStringSerializer<T> serializer = new XmlStringSerializer<T>();
            serializer.Serialize(value);
            return serializer.XML;
        }

        public bool Serialize(T value)
        {
            _xml = null;
            using (StringWriter w = new StringWriter())
            {
                if (Serialize(w, value))
                {
                    _xml = w.ToString();
                    return true;
                }
                else return false;
            }
        }

        public T Deserialize()
        {
            // Null or empty input returns null without reporting an error; Setup treats that
            // result as invalid settings.
            if (!string.IsNullOrEmpty(_xml))
            {
                try
                {
                    using (StringReader r = new StringReader(_xml))
                        return Deserialize(r);
                }
                catch (Exception e) { Error(e); }
            }
            return null;
        }
    }

    public class XmlValidatingSerializer<T> : IErrorReporter where T : class, new()
    {
        string _schemaName;

        public XmlValidatingSerializer(string schemaName)
        {
            _schemaName = schemaName;
        }

        public bool Serialize(TextWriter w, T value)
        {
            try
            {
                serializer.Serialize(w, value);
                return true;
            }
            catch (Exception e) { Error(e); }
            return false;
        }

        public T Deserialize(TextReader r)
        {
            try
            {
                // With no schema name, settings stays null and XmlReader.Create uses its defaults,
                // so no validation takes place.
                XmlReaderSettings settings = null;
                if (!string.IsNullOrEmpty(_schemaName))
                {
                    settings = new XmlReaderSettings();
                    settings.ValidationEventHandler += validationEvent;
                    settings.ValidationType = ValidationType.Schema;
                    // The schema is loaded from the path or URI in schemaName on every call; a
                    // null namespace makes the schema's own target namespace apply.
                    settings.Schemas.Add(null, _schemaName);
                }
                using (XmlReader reader = XmlReader.Create(r, settings))
                    return serializer.Deserialize(reader) as T;
            }
            catch (Exception e) { Error(e); }
            // Validation errors go to OnError through the handler but do not stop deserialization;
            // only exceptions lead to this null.
            return null;
        }

        public event ContainingEventHandler<Exception> OnError;

        protected void Error(Exception e)
        {
            CSU.Call(this, OnError, e);
        }

        private void validationEvent(object sender, ValidationEventArgs e)
        {
            Error(new Exception(getErrorMessage(e)));
        }

        private string getErrorMessage(ValidationEventArgs e)
        {
            // Puts the message, source file, line and column on separate lines.
            if (e == null)
                return string.Empty;
            else
                return string.Format("{1}{0}File: {2}{0}Line: {3}{0}Column: {4}", Environment.NewLine, e.Message, e.Exception.SourceUri, e.Exception.LineNumber, e.Exception.LinePosition);
        }

        /// <summary>
        /// Static for each closed generic type, so all serializers for the same T share one
        /// XmlSerializer, created on first use.
        /// </summary>
        static XmlSerializer _serializer;

        private XmlSerializer serializer
        {
            get
            {
                if (_serializer == null)
                    _serializer = new XmlSerializer(typeof(T));
                return _serializer;
            }
        }
    }
}
