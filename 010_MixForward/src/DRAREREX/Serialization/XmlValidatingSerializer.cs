/*
 * Wraps XmlSerializer for T and reports every exception and schema validation error through
 * OnError instead of throwing, so callers only see false or null. When a schema path is given,
 * deserialization reads through a validating XmlReader built for that schema.
 */
using DRAREREX.Misc;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System;


namespace DRAREREX.Serialization
{
	public interface ISerializer<T>
	{
		bool Serialize(T value);

		T Deserialize();
	}

	public class XmlValidatingSerializer<T> : IErrorReporter
		where T: class, new()
	{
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
				XmlReaderSettings readerSettings = null;
				// Validation applies only with a schema name; otherwise the settings stay null and
				// a plain reader is created.
				if (!string.IsNullOrEmpty(_schemaName))
				{
					readerSettings = new XmlReaderSettings();
					// With a handler attached, validation errors are reported instead of thrown,
					// so reading continues and an invalid document can still produce an object.
					readerSettings.ValidationEventHandler += new ValidationEventHandler(validationEvent);
					readerSettings.ValidationType = ValidationType.Schema;
					// A null namespace argument makes the schema set use the schema's own target
					// namespace.
					readerSettings.Schemas.Add(null, _schemaName);
				}
				using (XmlReader reader = XmlReader.Create(r, readerSettings))
				{
					// The "as" cast yields null if the XML describes some other type.
					return serializer.Deserialize(reader) as T;
				}
			}
			catch (Exception e)
			{
				Error(e);
			}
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
			// Formats the message followed by source URI, line and column, each on its own line.
			if (e == null)
				return string.Empty;
			return string.Format("{1}{0}File: {2}{0}Line: {3}{0}Column: {4}",
									Environment.NewLine,
									e.Message, e.Exception.SourceUri,
									e.Exception.LineNumber, e.Exception.LinePosition);
		}


		XmlSerializer serializer
		{
			// _serializer is static, so all instances for the same T share one lazily created
			// XmlSerializer.
			get
			{
				if (_serializer == null)
					_serializer = new XmlSerializer(typeof(T));
				return _serializer;
			}
		}

		static XmlSerializer _serializer;
	}
}
