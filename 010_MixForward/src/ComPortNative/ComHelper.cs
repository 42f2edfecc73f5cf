/*
 * The serial-port helper that SerialPortServer talks to: a port with its name, speed and DTR/RTS
 * lines, opened and closed on demand, that raises OnDataReceived with each block of bytes it reads
 * and writes whole buffers. On Windows it is built over System.IO.Ports.SerialPort; a reading
 * thread takes the place of the port's DataReceived event, which Mono does not raise. On Unix it
 * is built over the C library's termios calls, because Mono's SerialPort fails to open a device
 * without modem lines (a pseudo-terminal) when setting DTR/RTS.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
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
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return new TermiosComHelper();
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

    /// <summary>
    /// The Unix port: the device opened raw at the given speed through open/termios, DTR and RTS
    /// set through the modem-line ioctls (a pseudo-terminal has none, so their failure is left
    /// alone), and a thread that polls the descriptor and reads what comes.
    /// </summary>
    internal class TermiosComHelper : IComHelper
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const int TCSANOW = 0;
        private const short POLLIN = 1;
        private const int TIOCMBIS = 0x5416;
        private const int TIOCMBIC = 0x5417;
        private const int TIOCM_DTR = 0x002;
        private const int TIOCM_RTS = 0x004;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);
        [DllImport("libc")]
        private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern int poll(ref PollFd fds, UIntPtr count, int timeout);
        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int cfsetspeed(byte[] termios, uint speed);
        [DllImport("libc")]
        private static extern int ioctl(int fd, UIntPtr request, ref int bits);

        private int _fd = -1;
        private Thread _reader;

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public bool DTR { get; set; }
        public bool RTS { get; set; }

        public event EventHandler<ComHelperDataArgs> OnDataReceived;

        public bool Open()
        {
            if (_fd >= 0)
                return true;
            int fd = open(PortName, O_RDWR | O_NOCTTY);
            if (fd < 0)
                throw new System.IO.IOException(string.Format("Cannot open {0}: error {1}", PortName, Marshal.GetLastWin32Error()));
            // The C library's struct termios is 60 bytes on Linux; the buffer is only handed back
            // to the library, which knows its layout.
            byte[] termios = new byte[256];
            if (tcgetattr(fd, termios) != 0 || cfsetspeed(termios, (uint)BaudRate) != 0)
            {
                close(fd);
                throw new System.IO.IOException(string.Format("Cannot set {0} to {1} baud: error {2}", PortName, BaudRate, Marshal.GetLastWin32Error()));
            }
            cfmakeraw(termios);
            tcsetattr(fd, TCSANOW, termios);
            int dtr = TIOCM_DTR;
            int rts = TIOCM_RTS;
            ioctl(fd, (UIntPtr)(DTR ? TIOCMBIS : TIOCMBIC), ref dtr);
            ioctl(fd, (UIntPtr)(RTS ? TIOCMBIS : TIOCMBIC), ref rts);
            _fd = fd;
            _reader = new Thread(readLoop) { IsBackground = true, Name = "RS232 " + PortName };
            _reader.Start(fd);
            return true;
        }

        public void Close()
        {
            int fd = _fd;
            if (fd < 0)
                return;
            _fd = -1;
            // The reader wakes from poll at least every 100 ms, sees the port closed and leaves
            // before the descriptor is released.
            _reader.Join(1000);
            close(fd);
        }

        public bool Send(byte[] data)
        {
            int fd = _fd;
            if (fd < 0)
                return false;
            return (long)write(fd, data, (IntPtr)data.Length) == data.Length;
        }

        private void readLoop(object state)
        {
            int fd = (int)state;
            byte[] buffer = new byte[4096];
            var pollFd = new PollFd { fd = fd, events = POLLIN };
            while (_fd == fd)
            {
                pollFd.revents = 0;
                if (poll(ref pollFd, (UIntPtr)1, 100) <= 0 || _fd != fd)
                    continue;
                int count = (int)read(fd, buffer, (IntPtr)buffer.Length);
                if (count <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                byte[] data = new byte[count];
                Array.Copy(buffer, data, count);
                var handler = OnDataReceived;
                if (handler != null)
                    handler(this, new ComHelperDataArgs(data));
            }
        }
    }
}
