/*
 * Receives raw terminal bytes in Translate, buffers them as ASCII text and treats each CR or LF as
 * the end of one feed line. A line that fits the code, message and device-id pattern goes to
 * Process. Process builds an XML TransactionBlock, lets the code's ProcessElement fill it through
 * the shared AlohaProcessor, and adds the document to out_Val keyed by device id. Partial lines
 * stay buffered between Translate calls, and failures inside Process are raised as OnPosError
 * events rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ForwardContracts;

namespace AlohaSpyPlugin
{
    public class AlohaSpyPlugin : ForwardContracts.IPosPlugin, ForwardContracts.IBasePosPlugin
    {
        /// <summary>
        /// Once the buffer holds more than this many characters without a terminator, it is
        /// discarded and buffering restarts.
        /// </summary>
        private readonly int BUFFER_LENGTH = 1000;
        /// <summary>
        /// A line is a two-character code, a tab-separated message and a trailing numeric device
        /// id. Because msg is greedy it keeps every tab except the last one before the id, which is
        /// why Translate trims tabs from it.
        /// </summary>
        private readonly Regex _rx = new Regex(@"(?<code>.{2})\t+(?<msg>.+)\t+\s*(?<id>[0-9]+)$");

        private StringBuilder _inputDataBuffer = new StringBuilder();
        private AlohaProcessor _processor = new AlohaProcessor();

        #region Implementation of IBasePosPlugin

        public string GetFullDescription()
        {
            return "Implementation of the AlohaSpy protocol V.1";
        }

        public string GetPluginType()
        {
            return "AlohaSpyPlugin";
        }

        public IReturnType Translate(object in_Val, ref List<KeyValuePair<string, object>> out_Val)
        {
            byte[] buffer = in_Val as byte[];

            if (buffer != null)
            {
                foreach (byte b in buffer)
                {
                    byte[] oneByte = { b };

                    // CR and LF both end a line; a CRLF pair leaves an empty second line that
                    // fails the pattern and is skipped.
                    if (b == 10 || b == 13)
                    {
                        string source = _inputDataBuffer.ToString();
                        // The buffer is cleared before matching, so a line that does not fit the
                        // pattern is dropped.
                        _inputDataBuffer.Length = 0;

                        Match match = _rx.Match(source);

                        if (match.Success)
                        {
                            string id = match.Groups["id"].Value;
                            string code = match.Groups["code"].Value;
                            string msg = match.Groups["msg"].Value;
                            msg = msg.Trim(new char[] {'\t'});
                            
                            Process(source, id, code, msg, ref out_Val);
                        }
                    }
                    else
                    {
                        if (_inputDataBuffer.Length > BUFFER_LENGTH)
                        {
                            _inputDataBuffer.Length = 0;
                        }

                        _inputDataBuffer.Append(Encoding.ASCII.GetString(oneByte));
                    }
                }
            }

            // Always reports result 0 with the original input, whether or not any line was
            // processed.
            return new AlohaSpyReturnType(0, in_Val);
        }

        protected void Process(string source, string id, string code, string msg, ref List<KeyValuePair<string, object>> out_Val)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode rootNode = doc.AppendChild(doc.CreateElement(AlohaXmlParams.TRANSACTIONBLOCK));
                rootNode.AppendChild(doc.CreateElement(AlohaXmlParams.SOURCE)).InnerText = source.Replace('\t', ' ');
                rootNode.AppendChild(doc.CreateElement(AlohaXmlParams.DEVICEID)).InnerText = id;

                // Unknown codes are turned into an exception so they reach OnPosError like other
                // failures.
                if (!_processor._processElements.ContainsKey(code))
                    throw new Exception(String.Format("Unknown command '{0}' from source '{1}'", code, source.Replace('\t', ' ')));
                                
                _processor._processElements[code].Call(doc, rootNode, msg, code);
                // The document is added before item_total is computed, and the item_total element
                // is then appended to this same document object.
                out_Val.Add(new KeyValuePair<string, object>(id, doc));

                XmlNode node_item_price = rootNode.SelectSingleNode(AlohaXmlParams.ITEM_PRICE);
                XmlNode node_item_count = rootNode.SelectSingleNode(AlohaXmlParams.ITEM_COUNT);

                // Only handlers that write both item fields, such as IT and VX, get an item_total
                // here.
                if ((node_item_price != null) && (node_item_count != null))
                {
                    rootNode.AppendChild(doc.CreateElement(AlohaXmlParams.ITEM_TOTAL)).InnerText = _processor.GetTotal(node_item_price.InnerText, node_item_count.InnerText);
                }
            }
            catch (Exception e)
            {
                // Without a subscriber the error is not reported anywhere.
                if (OnPosError != null)
                {
                    OnPosError(this, new PosErrorEventArgs(e));
                }
            }
        }

        public event EventHandler<PosErrorEventArgs> OnPosError;

        #endregion
    }
}
