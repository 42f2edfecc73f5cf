/*
 * Defines the XML shape of the MixForward configuration for XmlSerializer, rooted at
 * mix_forward_configuration. Untagged public fields map to child elements of the same name. Fields
 * with initializers keep those defaults when their element is absent, and each optional section
 * stays null unless present. Plugin sections are kept as raw XML for the plugins to interpret.
 */
using System.Xml.Serialization;
using System.Xml;

namespace MixForward
{
    [XmlRootAttribute(ElementName = "mix_forward_configuration")]
    public class MixForwardConfig
    {
        public const int DEFAULT_SERVER_PORT = 2555;
        /// <summary>
        /// 5242880 is 5 × 1024 × 1024 bytes.
        /// </summary>
        public const int DEFAULT_LOG_SIZE = 5242880; // ~5 MB 
        public const string DEFAULT_PROTOCOL_NAME = "None";
        public const string DEFAULT_MULTICAST_IP = "224.5.6.7";
        public const bool DEFAULT_LOG_INPUT = true;

        public string InputPortType;
        public string ServerIp;
        public bool MultiCast;

        public int ServerPort = DEFAULT_SERVER_PORT;
        public string MultiCastIP = DEFAULT_MULTICAST_IP;
        public string ProtocolName = DEFAULT_PROTOCOL_NAME;
        public int LogFileMaxSize = DEFAULT_LOG_SIZE;
        public bool LogInput = DEFAULT_LOG_INPUT;
        
        public int PingTime;

        [XmlElement("RS232_settings")]
        public RS232Settings RS232Settings = null;

        [XmlElement("HttpStreaming")]
        public HttpStreamingSettings HttpStreamingSettings = null;

        [XmlElement("MSMQ_settings")] 
        public MSMQSettings MSMQSettings = null;

        [XmlElement("JMS_settings")] 
        public JMSSettings JMSSettings = null;

        [XmlElement("TcpClients_Settings")]
        public TcpClientsSettings TcpClientsSettings = null;

        /// <summary>
        /// Read from a forwards element holding repeated forward elements with ip, port and id
        /// attributes.
        /// </summary>
        [XmlArray(ElementName = "forwards"),XmlArrayItem(ElementName = "forward")]
        public Forward[] Forwards;

        public PluginSettings PluginSettings;

        public bool PrivateLog = false;
    }

    public class PluginSettings
    {
        /// <summary>
        /// XmlAnyElement with a name captures the whole matching element, children included, as an
        /// XmlElement without deserializing it further.
        /// </summary>
        [XmlAnyElement("IIKOSettings")]
        public XmlElement IIKOSettings = null;

        [XmlAnyElement("SecurOSSettings")]
        public XmlElement SecurOSSettings = null;

        [XmlAnyElement("OFDSettings")]
        public XmlElement OFDSettings = null;

        /// <summary>
        /// The field name and the XML name differ: the content comes from an element named
        /// SelvaVelSettings.
        /// </summary>
        [XmlAnyElement("SelvaVelSettings")]
        public XmlElement GALLEDEXSettings = null;

        [XmlAnyElement("LogisticsSystemSettings")]
        public XmlElement LogisticsSystemSettings = null;
    }

    public class RS232Settings
    {
        [XmlAttribute]
        public string PortName;
        [XmlAttribute]
        public int BaudRate;
        [XmlAttribute]
        public int RtsEnable; // 0 - false, oder TRUE
        [XmlAttribute]
        public int DtrEnable; // 0 - false, oder TRUE
    }

    public class MSMQQueue
    {
        [XmlAttribute] 
        public string Path;

        [XmlAttribute]
        public string Terminal;
    }

    public class MSMQSettings
    {
        [XmlAttribute] 
        public int ReconnectTimeout;
      
        [XmlAttribute] 
        public bool NoTimeFilter;

        [XmlAttribute]
        public bool DeleteMessages;

        /// <summary>
        /// There is no wrapper element: each Queue element with Path and Terminal attributes sits
        /// directly inside MSMQ_settings.
        /// </summary>
        [XmlElement(ElementName = "Queue")]
        public MSMQQueue[] Queues;
    }

    public class TcpClientAddress
    {
        [XmlAttribute]
        public string IpAddress;
        [XmlAttribute]
        public int Port;
        [XmlAttribute]
        public string Message;
        [XmlAttribute]
        public int Interval;
        [XmlAttribute]
        public string IdTerminal;
    }

    public class TcpClientsSettings
    {
        /// <summary>
        /// Repeated Address elements directly inside TcpClients_Settings fill this array.
        /// </summary>
        [XmlElement(ElementName = "Address")]
        public TcpClientAddress[] Addresses;
    }

    public class JMSSettings
    {
        [XmlAttribute]
        public string Url;
        [XmlAttribute]
        public string Login;
        [XmlAttribute]
        public string Password;
    }

    public class HttpStreamingSettings
    { 
        [XmlAttribute(AttributeName = "use")]
        public bool Use;

        [XmlAttribute(AttributeName = "ip")]
        public string Ip;

        [XmlAttribute(AttributeName = "port")]
        public string Port;
    }

    public class Forward
    {
        [XmlAttribute(AttributeName = "ip")]
        public string Ip;

        [XmlAttribute(AttributeName = "port")]
        public int Port;

        [XmlAttribute(AttributeName = "id")]
        public string Id;
    }
}
