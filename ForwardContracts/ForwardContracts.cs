/*
 * The plug-in contract shared by MixForward and its protocol plug-ins: the plug-in interfaces the
 * loader looks for, the extra input information a server passes with the data, and the event
 * arguments through which a plug-in hands on its output, its replies to the register and its errors.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace ForwardContracts
{
    /// <summary>
    /// What every plug-in tells the loader about itself.
    /// </summary>
    public interface IBasePosPlugin
    {
        string GetPluginType();
        string GetFullDescription();
    }

    /// <summary>
    /// A stream plug-in: the host feeds it the bytes a client sends.
    /// </summary>
    public interface IPosPlugin2 : IBasePosPlugin
    {
        void ProcessData(byte[] data, PluginAdditionalInfo info);

        event EventHandler<DataReadyEventArgs> OnDataReady;
        event EventHandler<ResponseEventArgs> OnResponse;
        event EventHandler<PosErrorEventArgs> OnPosError;
    }

    /// <summary>
    /// A plug-in that fetches its own input once it is set up and started.
    /// </summary>
    public interface IAutonomousPosPlugin : IBasePosPlugin, IDisposable
    {
        bool Setup(string settings, bool privateLog, ref string errorMessage);
        bool Start();
        void Stop();

        event EventHandler OnConnected;
        event EventHandler OnDisconnected;
        event EventHandler<DataReadyEventArgs> OnDataReady;
        event EventHandler<PosErrorEventArgs> OnPosError;
    }

    /// <summary>
    /// The older plug-in style: one call translates the input and returns all of its output.
    /// </summary>
    public interface IPosPlugin
    {
        IReturnType Translate(object in_Val, ref List<KeyValuePair<string, object>> out_Val);

        event EventHandler<PosErrorEventArgs> OnPosError;
    }

    /// <summary>
    /// The result of IPosPlugin.Translate; Result() is 0 on success.
    /// </summary>
    public interface IReturnType
    {
        long Result();
        string GetMessageError();
        object GetErrorForPos();
        object GetErrorData();
    }

    public interface IPosPluginSettings
    {
        void SetupPluginSettings(string settings);
    }

    /// <summary>
    /// What the server knows of the data's source besides the bytes.
    /// </summary>
    public class PluginAdditionalInfo
    {
        public string Terminal { get; set; }
        public IPAddress Address { get; set; }
    }

    /// <summary>
    /// One piece of output, keyed by the device it belongs to: an XML document, a text or raw bytes.
    /// </summary>
    public class DataReadyEventArgs : EventArgs
    {
        public DataReadyEventArgs(string key, string text)
        {
            Key = key;
            Text = text;
        }

        public DataReadyEventArgs(string key, byte[] buffer)
        {
            Key = key;
            Buffer = buffer;
        }

        public DataReadyEventArgs(string key, XmlDocument xml, XmlDocument codedXml = null)
        {
            Key = key;
            XML = xml;
            CodedXml = codedXml;
        }

        public string Key { get; private set; }
        public XmlDocument XML { get; private set; }
        public XmlDocument CodedXml { get; private set; }
        public string Text { get; private set; }
        public byte[] Buffer { get; private set; }
    }

    /// <summary>
    /// Bytes a plug-in sends back to the client that its input came from.
    /// </summary>
    public class ResponseEventArgs : EventArgs
    {
        public ResponseEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    public class PosErrorEventArgs : EventArgs
    {
        public PosErrorEventArgs(Exception data)
        {
            Data = data;
        }

        public Exception Data { get; private set; }
    }
}
