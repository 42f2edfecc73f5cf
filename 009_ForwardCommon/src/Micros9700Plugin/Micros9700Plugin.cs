/*
 * Turns the terminal's byte stream into event notifications. ProcessData keeps two line buffers
 * across calls, so a line may span several chunks. On each CR or LF it tests the filtered line for
 * the marker, raises OnDataReady with the two-digit code and the raw line, then clears both
 * buffers.
 */
using ForwardCommon.StreamProcessor;
using ForwardContracts;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Micros9700Plugin
{
    public class Micros9700Plugin : IPosPlugin2
    {
        /// <summary>
        /// Holds every byte of the current line, including skipped control bytes and the
        /// terminating CR or LF, and is the text sent with the event.
        /// </summary>
        private readonly StringBuilder _rawStringBuilder = new StringBuilder();
        private readonly StringBuilder _stringBuilder = new StringBuilder();

        private readonly Regex _regex = new Regex("EVENT108(?<id>[0-9]{2})");

        public Micros9700Plugin() { }

        public string GetPluginType() { return "Micros9700Plugin"; }

        public string GetFullDescription() { return "Micros9700 splitter"; }


        public void ProcessData(byte[] data,
            PluginAdditionalInfo info)
        {
            foreach (byte b in data)
            {

                _rawStringBuilder.Append(
                    Encoding.ASCII.GetString(new[] { b }));
                // Bytes 0 to 4 and 28 stay out of the filtered line, so they cannot split the
                // marker, but remain in the raw text.
                if (b > 4 && b != 28)
                {
                    if (b == 0x0D || b == 0x0A)
                    {
                        string line = _stringBuilder.ToString();
                        // An LF right after a CR meets an empty filtered line and only clears the
                        // buffers.
                        if (!string.IsNullOrEmpty(line))
                        {
                            // The marker may sit anywhere in the line; for "AB EVENT10842 X" the
                            // code is "42".
                            Match match = _regex.Match(line);
                            if (match.Success)
                            {
                                string id = match.Groups["id"].Value;
                                if (OnDataReady != null)
                                {
                                    OnDataReady(this, new DataReadyEventArgs(id, _rawStringBuilder.ToString()));
                                }
                            }
                        }
                        _stringBuilder.Length = 0;
                        _rawStringBuilder.Length = 0;
                    }
                    else
                    {
                        _stringBuilder.Append(Encoding.ASCII.GetString(new[] { b }));
                    }
                }
            }
        }

        public event EventHandler<DataReadyEventArgs> OnDataReady;

        public event EventHandler<ResponseEventArgs> OnResponse;

        public event EventHandler<PosErrorEventArgs> OnPosError;
    }
}
