/*
 * Keeps one T as XML text in memory. Serialize replaces XML with the new result, Deserialize reads
 * back from it, and ToXML is a one-shot helper.
 */
using System.IO;
using System;

namespace DRAREREX.Serialization
{
	public class XmlStringSerializer<T> : XmlValidatingSerializer<T>, ISerializer<T>
		where T: class, new()
	{
		private string _xml;

		public XmlStringSerializer()
			: this(null, null)
		{ }
		public XmlStringSerializer(string xml)
			: this(xml, null)
		{
		}
		public XmlStringSerializer(string xml, string schemaName)
			: base(schemaName)
		{
			_xml = xml;
		}

		public string XML
		{
			get { return _xml; }
		}


		public static string ToXML(T value)
		{
			// Returns null on failure; nobody is subscribed to this temporary instance's OnError,
			// so the cause is not reported.
			XmlStringSerializer<T> serializer = new XmlStringSerializer<T>();
			serializer.Serialize(value);
			return serializer.XML;
		}

		public bool Serialize(T value)
		{
			// XML is cleared first, so after a failed call XML is null rather than holding the
			// previous result.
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
			// Null or empty XML returns null without raising OnError.
			if (!string.IsNullOrEmpty(_xml))
			{
				try
				{
					using (StringReader r = new StringReader(_xml))
					{
						return Deserialize(r);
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
