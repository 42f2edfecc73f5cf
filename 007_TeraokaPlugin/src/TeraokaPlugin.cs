/*
 * Turns ASCII text sent by the scale into XML sales records. Bytes from successive ProcessData
 * calls are joined in one buffer. Each CRLF-ended line leaves the buffer and is matched on its own
 * by a single regex that pulls out the fields, which are raised through OnDataReady. Errors are
 * raised through OnPosError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ForwardContracts;

namespace TeraokaPlugin
{
    class TeraokaXmlConst
    {
        public const string FUNCTIONNUMBER = "FunctionNumber";
        public const string TRANSACTIONBLOCK = "TransactionBlock";
        public const string ENDOFSTRING = "\r\n";
    }

    public class TeraokaPluginClass : IPosPlugin2
    {
        /// <summary>
        /// Buffer size cap in characters. Past it, only the last 255 characters are kept.
        /// </summary>
        const int MAX_PACKET = 255;
        StringBuilder _parserData = new StringBuilder();
        public TeraokaPluginClass() { }
        public string GetPluginType()
        {
            return "TeraokaPlugin";
        }
        /// <summary>
        /// The item code must be at least six digits and follow a non-digit character. Count, total
        /// and price are each digits, a comma, then digits. Two more comma-separated fields must
        /// follow.
        /// </summary>
        static readonly Regex _rgx = new Regex("[^0-9](?<item_code>\\d{6,}),(?<item_name>.*),(?<item_count>\\d*,\\d*),(?<item_total>\\d*,\\d*),(?<item_price>\\d*,\\d*),.*,.*");
        /// <summary>
        /// Includes "0", the whole match, which the loop skips. The other names become XML element
        /// names.
        /// </summary>
        static private string[] _names = _rgx.GetGroupNames();
        public string GetFullDescription()
        {
            return "TeraokaPlugin";
        }

        public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            // With no DataReady subscriber or no info, incoming bytes are discarded and never
            // buffered.
            if (OnDataReady != null && info != null)
            {
                try
                {
                    string str = Encoding.ASCII.GetString(data);
                    _parserData.Append(str);
                    string full_data = _parserData.ToString();
                    int ind;
                    while ((ind = full_data.IndexOf(TeraokaXmlConst.ENDOFSTRING)) != -1)
                    {
                        // Matches the text before the first CRLF only; the line and its CRLF
                        // leave the buffer whether it matches or not.
                        Match match = _rgx.Match(full_data.Substring(0, ind));
                        full_data = _parserData.Remove(0, ind + TeraokaXmlConst.ENDOFSTRING.Length).ToString();
                        if (match.Success == true)
                        {
                             var xmlDocument = new XmlDocument();
                             var transactionBlock = xmlDocument.AppendChild(xmlDocument.CreateElement(TeraokaXmlConst.TRANSACTIONBLOCK));
                             var functionNumber = transactionBlock.AppendChild(xmlDocument.CreateElement(TeraokaXmlConst.FUNCTIONNUMBER));
                             functionNumber.InnerText = "1";
                            foreach (string name in _names)
                            {
                                if (name != "0")
                                    transactionBlock.AppendChild(xmlDocument.CreateElement(name)).InnerText = match.Groups[name].Value;
                            }

                            OnDataReady(this, new DataReadyEventArgs(info.Address.ToString(), xmlDocument, null));
                        }
                    }

                    if (_parserData.Length > MAX_PACKET)
                        _parserData.Remove(0, _parserData.Length - MAX_PACKET);
                }
                catch (Exception ex)
                {
                    // Also catches exceptions thrown by OnDataReady handlers, since they run
                    // inside the try.
                    if (OnPosError != null)
                        OnPosError(this, new PosErrorEventArgs(ex));
                }
            }          
        }

        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<ResponseEventArgs> OnResponse;
        public event EventHandler<PosErrorEventArgs> OnPosError;
    }
}
