/*
 * Decodes one block of bytes with a fixed text encoding and parses it into an XmlDocument. Any
 * failure from decoding or parsing is raised through OnPosError and becomes a null result, so
 * callers only need a null check.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using ForwardContracts;

namespace SplitterPlugin.StreamProcessor
{
    class XmlGetter:IXmlGetter
    {
        private Encoding _encoding;

        public XmlGetter(Encoding encoding)
        {
            _encoding = encoding;
        }

        public XmlDocument GetXml(byte[] data)
        {
            try
            {
                using (var ms = new MemoryStream(data))
                {
                    using(var sr = new StreamReader(ms,_encoding))
                    {
                        var xml = new XmlDocument();
                        // With no resolver, external resources such as DTDs are not fetched while
                        // the document loads.
                        xml.XmlResolver = null;
                        xml.Load(sr);
                        return xml;
                    }
                }
            }
            catch (Exception ex)
            {
                if (OnPosError != null)
                {
                    OnPosError(this, new PosErrorEventArgs(ex));
                }
            }
            return null;
        }

        public event EventHandler<PosErrorEventArgs> OnPosError;
    }
}
