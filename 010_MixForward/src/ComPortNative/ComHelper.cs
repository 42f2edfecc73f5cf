/*
 * The serial-port helper that SerialPortServer talks to: a port with its name, speed and DTR/RTS
 * lines, opened and closed on demand, that raises OnDataReceived with each block of bytes it reads
 * and writes whole buffers. Built over System.IO.Ports.SerialPort; a reading thread takes the
 * place of the port's DataReceived event, which Mono does not raise.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace ComPortNative
{
    public class ComHelperDataArgs : EventArgs
    {
        public ComHelperDataArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    public interface IComHelper
    {
        string PortName { get; set; }
        int BaudRate { get; set; }
        bool DTR { get; set; }
        bool RTS { get; set; }

        event EventHandler<ComHelperDataArgs> OnDataReceived;

        bool Open();
        void Close();
        bool Send(byte[] data);
    }

    public static class ComHelperFactory
    {
        public static IComHelper GetComHelper()
        {
            return new SerialPortComHelper();
        }
    }

    internal class SerialPortComHelper : IComHelper
    {
        private readonly SerialPort _port = new SerialPort();
        private Thread _reader;

        public string PortName { get { return _port.PortName; } set { _port.PortName = value; } }
        public int BaudRate { get { return _port.BaudRate; } set { _port.BaudRate = value; } }
        public bool DTR { get { return _port.DtrEnable; } set { _port.DtrEnable = value; } }
        public bool RTS { get { return _port.RtsEnable; } set { _port.RtsEnable = value; } }

        public event EventHandler<ComHelperDataArgs> OnDataReceived;

        public bool Open()
        {
            if (!_port.IsOpen)
            {
                _port.Open();
                _reader = new Thread(readLoop) { IsBackground = true, Name = "RS232 " + _port.PortName };
                _reader.Start();
            }
            return _port.IsOpen;
        }

        public void Close()
        {
            if (_port.IsOpen)
                _port.Close();
        }

        public bool Send(byte[] data)
        {
            if (!_port.IsOpen)
                return false;
            _port.Write(data, 0, data.Length);
            return true;
        }

        private void readLoop()
        {
            byte[] buffer = new byte[4096];
            try
            {
                while (_port.IsOpen)
                {
                    int read = _port.BaseStream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    byte[] data = new byte[read];
                    Array.Copy(buffer, data, read);
                    var handler = OnDataReceived;
                    if (handler != null)
                        handler(this, new ComHelperDataArgs(data));
                }
            }
            catch (Exception)
            {
                // The port was closed under the reader.
            }
        }
    }
}
