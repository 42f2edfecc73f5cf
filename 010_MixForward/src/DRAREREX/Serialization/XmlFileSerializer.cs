/*
 * Reads and writes a single T to a file path through the base class's XmlSerializer, with optional
 * schema validation on read. Every failure, file errors included, goes to OnError and yields false
 * or null instead of throwing.
 */
using System.IO;
using System;

namespace DRAREREX.Serialization
{
	public class XmlFileSerializer<T> : XmlValidatingSerializer<T>, ISerializer<T>
		where T: class, new()
	{
		private string _fileName;

		public XmlFileSerializer(string fileName)
			: this(fileName, null)
		{

		}
		public XmlFileSerializer(string fileName, string schemaName)
			: base(schemaName)
		{
			_fileName = fileName;
		}

		public bool Serialize(T value)
		{
			try
			{
				// StreamWriter with only a path overwrites any existing file.
				using (StreamWriter w = new StreamWriter(_fileName))
				{
					return Serialize(w, value);
				}
			}
			catch (Exception e)
			{
				Error(e);
			}
			return false;
		}

		public T Deserialize()
		{
			try
			{
				using (StreamReader r = new StreamReader(_fileName))
				{
					return Deserialize(r);
				}
			}
			catch (Exception e)
			{
				Error(e);
			}
			return null;
		}
	}
}
