/*
 * Shared helpers of the MixForward test projects: the program's own plug-in loader on its
 * Protocols folder, a loopback listener that plays a forward target, a loopback HTTP server that
 * holds its answers, a running copy of MixForward.exe under Mono with a config the test writes, and
 * a running stand-in server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ForwardContracts;
using MixForward;

namespace TestSupport
{
    /// <summary>
    /// A plug-in created as MainForm's tryAddClient creates it: from PluginLoader.Instance loaded on
    /// the built Protocols folder, an IPosPlugin wrapped in PosPluginWrapper, with its output
    /// events collected.
    /// </summary>
    public class LoadedPlugin
    {
        private static readonly object _loadLock = new object();
        private static bool _loaded;

        public readonly IPosPlugin2 Plugin;
        public readonly List<DataReadyEventArgs> Output = new List<DataReadyEventArgs>();
        public readonly List<byte[]> Responses = new List<byte[]>();
        public readonly List<Exception> Errors = new List<Exception>();

        public LoadedPlugin(string type)
        {
            object loaded = load(type);
            Plugin = loaded as IPosPlugin2;
            if (Plugin == null && loaded is IPosPlugin)
                Plugin = new PosPluginWrapper((IPosPlugin)loaded);
            if (Plugin == null)
                throw new InvalidOperationException("Plug-in not loaded: " + type);
            Plugin.OnDataReady += (s, e) => { lock (Output) Output.Add(e); };
            Plugin.OnResponse += (s, e) => { lock (Responses) Responses.Add(e.Data); };
            Plugin.OnPosError += (s, e) => { lock (Errors) Errors.Add(e.Data); };
        }

        /// <summary>
        /// An autonomous plug-in as PluginServer takes it from the same loader, not wrapped.
        /// </summary>
        public static IAutonomousPosPlugin Autonomous(string type)
        {
            return (IAutonomousPosPlugin)load(type);
        }

        private static object load(string type)
        {
            lock (_loadLock)
            {
                if (!_loaded)
                {
                    // Plug-ins resolve their dependencies from the exe's folder, as in the program.
                    AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                    {
                        string file = Path.Combine(Paths.MixForwardDir, new AssemblyName(e.Name).Name + ".dll");
                        return File.Exists(file) ? Assembly.LoadFrom(file) : null;
                    };
                    PluginLoader.Instance.LoadPlugins(Path.Combine(Paths.MixForwardDir, "Protocols"));
                    _loaded = true;
                }
            }
            return PluginLoader.Instance.GetPosTranslator(type);
        }

        public void Feed(string text, Encoding encoding = null, PluginAdditionalInfo info = null)
        {
            Plugin.ProcessData((encoding ?? Encoding.ASCII).GetBytes(text), info ?? new PluginAdditionalInfo { Address = IPAddress.Loopback });
        }
    }

    /// <summary>
    /// A loopback TCP listener standing for a terminal that MixForward forwards to; it keeps all
    /// bytes received on any connection.
    /// </summary>
    public class ForwardListener : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly MemoryStream _received = new MemoryStream();
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public ForwardListener()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(acceptLoop) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public byte[] Bytes
        {
            get { lock (_received) return _received.ToArray(); }
        }

        public string Text()
        {
            return Encoding.UTF8.GetString(Bytes);
        }

        /// <summary>
        /// Waits until the received text holds every given piece; returns the text.
        /// </summary>
        public string WaitFor(int timeoutMs, params string[] pieces)
        {
            Paths.WaitUntil(() => pieces.All(p => Text().Contains(p)), timeoutMs);
            return Text();
        }

        private void acceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    lock (_clients)
                        _clients.Add(client);
                    new Thread(() => readLoop(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void readLoop(TcpClient client)
        {
            var buffer = new byte[8192];
            try
            {
                var stream = client.GetStream();
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    lock (_received)
                        _received.Write(buffer, 0, read);
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
                _clients.ForEach(c => c.Close());
        }
    }

    /// <summary>
    /// A loopback HTTP server that keeps every request waiting for its answer until Release, then
    /// answers it, and every later one at once, with the given body; it counts the requests.
    /// </summary>
    public class HeldServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> _held = new List<TcpClient>();
        private string _body;
        private int _requests;

        public HeldServer()
        {
            _listener.Start();
            new Thread(acceptLoop) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public int Requests
        {
            get { return Volatile.Read(ref _requests); }
        }

        private void acceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => readRequest(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the head and the body, so that closing after the answer does not reset the link.
        /// </summary>
        private void readRequest(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                int length = 0;
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        length = int.Parse(line.Substring(15).Trim());
                    if (line.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                        write(client, "HTTP/1.1 100 Continue\r\n\r\n");
                }
                var body = new char[length];
                for (int read = 0, got = 1; read < length && got > 0; read += got)
                    got = reader.Read(body, read, length - read);
                Interlocked.Increment(ref _requests);
                lock (_held)
                {
                    if (_body == null)
                    {
                        _held.Add(client);
                        return;
                    }
                }
                answer(client, _body);
            }
            catch (Exception)
            {
            }
        }

        public void Release(string body)
        {
            List<TcpClient> held;
            lock (_held)
            {
                _body = body;
                held = new List<TcpClient>(_held);
                _held.Clear();
            }
            held.ForEach(c => answer(c, body));
        }

        private static void answer(TcpClient client, string body)
        {
            write(client, "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) +
                          "\r\nConnection: close\r\n\r\n" + body);
            client.Close();
        }

        private static void write(TcpClient client, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_held)
                _held.ForEach(c => c.Close());
        }
    }

    /// <summary>
    /// A temporary copy of MixForward's output folder with the given config, the program started
    /// in it under Mono (the test run's DISPLAY comes from xvfb-run), killed on Dispose.
    /// </summary>
    public class MixForwardProcess : IDisposable
    {
        private readonly Process _process;

        public MixForwardProcess(string configXml, Action<string> prepare = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "mixforward-test-" + Guid.NewGuid().ToString("N"));
            Paths.CopyFolder(Paths.MixForwardDir, Folder);
            File.WriteAllText(Path.Combine(Folder, "MixForward.exe.xml"), configXml);
            if (prepare != null)
                prepare(Folder);
            var info = new ProcessStartInfo("mono", "MixForward.exe")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            _process = Process.Start(info);
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Folder { get; private set; }

        /// <summary>
        /// The program's own log of every pane message: &lt;exe&gt;.LOG.
        /// </summary>
        public string Log
        {
            get
            {
                string file = Path.Combine(Folder, "MixForward.exe.LOG");
                if (!File.Exists(file))
                    return string.Empty;
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Waits until the log holds the text; returns whether it came.
        /// </summary>
        public bool WaitForLog(string text, int timeoutMs = 20000)
        {
            return Paths.WaitUntil(() => Log.Contains(text), timeoutMs);
        }

        /// <summary>
        /// Starts MixForward and waits until its input server has started.
        /// </summary>
        public static MixForwardProcess Start(string configXml, Action<string> prepare = null)
        {
            var process = new MixForwardProcess(configXml, prepare);
            if (!process.WaitForLog("start listeninig"))
            {
                string log = process.Log;
                process.Dispose();
                throw new TimeoutException("MixForward did not start its server. Log:\n" + log);
            }
            return process;
        }

        /// <summary>
        /// A config of the first commit's shape; extra holds the input section and anything else.
        /// </summary>
        public static string Config(string inputType, int serverPort, string protocol, int forwardPort, string extra = "")
        {
            return "<mix_forward_configuration>" +
                   "<InputPortType>" + inputType + "</InputPortType>" +
                   "<ServerIp>127.0.0.1</ServerIp><ServerPort>" + serverPort + "</ServerPort>" +
                   "<ProtocolName>" + protocol + "</ProtocolName>" +
                   "<HttpStreaming use=\"false\" ip=\"http://127.0.0.1\" port=\"8080\"/>" +
                   "<forwards><forward id=\"*\" ip=\"127.0.0.1\" port=\"" + forwardPort + "\"/></forwards>" +
                   extra +
                   "</mix_forward_configuration>";
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit(5000);
                }
            }
            catch (Exception)
            {
            }
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// A stand-in server built into out/&lt;name&gt;/&lt;name&gt;.exe, run under Mono with the given
    /// arguments until it says it is listening; its output lines are kept; killed on Dispose.
    /// </summary>
    public class StandInProcess : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public StandInProcess(string name, string arguments)
        {
            string exe = Path.Combine(Paths.RepoRoot, "out", name, name + ".exe");
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            DataReceivedEventHandler keep = (s, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
            _process.OutputDataReceived += keep;
            _process.ErrorDataReceived += keep;
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            if (!WaitFor("listening"))
            {
                string output = Output;
                Dispose();
                throw new TimeoutException(name + " did not start: " + output);
            }
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public bool WaitFor(string text, int timeoutMs = 15000)
        {
            return Paths.WaitUntil(() => Output.Contains(text), timeoutMs);
        }

        public virtual void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit(5000);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
