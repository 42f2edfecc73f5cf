/*
 * Contract for turning block bytes into XML and reporting failures through OnPosError.
 */
using System;
using System.Xml;
using ForwardContracts;

namespace SplitterPlugin.StreamProcessor
{
    interface IXmlGetter
    {
        XmlDocument GetXml(byte[] data);
        event EventHandler<PosErrorEventArgs> OnPosError;
    }
}
