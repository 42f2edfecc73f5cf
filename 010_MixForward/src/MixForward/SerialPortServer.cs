/*
 * Exposes a serial port as a server. The constructor sets the port name, baud rate and DTR/RTS
 * lines, and each data block from the port is raised as OnDataReceived with "RS232" as client id
 * and name. Start opens the port and reports exceptions through OnError. Stop raises
 * OnClientDisconnected before closing the port. OnClientConnected ignores subscribers, so only
 * disconnection is signalled.
 */
using System;

using DRAREREX.Misc;
using ComPortNative;

namespace MixForward
{
    internal class SerialPortServer : IServer, IErrorReporter
    {
        private const string RS232 = "RS232";

        private readonly IComHelper _serialPort = ComHelperFactory.GetComHelper();

        public SerialPortServer(string portName, int baudRate, bool DTR, bool RTS)
        {
            _serialPort.PortName = portName;
            _serialPort.BaudRate = baudRate;
            _serialPort.DTR = DTR;
            _serialPort.RTS = RTS;

            // Subscribed once in the constructor; closing the port does not remove it, so a
            // reopened port reuses the handler.
            _serialPort.OnDataReceived += onDataReceived;
        }

        #region IServer implementation
        public event EventHandler<ServerEventArgs> OnClientConnected { add { } remove { } }
        public event EventHandler<ServerEventArgs> OnClientDisconnected;
        public event EventHandler<ServerDataEventArgs> OnDataReceived;
        public event ContainingEventHandler<Exception> OnError;

        public string Name
        {
            get { return string.Format("Server at RS232 port {0}", _serialPort.PortName); }
        }
        public bool Start()
        {
            try
            {
                // Returns Open's own result; an exception is raised on OnError and yields false.
                return _serialPort.Open();
            }
            catch (Exception ex)
            {
                CSU.Call(this, OnError, ex);
            }
            return false;
        }
        public void Stop()
        {
            CSU.Call(this, OnClientDisconnected, new ServerEventArgs(RS232, RS232));

            _serialPort.Close();
        }
        public bool Send( string clientId, byte[] data )
        {
            try
            {
                return _serialPort.Send( data );
            }
            catch ( Exception ex )
            {
                CSU.Call( this, OnError, ex );
            }
            return false;
        }
        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            Stop();
        }
        #endregion

        public override string ToString()
        {
            // Example: COM1 at 9600 with DTR on and RTS off gives "Server at RS232 port COM1,
            // 9600, DTR(True), RTS(False)".
            return string.Format("{0}, {1}, DTR({2}), RTS({3})", Name, _serialPort.BaudRate, _serialPort.DTR, _serialPort.RTS);
        }

        private void onDataReceived( object sender, ComPortNative.ComHelperDataArgs e )
        {
            CSU.Call( this, OnDataReceived, new ServerDataEventArgs( RS232, RS232, e.Data ) );
        }
    }
}
