/*
 * Wraps XmlSerializer for T with optional validation against one schema. Errors never escape:
 * Serialize returns false and Deserialize returns null, each after raising OnError. One
 * XmlSerializer per type T is created on first use and shared by all instances for that T.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using DRAREREX.Misc;

namespace DRAREREX.Serialization
{
    public class XmlValidatingSerializer<T> : IErrorReporter where T: class, new()
    {
        #region Fields

        private string _schemaName;
        /// <summary>
        /// Static in a generic class, so there is one per T.
        /// </summary>
        private static System.Xml.Serialization.XmlSerializer _serializer;

        #endregion

        #region ctors
        public XmlValidatingSerializer(string schemaName)
        {
            _schemaName = schemaName;
        }

        #endregion

        #region Methods

        public bool Serialize(TextWriter w, T value)
        {
            try
            {
                serializer.Serialize(w, value);
                return true;
            }
            catch (Exception e)
            {
                Error(e);
            }
            return false;
        }

        public T Deserialize(TextReader r)
        {
            try
            {
                // Null settings give a default reader with no validation.
                XmlReaderSettings settings = null;
                if (!String.IsNullOrEmpty(_schemaName))
                {
                    settings = new XmlReaderSettings();
                    // With a handler attached, schema errors go to OnError instead of throwing, so
                    // an invalid document can still be deserialized.
                    settings.ValidationEventHandler += new ValidationEventHandler(validationEvent);
                    settings.ValidationType = ValidationType.Schema;
                    // A null target namespace means the schema's own targetNamespace is used;
                    // schemaName is loaded as a path or URI.
                    settings.Schemas.Add(null, _schemaName);
                }
                using (XmlReader reader = XmlReader.Create(r, settings))
                {
                    return serializer.Deserialize(reader) as T;
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
            return null;
        }

        #endregion

        #region IErrorReporter

        public event ContainingEventHandler<Exception> OnError;

        #endregion

        #region Helpers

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
            if (e == null)
            {
                return String.Empty;
            }
            // The message comes first, then File, Line and Column, each on its own line.
            return String.Format("{1}{0}File: {2}{0}Line: {3}{0}Column: {4}", Environment.NewLine, e.Message, e.Exception.SourceUri, e.Exception.LineNumber, e.Exception.LinePosition);
        }

        private System.Xml.Serialization.XmlSerializer serializer
        {
            get
            {
                if (_serializer == null)
                {
                    _serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                }
                return _serializer;
            }
        }

        #endregion

    }
}
