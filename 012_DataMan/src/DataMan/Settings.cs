/*
 * XML shape of the plugin settings file: a Devices list of Device elements with ip and port
 * attributes, the auto-discovery flag, and the folder for failed-read images. IsValid accepts a
 * device when either attribute is non-empty.
 */
using System.Xml.Serialization;               // XML Serialization
using System.Xml;                             // Xml

namespace DataMan
{
    public class Settings
    {
        [XmlArray(ElementName = "Devices")]
        [XmlArrayItem(ElementName = "Device")]
        public Device[] Devices;

        public bool UseAutoSearchDevice { get; set; }
        public string SaveImagePathOnBadResults { get; set; }
    }

    public class Device
    {
        [XmlAttribute(AttributeName = "ip")]
        public string Ip;

        [XmlAttribute(AttributeName = "port")]
        public string Port;

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Ip) || !string.IsNullOrEmpty(Port);
        }
    }

}
