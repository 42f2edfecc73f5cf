/*
 * Turns the register's byte stream into transaction events. Bytes are decoded one at a time with
 * code page 866 into a buffer that is kept across calls, and each carriage return or line feed
 * closes the buffered line as one packet. A packet split on semicolons is accepted when it has at
 * least seven items, as well as the function number and POS id items, and starts with #CREP. Its
 * function number selects a description loaded from kkm.xml in the constructor, and that
 * description's field names label the packet's items in a TransactionBlock. The result goes out
 * through OnDataReady, an unknown or non-numeric function number goes out through OnPosError, and
 * other lines are dropped.
 */
using System;
using System.IO;
using System.Text;

using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using ForwardContracts;
using PluginPathHelper;
using DRAREREX.Misc;

namespace KKMPlugin
{
    public class KKMPlugin : IPosPlugin2
    {
        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<ResponseEventArgs> OnResponse;
        public event EventHandler<PosErrorEventArgs> OnPosError;

        private StringBuilder _inputDataBuffer = new StringBuilder();
        private Dictionary<int, PacketInternal> PACKETS = new Dictionary<int, PacketInternal>();
        
        private const char DELIM = ';';
        private const char SPACE = ' ';

        private const string KKM_XML = "kkm.xml";
        private const string KKM_PREFIX = "#CREP";
        private const int KKM_MIN_PACKET_COUNT = 6;

        private const int FUNCTION_NUMBER_FIELD_INDEX = 2;
        private const int POS_ID_FIELD_INDEX = 6;
        /// <summary>
        /// Item positions of the function number and the POS id, read from kkm.xml attributes; a
        /// missing or non-numeric attribute falls back to the constants 2 and 6.
        /// </summary>
        private int FunctionNumberFieldIndex;
        private int PosIdFieldIndex;     
      
        public KKMPlugin()
        {
            XmlSerializer xmlFormatter = new XmlSerializer(typeof(PacketInfoCollection));
            PacketInfoCollection list;
            using (TextReader reader = new StreamReader(Path.Combine(PathHelper.folderSettings(), KKM_XML)))
                list = (PacketInfoCollection)xmlFormatter.Deserialize(reader);
            if( !int.TryParse(list.FunctionNumber, out FunctionNumberFieldIndex) )
                FunctionNumberFieldIndex = FUNCTION_NUMBER_FIELD_INDEX;
            if( !int.TryParse(list.PosId, out PosIdFieldIndex) )
                PosIdFieldIndex = POS_ID_FIELD_INDEX;
            foreach (PacketInfo pi in list.Collection)
            {
                // Field names are split on semicolons like packet items, so name i labels item i,
                // including the #CREP prefix at index 0.
                List<string> lstFields = pi.Fields.Split(DELIM).ToList();
                // Add throws on a repeated Id, so every Packet in kkm.xml needs its own Id.
                PACKETS.Add(pi.Id, new PacketInternal() { Name = pi.Name, Fields = lstFields });
            }  
        }


        //метод, куда приходят необработанные данные с POS
        //в нашем случае тут мы парсим пакет от КПК
        public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            if (data == null)
                return;
            for (int b = 0; b < data.Length; b++)
            {
                //конец пакета СР?
                if (data[b] == 0x0A || data[b] == 0x0D)
                {
                    // CRLF ends a line twice; the second pass sees an empty buffer, fails the
                    // checks below and only resets it.
                    var packetItems = _inputDataBuffer.ToString().Split(DELIM);
                    //пакет должен содержать больше 6 логических полей 
                    // It must also hold the function number and POS id items kkm.xml points at.
                    if ( (packetItems.Length > Math.Max(KKM_MIN_PACKET_COUNT, Math.Max(FunctionNumberFieldIndex, PosIdFieldIndex))) &&(packetItems[0].Trim() == KKM_PREFIX))
                    {
                        int functionNumber;
                        PacketInternal packet;
                        if (int.TryParse(packetItems[FunctionNumberFieldIndex], out functionNumber) && PACKETS.TryGetValue(functionNumber, out packet))
                        {
                            TransactionBlock tbPacket = new TransactionBlock(functionNumber, packet.Name);
                            //minimum(packetItems.Length, PACKETS[functionNumber].Count)
                            int packetMinLength = Math.Min(packet.Fields.Count, packetItems.Length);
                            for (int i = 0; i < packetMinLength; i++)
                            {
                                // &20 becomes a space before the spaces are trimmed, and then
                                // quotes are trimmed: &20"ABC" turns into "ABC" and then ABC.
                                // Other escapes are decoded in AddValue.
                                var value = packetItems[i].Replace("&20", SPACE.ToString()).Trim(SPACE).Trim('"');                                
                                tbPacket.AddValue(packet.Fields[i], value);
                            }

                            // The length check above guarantees that this item exists.
                            CSU.Call(this, OnDataReady, new DataReadyEventArgs(packetItems[PosIdFieldIndex], tbPacket.Xml));
                        }
                        else
                        {
                            string message = string.Format("Not found description for function(EventID) {0} in file {1}!", packetItems[FunctionNumberFieldIndex], KKM_XML);
                            CSU.Call(this, OnPosError, new PosErrorEventArgs(new Exception(message)));
                        }
                    }
                    // The buffer is cleared after every line break, accepted or not, so text never
                    // carries into the next packet.
                    _inputDataBuffer = new System.Text.StringBuilder();
                }
                else
                {
                    // Code page 866 maps every byte to one character, so decoding byte by byte
                    // gives the same text as decoding the whole line.
                    _inputDataBuffer.Append(System.Text.Encoding.GetEncoding(866).GetString(data, b, 1));
                }
            }
        }

        public string GetPluginType()
        {
            return "KKM";
        }

        public string GetFullDescription()
        {
            return "KKM Plugin";
        }

        public class PacketInfo
        {
            [XmlElement("Id")]
            public int Id { get; set; }
            [XmlElement("Name")]
            public string Name { get; set; }
            [XmlElement("Fields")]
            public string Fields { get; set; }
        }

        public class PacketInfoCollection
        {
            [XmlAttribute("function_number_field")]
            public string FunctionNumber { get; set; }
            [XmlAttribute("pos_id_field")]
            public string PosId { get; set; }
            [XmlArray("Packets")]
            [XmlArrayItem("Packet")]
            public List<PacketInfo> Collection { get; set; }
        }

        private class PacketInternal
        {
            public string Name;
            public List<string> Fields;
        }       
    }
}
