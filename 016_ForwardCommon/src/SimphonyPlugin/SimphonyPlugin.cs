/*
 * Reassembles byte frames that start with SOH and end with EOT, which may arrive split over
 * several ProcessData calls, keeps only the bytes between STX and ETX, and splits them on FS. If
 * the third field is PING, four fixed frames go back through OnResponse. If it is EVENT and there
 * are at least twelve fields, fields 5 and 11 go to OnDataReady and an acknowledgement echoing
 * field 0 is sent. Outgoing frames are built by SimphonyPacked.ToPacked or from fixed arrays, and
 * traces show control bytes as bracketed names.
 */
using ForwardContracts;
using ForwardCommon.StreamProcessor;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace SimphonyPlugin
{
    /// <summary>
    /// Framing bytes shared by the parser, the frame builder and the trace formatter.
    /// </summary>
    public class SimphonyConst
    {
        public const byte SOH = 0x01;
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte EOT = 0x04;
        public const byte FS = 28; //0x1C

        /// <summary>
        /// Status byte for a frame the plugin starts; RSP marks a reply to a received frame.
        /// </summary>
        public const byte MSG = 77; //0x4D;// MSG
        public const byte RSP = 82; //0x52;// RSP

        public const string PING_FUN = "PING";
        public const string OK_TEXT = "OK";
        public const string EVENT = "EVENT";
    }

    /// <summary>
    /// One outgoing frame: SOH, name, STX, then sequence, status, data, error code and error text
    /// joined by FS, then ETX and EOT.
    /// </summary>
    class SimphonyPacked
    {
        public string InterfaceName = string.Empty;
        public string SequenceNumber = string.Empty;
        public byte StatusByte = 0;
        public string ApplicationData = string.Empty;
        public string ErrorCode = string.Empty;
        public string ErrorText = string.Empty;

        /// <summary>
        /// Each string becomes ASCII, so characters outside ASCII are sent as '?'; empty fields
        /// still get their FS separators.
        /// </summary>
        public byte[] ToPacked()
        {
            using (var stream = new MemoryStream())
            {
                stream.WriteByte(SimphonyConst.SOH);
                var cBuff = Encoding.ASCII.GetBytes(InterfaceName);
                stream.Write(cBuff, 0, cBuff.Length);
                stream.WriteByte(SimphonyConst.STX);

                cBuff = Encoding.ASCII.GetBytes(SequenceNumber);
                stream.Write(cBuff, 0, cBuff.Length);
                stream.WriteByte(SimphonyConst.FS);

                // The status is one raw byte, not text, so it holds MSG or RSP directly.
                stream.WriteByte(StatusByte);
                stream.WriteByte(SimphonyConst.FS);
                cBuff = Encoding.ASCII.GetBytes(this.ApplicationData);
                stream.Write(cBuff, 0, cBuff.Length);
                stream.WriteByte(SimphonyConst.FS);
                cBuff = Encoding.ASCII.GetBytes(ErrorCode);
                stream.Write(cBuff, 0, cBuff.Length);
                stream.WriteByte(SimphonyConst.FS);
                cBuff = Encoding.ASCII.GetBytes(ErrorText);
                stream.Write(cBuff, 0, cBuff.Length);

                stream.WriteByte(SimphonyConst.ETX);
                stream.WriteByte(SimphonyConst.EOT);

                return stream.ToArray();
            }
        }
    }

    public class SimphonyPlugin: IPosPlugin2
    {
        /// <summary>
        /// Bytes of the frame being assembled; it lives across calls so a frame split between two
        /// reads is completed on the later one.
        /// </summary>
        readonly List<byte> _receivedBytes = new List<byte>();

        public string GetPluginType()
        {
            return "SimphonyPlugin";
        }

        public string GetFullDescription()
        {
            return "Simphony splitter";
        }


        /// <summary>
        /// Sends one frame to the host; with replaceName the bytes before STX are replaced by SOH
        /// and PluginName.
        /// </summary>
        void response(byte[] data, bool replaceName = false)
        {
            var newData = replaceName ? replaceInterfaceName(data) : data;
            // With no OnResponse subscriber the frame is dropped and nothing is traced.
            if (OnResponse != null)
            {
                Trace.WriteLine(string.Format("SimphonyPlugin: SEND ANSWER TO SIMPHONY : {0}", formattedText(newData)));
                OnResponse.Invoke(this, new ResponseEventArgs(newData));
            }
        }

        /// <summary>
        /// Keys are one-character strings of the control bytes, so they can be swapped in the
        /// decoded text.
        /// </summary>
        readonly Dictionary<string, string> _replaceStrings = new Dictionary<string, string>
        {
            {((char)SimphonyConst.SOH).ToString(), "SOH"},
            {((char) SimphonyConst.STX).ToString(), "STX"},
            {((char) SimphonyConst.ETX).ToString(), "ETX"},
            {((char) SimphonyConst.EOT).ToString(), "EOT"},
            {((char) SimphonyConst.FS).ToString(), "FS"},
        };

        /// <summary>
        /// Example: bytes 01 41 1C 42 04 give "[SOH]A[FS]B[EOT]".
        /// </summary>
        string formattedText(byte[] values)
        {
            var newStr = Encoding.ASCII.GetString(values);
            foreach (var item in _replaceStrings)
            {
                newStr = newStr.Replace(item.Key, string.Format("[{0}]", item.Value));
            }
            return newStr;
        }

        /// <summary>
        /// Acknowledges an event; the id is the first field of the received frame, so the reply
        /// carries the same sequence number.
        /// </summary>
        public void event_responce(string id)
        {
            var reply = new SimphonyPacked
            {
                InterfaceName = PluginName,
                SequenceNumber = id,
                StatusByte = SimphonyConst.RSP,
                ApplicationData = SimphonyConst.EVENT,
                ErrorCode = "0",
                ErrorText = SimphonyConst.OK_TEXT,
            };
            response(reply.ToPacked());
        }

        protected string PluginName
        {
            // Every outgoing frame carries this name, either through SimphonyPacked or through
            // replaceInterfaceName.
            get { return "        0EMON INTFC      "; }
        }

        byte[] replaceInterfaceName(byte[] values)
        {
            using (var stream = new MemoryStream())
            {
                stream.WriteByte(SimphonyConst.SOH);
                var cBuff = Encoding.ASCII.GetBytes(PluginName);
                stream.Write(cBuff, 0, cBuff.Length);

                // Keeps everything from the first STX onward; if there is no STX the result is
                // just SOH and the name.
                var fromStx = values.SkipWhile(o => o != SimphonyConst.STX).ToArray();
                stream.Write(fromStx, 0, fromStx.Length);

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Answers a ping with four frames, always in this order: the PING reply, then RESTART,
        /// ENABLE and the SET command.
        /// </summary>
        public void ping_response()
        {
            // reply on ping request
            //RESPONSE: ^SOH^        0EMON INTFC      ^STX^^FS^R^FS^PING^FS^0^FS^OK^ETX^EOT
            byte[] bReplyData = {
                SimphonyConst.SOH,
                0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                0x30, 0x45, 0x4D, 0x4F, 0x4E, 0x20, 0x49, 0x4E, 0x54, 0x46, 0x43, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                SimphonyConst.STX,
                SimphonyConst.FS,
                SimphonyConst.RSP, SimphonyConst.FS,
                0x50, 0x49, 0x4E, 0x47, // PING
                SimphonyConst.FS,
                0x30, // 0
                SimphonyConst.FS,
                0x4F, 0x4B,// OK
                SimphonyConst.ETX,
                SimphonyConst.EOT
            };
            //RESPONSE: ^SOH^        0EMON INTFC      ^STX^^FS^M^FS^RESTART^ETX^EOT
            byte[] bRestart = {
                SimphonyConst.SOH,
                0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                0x30, 0x45, 0x4D, 0x4F, 0x4E, 0x20, 0x49, 0x4E, 0x54, 0x46, 0x43, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                SimphonyConst.STX,
                SimphonyConst.FS,
                SimphonyConst.MSG, SimphonyConst.FS,
                0x52, 0x45, 0x53, 0x54, 0x41, 0x52, 0x54, // RESTART
                SimphonyConst.ETX,
                SimphonyConst.EOT
            };
            //RESPONSE: ^SOH^        0EMON INTFC      ^STX^02^FS^M^FS^ENABLE^ETX^EOT
            byte[] bEnable = {
                SimphonyConst.SOH,
                0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                0x30, 0x45, 0x4D, 0x4F, 0x4E, 0x20, 0x49, 0x4E, 0x54, 0x46, 0x43, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                SimphonyConst.STX,
                0x30, 0x32, SimphonyConst.FS,
                SimphonyConst.MSG, SimphonyConst.FS,
                0x45, 0x4E, 0x41, 0x42, 0x4C, 0x45, // ENABLE
                SimphonyConst.ETX,
                SimphonyConst.EOT
            };
            //RESPONSE: ^SOH^        0EMON INTFC      ^STX^01^FS^M^FS^SET^FS^1^FS^4^FS^S^FS^0^FS^ B ^FS^ALL^ETX^EOT
            byte[] bStartAll = {
                SimphonyConst.SOH,
                0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                0x30, 0x45, 0x4D, 0x4F, 0x4E, 0x20, 0x49, 0x4E, 0x54, 0x46, 0x43, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
                SimphonyConst.STX,
                0x30, 0x31, SimphonyConst.FS,
                SimphonyConst.MSG, SimphonyConst.FS,
                0x53, 0x45, 0x54, // SET
                SimphonyConst.FS,
                0x31, // 1
                SimphonyConst.FS,
                0x34, // 4
                SimphonyConst.FS,
                0x53, // S
                SimphonyConst.FS,
                0x30, // 0
                SimphonyConst.FS,
                0x20, 0x42, 0x20, // ' B '
                SimphonyConst.FS,
                0x41, 0x4C, 0x4C, // ALL
                SimphonyConst.ETX,
                SimphonyConst.EOT
            };
            Trace.WriteLine("SimphonyPlugin::SEND PING RESPONCE");
            // Passing true rewrites each frame's name bytes with PluginName before sending.
            response(bReplyData, true);
            Trace.WriteLine("SimphonyPlugin::SEND RESTART");
            response(bRestart, true);
            Trace.WriteLine("SimphonyPlugin::SEND ENABLE");
            response(bEnable, true);
            Trace.WriteLine("SimphonyPlugin::SEND STARTALL");
            response(bStartAll, true);
        }

        /// <summary>
        /// Works byte by byte, so one call may finish several frames, and every frame is handled as
        /// soon as its EOT arrives.
        /// </summary>
        public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            foreach (var b in data)
            {
                // An SOH throws away any unfinished frame, so a truncated frame is replaced by the
                // next one.
                if (b == SimphonyConst.SOH)
                    _receivedBytes.Clear();
                _receivedBytes.Add(b);

                // Bytes that come before any SOH stay in the buffer, but only their STX..ETX parts
                // are kept below.
                if (b == SimphonyConst.EOT)
                {
                    var receivedMessage = new List<byte>();
                    var hasData = false;
                    foreach (var bt in _receivedBytes)
                    {
                        // Only bytes inside STX..ETX are kept, so the header name and EOT are left
                        // out; several STX..ETX sections would be joined together.
                        if (bt == SimphonyConst.STX)
                            hasData = true;
                        else if (bt == SimphonyConst.ETX)
                            hasData = false;
                        else if (hasData)
                            receivedMessage.Add(bt);
                    }
                    //remove zero 
                    receivedMessage = receivedMessage.Where(o => o != 0).ToList();
                    // The buffer is cleared before dispatch, so a frame is handled only once, even
                    // if a handler throws.
                    _receivedBytes.Clear();

                    Trace.WriteLine(string.Format("SimphonyPlugin: SIMPHONY EVENT: {0}", formattedText(receivedMessage.ToArray())));

                    var str = Encoding.ASCII.GetString(receivedMessage.ToArray());
                    // Example: "05[FS]M[FS]PING" splits into "05", "M", "PING", so parts[2] is
                    // PING and the ping replies are sent.
                    var parts = str.Split(new[] {(char) SimphonyConst.FS});
                    if (parts.Length > 2)
                    {
                        if (parts[2] == SimphonyConst.PING_FUN)
                            ping_response();
                        else if (parts.Length > 11 && parts[2] == SimphonyConst.EVENT && OnDataReady != null)
                        {
                            var sCheckNum = parts[5];
                            str = parts[11];
                            // Adds a trailing newline if the text has none, so each delivered text
                            // ends in exactly one.
                            if (!str.EndsWith(Environment.NewLine))
                                str += Environment.NewLine;
                            // An empty field 5 skips the host call, but the event is still
                            // acknowledged.
                            if (!string.IsNullOrEmpty(sCheckNum))
                                OnDataReady.Invoke(this, new DataReadyEventArgs(sCheckNum, str));
                            event_responce(parts[0]);
                        }
                    }
                }
            }
        }

        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<ResponseEventArgs> OnResponse;
        public event EventHandler<PosErrorEventArgs> OnPosError;
    }
}
