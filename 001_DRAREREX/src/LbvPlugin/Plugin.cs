/*
 * Reads till data byte by byte and turns each line that contains one of two record markers into a
 * transaction block, raised through OnDataReady with id "*". Every byte is fed to each marker
 * matcher and appended to a buffer. A CR or LF ends the line: the line is sent if a marker
 * completed somewhere in it, and then the buffer and the flag are reset. The buffer, the flag and
 * the matchers' partial-match state live in fields, so a line or marker split across two
 * ProcessData calls is still assembled. Any exception inside ProcessData is reported through
 * OnPosError instead of propagating.
 */
using ForwardCommon.StreamProcessor;
using ForwardContracts;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using DRAREREX.Misc;
using ForwardCommon;

namespace LbvPlugin
{
    internal class Plugin : IPosPlugin2
    {
        private const int FUNCTION_NUMBER = 1;
        private const string FUNCTION_NAME = "Info";
        private const string VALUE_PARAM = "Value";
        /// <summary>
        /// Set once either marker completes and stays set until the next line end, so one marker is
        /// enough to send the whole line.
        /// </summary>
        private bool _allow;

        public event EventHandler<DataReadyEventArgs> OnDataReady;

        //не нужно
        public event EventHandler<ResponseEventArgs> OnResponse { add { } remove { } }

        public event EventHandler<PosErrorEventArgs> OnPosError;

        /// <summary>
        /// Holds the bytes of the current line since the last CR or LF, including any text that
        /// came before the marker.
        /// </summary>
        private List<byte> _buffer = new List<byte>();
        private List<CPatStr> _patterns = new List<CPatStr>();    

        public Plugin()
        {
            string[] startPatterns = { "$SXHDM", "$SXDBT" };

            foreach (string marker in startPatterns)
            {
                CPatStr pattern = new CPatStr();

                byte[] buffer = Encoding.ASCII.GetBytes(marker);
                pattern.Set(buffer);

                _patterns.Add(pattern);
            }
        }

        #region IPosPlugin Members

        public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            try
            {
                for (int i = 0; i < data.Length; i++)
                {   
                    foreach (var pattern in _patterns)
                    {
                        // Every matcher gets every byte, with no early exit, so each keeps its
                        // partial-match state in step with the stream.
                        if (pattern.Find(data[i]))
                        {
                            _allow = true;            
                        }
                    }

                    //собираем буфер
                    _buffer.Add(data[i]);                    

                    // 10 and 13 are ASCII LF and CR. For a CR LF pair, the CR sends the line and
                    // the lone LF becomes an unflagged line that is dropped.
                    if (data[i] == 10 || data[i] == 13)
                    {
                        if (_allow && _buffer.Count > 0)
                        {
                            TransactionBlock block = new TransactionBlock(FUNCTION_NUMBER, FUNCTION_NAME);

                            // The value includes the terminating CR or LF byte itself.
                            block.AddValue(VALUE_PARAM, Encoding.ASCII.GetString(_buffer.ToArray()));

                            sendBlock("*", block);
                        }

                        // The reset happens on every line end, whether or not the line was sent,
                        // so a flag never carries over to the next line.
                        _buffer.Clear();
                        _allow = false;
                    }
                }
            }
            catch (Exception e)
            {
                // A null data array also lands here, as does any exception thrown by an
                // OnDataReady handler; the buffer and flag keep whatever state the processed bytes
                // left.
                onError(e);
            }
        }

        public string GetPluginType()
        {
            return "LbvPlugin";
        }

        public string GetFullDescription()
        {
            return "Lbv";
        }

        #endregion

        private void sendBlock(string id, TransactionBlock block)
        {
            // With no subscriber the block is simply not delivered.
            CSU.Call(this, OnDataReady, 
                        new DataReadyEventArgs(id, block.Xml, null));
        }

        private void onError(Exception ex)
        {
            CSU.Call(this, OnPosError, new PosErrorEventArgs(ex));
        }

    }
}
