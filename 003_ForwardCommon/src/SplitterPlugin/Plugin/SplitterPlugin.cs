/*
 * Feeds incoming byte chunks to a block splitter, parses each completed block as XML, and raises
 * OnDataReady with a client key taken from that block. Data flows from ProcessData through
 * BlockSplitter.AddBytes and onSplitterDataReady to XmlGetter.GetXml, all synchronously inside the
 * ProcessData call. Parse errors travel through onXmlGetterPosError to this plugin's OnPosError.
 * The key is the first station or terminal child element found; if there is none, the address from
 * the latest info passed to ProcessData is used.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ForwardCommon.StreamProcessor;
using ForwardContracts;
using SplitterPlugin.StreamProcessor;


namespace SplitterPlugin.Plugin
{
    public class SplitterPlugin : IPosPlugin2
    {
        /// <summary>
        /// Windows code page used to decode block bytes before XML parsing, while the block markers
        /// themselves are matched as ASCII bytes.
        /// </summary>
        private const int CODE_PAGE = 1251;
        private static readonly string PLUGIN_TYPE = "SplitterPlugin";
        private static readonly string PLUGIN_DESCR = "Plugin for splitting single XML byte stream into different clients";
        
        private static readonly string BLOCK_NODE = "TransactionBlock";
        /// <summary>
        /// Markers are matched byte for byte, so an opening tag that carries attributes or
        /// whitespace never starts a block.
        /// </summary>
        private static readonly string START_BLOCK = string.Format("<{0}>",BLOCK_NODE);
        private static readonly string END_BLOCK = string.Format("</{0}>",BLOCK_NODE);

        /// <summary>
        /// These child elements are tried in this order, and the first one present supplies the
        /// client key.
        /// </summary>
        private static readonly string CLIENT_NODE = "StationNumber";
        private static readonly string CLIENT_NODE2 = "TerminalId";
        private static readonly string CLIENT_NODE3 = "Termnal";


        private List<KeyValuePair<string,object>> _out;

        private IByteStreamSplitter _splitter;
        private IXmlGetter _xmlGetter;

        public SplitterPlugin()
        {
            _splitter = new BlockSplitter(
                Encoding.ASCII.GetBytes(START_BLOCK),
                Encoding.ASCII.GetBytes(END_BLOCK));
            _xmlGetter = new XmlGetter(Encoding.GetEncoding(CODE_PAGE));
            _splitter.OnDataReady += onSplitterDataReady;
            _xmlGetter.OnPosError += onXmlGetterPosError;
        }


        public string GetPluginType()
        {
            return PLUGIN_TYPE;
        }

        public string GetFullDescription()
        {
            return PLUGIN_DESCR;
        }

        /// <summary>
        /// Set on every ProcessData call. Blocks complete inside that call, so a block spanning
        /// several chunks is tagged with the address of the chunk that finished it.
        /// </summary>
        protected  PluginAdditionalInfo PluginAdditionalInfo { get; set; }

        public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            PluginAdditionalInfo = info;
            _splitter.AddBytes(data);
        }


        private void onXmlGetterPosError(object sender, PosErrorEventArgs e)
        {
            var handler = OnPosError;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void onSplitterDataReady(object sender, DataReadyArgs e)
        {
            // Blocks are not parsed at all while nobody listens for data.
            if (OnDataReady != null)
            {
                var xml = _xmlGetter.GetXml(e.Data);

                if (xml != null)
                {
                    // The indexer returns the first child element with this name, so the document
                    // element must be TransactionBlock or the block is dropped without any event.
                    var nodeRoot = xml[BLOCK_NODE];
                    if (nodeRoot!=null)
                    {
                        var node = nodeRoot[CLIENT_NODE];
                        if (node == null)
                        {
                            node = nodeRoot[CLIENT_NODE2];
                            if (node == null)
                            {
                                node = nodeRoot[CLIENT_NODE3];
                            }
                        }
                        if (node != null)
                        {
                            OnDataReady(this,new DataReadyEventArgs(node.InnerText,xml,null));
                            return;
                        }
                        OnDataReady(this,new DataReadyEventArgs(PluginAdditionalInfo.Address.ToString(),xml ,null));
                    }
                }
            }
        }

        public event EventHandler<PosErrorEventArgs> OnPosError;

        public event EventHandler<DataReadyEventArgs> OnDataReady;

        public event EventHandler<ResponseEventArgs> OnResponse;
    }


    class SplitterReturnType : IReturnType
    {
        public long Result()
        {
            return 0;
        }

        public string GetMessageError()
        {
            return null;
        }

        public object GetErrorForPos()
        {
            return null;
        }

        public object GetErrorData()
        {
            return null;
        }
    }
}
