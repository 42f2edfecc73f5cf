/*
 * Receives raw bytes from the host, adds them as ASCII to a buffer, and cuts complete packets out
 * with the master regular expression. Each match's named groups val, cmd and str become the
 * command, the function code and the text for ThermalConverter.ToXml. The resulting XML is raised
 * through OnDataReady, tagged with the sender's address. Any exception is reported through
 * OnPosError when it has a subscriber.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ForwardContracts;


namespace ThermalPlugin
{
    public class ThermalPlugin : IPosPlugin2
    {
        /// <summary>
        /// Each plugin instance (one per device) keeps its own buffer.
        /// </summary>
        StringBuilder _parserData = new StringBuilder();
        const int MAX_PACKET = 255;

        #region IPosPlugin

        public ThermalPlugin()
        {
        }

        public string GetPluginType() { return "ThermalPlugin"; }
        public string GetFullDescription() { return "ThermalPlugin"; }
        /// <summary>
        /// Data is neither buffered nor parsed unless a DataReady handler is attached and info is
        /// given.
        /// </summary>
        public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            if (OnDataReady != null && info != null)
            {
                try
                {
                    var text = Encoding.ASCII.GetString(data);
                    _parserData.Append(text);
                    var parsText = _parserData.ToString();
                    var index = 0;

                    foreach (Match m in Regex.Matches(parsText, ThermalSettings.MasterRegexp))
                    {
                        if (m.Success)
                        {
                            // A packet that fails is reported and still leaves the buffer, so the
                            // packets after it are sent.
                            try
                            {
                                var command = m.Groups[@"val"].Value;
                                var function = m.Groups[@"cmd"].Value;
                                var packetText = m.Groups[@"str"].Value;
                                var transactionBlock = ThermalConverter.ToXml(command, function, packetText, true);
                                OnDataReady(this, new DataReadyEventArgs(info.Address.ToString(), transactionBlock, null));
                            }
                            catch (Exception e)
                            {
                                OnPosError?.Invoke(this, new PosErrorEventArgs(e));
                            }
                        }

                        // This tracks the end of the last match, so a trailing partial packet
                        // stays in the buffer for the next call.
                        index = m.Index + m.Length;
                    }
                    _parserData.Remove(0, index);
                    // If the leftover is longer than 255 characters, only its last 255 are kept,
                    // so data that never matches is discarded.
                    if (_parserData.Length > MAX_PACKET)
                        _parserData.Remove(0, _parserData.Length - MAX_PACKET);
                }
                catch (Exception e)
                {
                    OnPosError?.Invoke(this, new PosErrorEventArgs(e));
                }
            }
        }

        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<ResponseEventArgs> OnResponse;
        public event EventHandler<PosErrorEventArgs> OnPosError;
        #endregion

    }
}
