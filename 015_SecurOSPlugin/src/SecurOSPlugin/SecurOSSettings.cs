/*
 * Defines the XML layout of the plugin settings for XmlSerializer. The root SecurOSSettings holds
 * BaseApiURL, Login, Password and a Subscribtions element. That element holds a CallbackUrl and
 * repeated ObjectInfo elements. Each ObjectInfo carries Type, id and idTerminal attributes and
 * repeated SubscribeEvent elements with a Name attribute. Element and attribute names must match
 * the file exactly, including the spelling Subscribtions.
 */
using DRAREREX.Serialization;
using System;

namespace SecurOSPlugin
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "SubscribeEvent")]
    public class SubscribeEvent
    {
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Name")]
        public string Name { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ObjectInfo")]
    public class ObjectInfo
    {
        /// <summary>
        /// XmlElement on an array writes the items as sibling SubscribeEvent elements directly
        /// inside ObjectInfo, with no wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SubscribeEvent")]
        public SubscribeEvent[] SubscribeEvent { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "Type")]
        public string Type { get; set; }
        /// <summary>
        /// The attribute in the file is the lowercase "id", even though the property is Id.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "idTerminal")]
        public string idTerminal { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Subscribtions")]
    public class Subscribtions
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "CallbackUrl")]
        public string CallbackUrl { get; set; }
        /// <summary>
        /// This is also a flat array, so several ObjectInfo elements sit next to CallbackUrl inside
        /// Subscribtions.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ObjectInfo")]
        public ObjectInfo[] ObjectInfo { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "SecurOSSettings")]
    public class SecurOSSettings
    {
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "BaseApiURL")]
        public string BaseApiURL { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Login")]
        public string Login { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Password")]
        public string Password { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Subscribtions")]
        public Subscribtions Subscribtions { get; set; }
    }
}
