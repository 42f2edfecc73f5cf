/*
 * Serializes and deserializes T through one XmlSerializer per closed T, optionally checking input
 * against an XSD. Every failure is caught, reported through OnError and turned into false or null,
 * so callers check return values instead of catching exceptions.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using DRAREREX.Misc;

namespace DRAREREX.Serialization
{
    // XmlSerializer like XmlSerializer but can output errors via an event and validate schema
    public class XmlValidatingSerializer<T> : IErrorReporter where T : class, new()
    {
        /// <summary>
        /// Static in a generic class, so each T gets its own serializer, shared by all instances of
        /// that T.
        /// </summary>
        private static XmlSerializer _serializer;
        private string _schemaName;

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
            catch (Exception ex)
            {
                Error(ex);
            }

            return false;
        }

        public T Deserialize(TextReader r)
        {
            try
            {
                XmlReaderSettings settings = null;
                // Validation runs only when a schema name is given; Schemas.Add loads the schema
                // from that location and takes its target namespace from the schema itself.
                if (!string.IsNullOrEmpty(_schemaName))
                {
                    settings = new XmlReaderSettings();
                    // With a handler attached, validation problems are passed to OnError and
                    // reading continues instead of throwing.
                    settings.ValidationEventHandler += validationEvent;
                    settings.ValidationType = ValidationType.Schema;
                    settings.Schemas.Add(null, _schemaName);
                }

                using (XmlReader reader = XmlReader.Create(r, settings))
                {
                    // The `as` cast yields null if the deserialized object is not a T.
                    return serializer.Deserialize(reader) as T;
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }

            return null;
        }

        #region IErrorReporter

        public event ContainingEventHandler<Exception> OnError;

        protected void Error(Exception e)
        {
            CSU.Call(this, OnError, e);
        }

        #endregion

        private void validationEvent(object sender, ValidationEventArgs e)
        {
            Error(new Exception(getErrorMessage(e)));
        }

        private string getErrorMessage(ValidationEventArgs e)
        {
            if (e == null)
                return string.Empty;

            // Produces the message followed by lines for "File:", "Line:" and "Column:", for
            // example the message, then "Line: 3", then "Column: 7".
            return string.Format("{1}{0}File: {2}{0}Line: {3}{0}Column: {4}", Environment.NewLine, e.Message,
                e.Exception.SourceUri, e.Exception.LineNumber, e.Exception.LinePosition);
        }

        private XmlSerializer serializer
        {
            get
            {
                // Built on first use, because constructing an XmlSerializer for a type is costly,
                // and then reused.
                if (_serializer == null)
                    _serializer = new XmlSerializer(typeof(T));

                return _serializer;
            }
        }
    }
}
