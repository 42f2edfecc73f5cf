/*
 * Runs XmlValidatingSerializer against a string it holds. Serialize stores the resulting XML in
 * the XML property, and Deserialize parses the stored string. Failures are reported through
 * OnError and give false or null instead of throwing. A null or empty string deserializes to null.
 */
using System;
using System.IO;

namespace DRAREREX.Serialization
{
	public class XmlStringSerializer<T> : XmlValidatingSerializer<T>, ISerializer<T>
		where T : class, new()
	{
		private string _xml;
		public XmlStringSerializer() : this(null, null) { }
		public XmlStringSerializer(string xml) : this(xml, null) { }
		public XmlStringSerializer(string xml, string schemaName) : base(schemaName)
		{
			_xml = xml;
		}
		public string XML { get { return _xml; } }

		public static string ToXML(T value)
		{
			// Returns null when serialization fails, because Serialize clears the stored XML
			// first.
			XmlStringSerializer<T> serializer = new XmlStringSerializer<T>();
			serializer.Serialize(value);
			return serializer.XML;
		}

		public bool Serialize(T value)
		{
			// Cleared first so a failed call never leaves the previous result in XML.
			_xml = null;
			using (StringWriter w = new StringWriter())
				if (Serialize(w, value))
				{
					_xml = w.ToString();
					return true;
				}
			return false;
		}

		public T Deserialize()
		{
			if (!string.IsNullOrEmpty(_xml))
				try
				{
					using (StringReader r = new StringReader(_xml))
						return Deserialize(r);
				}
				catch (Exception e) { Error(e); }
			return null;
		}
	}
}
