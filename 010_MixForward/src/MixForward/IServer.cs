/*
 * Contract for one input channel: starting and stopping, sending to a client, and events for
 * connects, disconnects and received data, with errors raised through IErrorReporter.OnError.
 */
using System;
using DRAREREX.Misc;

namespace MixForward
{
    interface IServer : IDisposable, IErrorReporter
    {
        string Name { get; }

        bool Start();
        void Stop();
        /// <summary>
        /// Returns false when data cannot be delivered; the web service holder always returns
        /// false.
        /// </summary>
        bool Send(string clientId, byte[] data);

        event EventHandler<ServerEventArgs> OnClientConnected;
        event EventHandler<ServerEventArgs> OnClientDisconnected;
        event EventHandler<ServerDataEventArgs> OnDataReceived;
    }
}
