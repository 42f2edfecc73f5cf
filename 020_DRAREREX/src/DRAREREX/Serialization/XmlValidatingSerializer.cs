/*
 * Wraps an XmlSerializer for T that is built on first use. Because the field is static inside a
 * generic class, one serializer is kept per T. With a schema name, deserialization checks the
 * input against that schema file. Validation problems are sent to OnError and reading continues.
 * Exceptions are reported the same way, and the methods return false or null.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

using DRAREREX.Misc;

namespace DRAREREX.Serialization
{
	public class XmlValidatingSerializer<T> : IErrorReporter
		where T : class, new()
	{
		private string _schemaName;

		private static XmlSerializer _serializer;
		private XmlSerializer serializer
		{
			get
			{
				if (_serializer == null)
				{ _serializer = new XmlSerializer(typeof(T)); }
				return _serializer;
			}
		}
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
				// Null settings give a default reader without validation.
				XmlReaderSettings settings = null;
				if (!string.IsNullOrEmpty(_schemaName))
				{
					settings = new XmlReaderSettings();
					// With a handler attached, schema errors go to the handler instead of being
					// thrown, so deserialization still returns a value.
					settings.ValidationEventHandler += validationEvent;
					settings.ValidationType = ValidationType.Schema;
					settings.Schemas.Add(null, _schemaName);
				}

				using (XmlReader reader = XmlReader.Create(r, settings))
					return serializer.Deserialize(reader) as T;
			}
			catch (Exception e) { Error(e); }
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
			if (e == null)
				return string.Empty;

			// Argument 1 comes first, so the message is followed by File, Line and Column, each on
			// its own line.
			return string.Format("{1}{0}File: {2}{0}Line: {3}{0}Column: {4}", Environment.NewLine, e.Message, e.Exception.SourceUri, e.Exception.LineNumber, e.Exception.LinePosition);
		}
	}
}
