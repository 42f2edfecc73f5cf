/*
 * Receives byte streams from cash-register connections through an IServer, gives each connected
 * client its own protocol plug-in instance, and forwards what the plug-ins produce. Output goes
 * either to a TCP client pool addressed by terminal id or to an HTTP streaming server.
 * MainForm_Load loads the plug-ins first and then calls loadSettings, which reads the XML config,
 * builds the outgoing channel and only then starts the input server. Incoming bytes are appended
 * to a per-client raw log file and then handed to that client's plug-in; the plug-in's events lead
 * to onDataReady (forward to terminals) and onResponse (reply to the register). Every log line
 * goes through writeLog into per-pane buffers that a one-second UI timer flushes into the four
 * text boxes. Closing the window only hides it to the tray unless _reallyClose was set by the
 * menu, the tray menu or a session end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using System.Net.Sockets;
using ForwardContracts;
using PosNetTransport;
using DRAREREX.Misc;
using DRAREREX.Framework.Utility.Logging;
using DRAREREX.Serialization;
using System.ServiceModel;


namespace MixForward
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Base name of the rolling log that receives every pane message; tying it to the
        /// executable path places the log next to the program.
        /// </summary>
        private static string LOGGER_WINDOWS_NAME = Application.ExecutablePath;
        /// <summary>
        /// Prefix of the per-client raw input files; GetFullLogGUID appends the port type and the
        /// client id to it.
        /// </summary>
        private static string LOGGER_CLIENT_NAME = Application.ExecutablePath + ".Client";

        /// <summary>
        /// Keys of the four log panes; prepareLog maps each value to one text box and one buffer.
        /// LD gets loading, config and raw-log errors, LU gets input-server connections, RU gets
        /// outgoing XML and processing errors, and RD gets terminal connection status and plug-in
        /// errors.
        /// </summary>
        public enum LogWindow
        {
            LU = 1,
            
            LD = 2,
            
            RU = 3,

            RD = 4

        }

        private Log4NetRollingFile m_loggerWindows = new Log4NetRollingFile(LOGGER_WINDOWS_NAME);

        /// <summary>
        /// Becomes true only at the very end of a successful loadSettings; IsConfigured checks it,
        /// so tryAddClient creates no plug-ins while the configuration is missing or failed.
        /// </summary>
        private bool m_bLoadSettings = false;
        /// <summary>
        /// Open raw-input streams keyed by the full log name from GetFullLogGUID; every access
        /// locks this dictionary itself.
        /// </summary>
        private Dictionary<string, FileStream> m_dicClientLoggers = new Dictionary<string, FileStream>();
        /// <summary>
        /// One plug-in instance per input client id. Creation, lookup, processing and removal all
        /// lock this dictionary, so a client is never processed while it is half registered or half
        /// removed.
        /// </summary>
        private Dictionary<string, IPosPlugin2> m_dicPluginClient = new Dictionary<string, IPosPlugin2>();

        /// <summary>
        /// Pending pane text: addLogText appends to it and outputTextTimer_Tick drains it into the
        /// text boxes.
        /// </summary>
        private Dictionary<LogWindow, StringBuilder> _outputText = new Dictionary<LogWindow, StringBuilder>();
        private Dictionary<LogWindow, TextBox> _textBoxes = new Dictionary<LogWindow, TextBox>();

        /// <summary>
        /// Default value only; startServer replaces it with the configured input port type and
        /// passes it by ref, so the factory may change it. The final value becomes part of the raw
        /// log file names.
        /// </summary>
        private string _portType = "TCP";

        /// <summary>
        /// Any exception from the plug-in loader is reported as not configured instead of
        /// propagating to the caller.
        /// </summary>
        public bool IsConfigured
        {
            get
            {
                try
                {
                    return m_bLoadSettings && PluginLoader.Instance.IsLoadedPlugin(m_ProtocolName);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads _config directly, so it is valid only after loadSettings has assigned the
        /// configuration.
        /// </summary>
        public bool IsUseHttpStreaming
        {
            get { return _config.HttpStreamingSettings.Use; }
        }

        /// <summary>
        /// Configuration path is the executable path plus ".xml", for example MixForward.exe gives
        /// MixForward.exe.xml.
        /// </summary>
        private string m_sCfg = Application.ExecutablePath + ".xml";
        /// <summary>
        /// Separates a real exit from pressing the window's close button; MainForm_FormClosing
        /// hides the form instead of closing unless this is true.
        /// </summary>
        private bool _reallyClose;
        /// <summary>
        /// Last window state that was not Minimized; the tray double-click restores it.
        /// </summary>
        private FormWindowState _lastWindowState;
        private IServer _server;
        /// <summary>
        /// Size in bytes at which a raw-input file is rotated in logInput; it is read from the
        /// config.
        /// </summary>
        private int _maxLogSize;
        /// <summary>
        /// When false, CreateServerLog returns an empty name and logInput writes nothing.
        /// </summary>
        private bool _enabledLogInput;

        private MixForwardConfig _config;

        /// <summary>
        /// Reverse of m_dicPluginClient, so onResponse can find the client id from the plug-in that
        /// raised the event.
        /// </summary>
        private Dictionary<IPosPlugin2, string> _clientId = new Dictionary<IPosPlugin2, string>();
        private ClientSocketPool m_Clients;
        /// <summary>
        /// Device ids already reported by onTrySend; it is used as a set, with each key mapped to
        /// itself.
        /// </summary>
        private Dictionary<string, string> _senders = new Dictionary<string, string>();
        private HttpServer m_httpServer;
        private string m_ProtocolName;

        /// <summary>
        /// Placeholder written into the generated forwards section for a device that has no entry
        /// in the config.
        /// </summary>
        public const string MUST_SET = "MUST SET!";

        /// <summary>
        /// A pane that already holds more lines than this is cleared before the next batch is
        /// appended, which keeps each text box bounded.
        /// </summary>
        private const int MAX_TEXT_LINES = 1500;
        /// <summary>
        /// Win32 scroll message and its page-bottom code, used together by ScrollToBottom.
        /// </summary>
        private const Int32 WM_VSCROLL = 0x0115;
        private const Int32 SB_PAGEBOTTOM = 7;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        public MainForm()
        {
            // prepareLog must run after InitializeComponent, because it stores references to the
            // text boxes created there.
            this.InitializeComponent();

            prepareLog();
        }


        private void prepareLog()
        {
            // A buffer is created for each pane that has a text box; all four LogWindow values are
            // mapped here, so addLogText finds a buffer for every pane.
            _textBoxes[LogWindow.LD] = leftdownText;
            _textBoxes[LogWindow.LU] = leftupText;
            _textBoxes[LogWindow.RD] = rightdownText;
            _textBoxes[LogWindow.RU] = rightupText;

            foreach (LogWindow key in _textBoxes.Keys)
            {
                _outputText[key] = new StringBuilder();
            }
        }

        /// <summary>
        /// Plug-ins must be loaded before loadSettings, which checks that the configured protocol
        /// is loaded. loadSettings catches its own exceptions, so the handlers below receive what
        /// findAndCheckPlugins rethrows. ArgumentNullException has to be caught before
        /// ArgumentException because it derives from it.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                findAndCheckPlugins();

                loadSettings();
            }
            catch (DirectoryNotFoundException ex)
            {
                writeLog(LogWindow.LD, ex.Message);
            }
            catch (ArgumentNullException ex)
            {
                writeLog(LogWindow.LD, string.Format("Programming ERROR:{0}", ex.Message));
            }
            catch (ArgumentException ex)
            {
                writeLog(LogWindow.LD, string.Format("Error setup loggin module:{0}", ex.Message));
            }
            catch (Exception ex)
            {
                writeLog(LogWindow.LD, string.Format("Error load protocols:{0}", ex.Message));
            }

            // The tray menu's exit item reuses the File > Close handler, so it also sets
            // _reallyClose and really closes the form.
            ContextMenuStrip menu = new ContextMenuStrip(components);
            menu.Items.Add("exit", null, closeToolStripMenuItem_Click);

            notifyIcon1.ContextMenuStrip = menu;
        }

        /// <summary>
        /// Поиск dll-ок, реализующих протоколы (см. про директорию Protocols)
        /// </summary>
        private void findAndCheckPlugins()
        {
            try
            {
                // The handlers are subscribed before LoadPlugins, so the load summary and the
                // per-file errors of this load are reported; plug-ins are looked up in the
                // Protocols folder under the startup directory.
                PluginLoader.Instance.OnLoadEnd += new LoadEnd(OnLoadModuleEnd);
                PluginLoader.Instance.OnLoadError += new LoadError(OnLoadModuleError);

                string path = Path.Combine(Application.StartupPath, "Protocols");
                PluginLoader.Instance.LoadPlugins(path);
            }
            catch (Exception ex)
            {
                // Passes the exception on to the typed catch blocks in MainForm_Load.
                throw ex;
            }
        }

        private void startServer(MixForwardConfig config)
        {
            _portType = config.InputPortType;
            _server = ServerFactory.CreateServer(config, ref _portType);
            // The handlers are attached before Start, so connections and data that arrive right
            // after the server starts are not missed.
            _server.OnClientConnected += onClientConnected;
            _server.OnClientDisconnected += onClientDisconnected;
            _server.OnDataReceived += onDataReceived;
            _server.OnError += onError;
            bool bConnect = _server.Start();

            // The result of Start only changes the logged word, OK or Failed; the caller continues
            // either way.
            string message = string.Format("{0}: start listeninig...{1}", _server.ToString(), bConnect ? "OK" : "Failed");

            writeLog(LogWindow.LD, message);
        }

        private void loadSettings()
        {
            try
            {
                // Reset first, so a reload that fails partway leaves IsConfigured false.
                m_bLoadSettings = false;

                XmlFileSerializer<MixForwardConfig> xmlSerializer = new XmlFileSerializer<MixForwardConfig>(m_sCfg);
                MixForwardConfig config = xmlSerializer.Deserialize();
                if (config == null)
                {
                    throw new Exception(m_sCfg + Environment.NewLine + "Cannot load configuration file!");
                }

                _config = config;
                m_ProtocolName = config.ProtocolName;

                // A missing protocol plug-in is only logged and loading continues, but
                // IsConfigured then stays false and no client gets a plug-in.
                string log = PluginLoader.Instance.IsLoadedPlugin(m_ProtocolName)
                    ? "Using protocol : <{0}>"
                    : "Plugin with protocol <{0}> not found!";

                writeLog(LogWindow.LD, string.Format(log, m_ProtocolName));

                _maxLogSize = config.LogFileMaxSize;

                m_loggerWindows.LogFileName = LOGGER_WINDOWS_NAME;
                // The pane log's size limit comes from the same config value that limits the
                // raw-input files.
                m_loggerWindows.MaxFileSize = _maxLogSize;
                m_loggerWindows.WriteInfo();

                _enabledLogInput = config.LogInput;

                // Exactly one outgoing channel is built: m_httpServer or m_Clients. sendData uses
                // IsUseHttpStreaming to decide which one to use.
                if (IsUseHttpStreaming)
                {
                    useHttpStreaming();
                }
                else
                {
                    useTcpClientPool();
                }

                // The input server starts last, once the outgoing channel is ready to take plug-in
                // output.
                startServer(config);
                m_bLoadSettings = true;
            }
            catch(Exception ex)
            {
                // Any failure in this method ends here: it is written to LD and m_bLoadSettings
                // stays false.
                Debugger.Log(0, "1", ex.Message);
                writeLog(LogWindow.LD, ex.Message);
            }
        }

        private void useHttpStreaming()
        {
            // If Start fails, no message is written here.
            m_httpServer = new HttpServer(_config.HttpStreamingSettings.Ip, _config.HttpStreamingSettings.Port);
            m_httpServer.OnClientConnected += OnRemoteClientConnected;
            m_httpServer.OnClientDisconnected += OnRemoteClientDisconnected;
            if (m_httpServer.Start())
            {
                string msg = string.Format("Http streaming server start listening at {0}", m_httpServer.Url);
                writeLog(LogWindow.LU, msg);
            }
        }

        private void useTcpClientPool()
        {
            // The pool is addressed by the terminal Id registered below; sendData and
            // sendBinaryToClient pass the plug-in's key to Send as that id.
            m_Clients = new ClientSocketPool();
            m_Clients.OnBeginConnect += OnRemoteClientBeginConnect;
            m_Clients.OnConnected += OnRemoteClientConnected;
            m_Clients.OnDisconnected += OnRemoteClientDisconnected;
            m_Clients.OnSendError += OnRemoteClientSendError;
            m_Clients.OnConnectError += OnRemoteClientConnectError;
            // onTrySend is told about each device id the pool is asked to send to, and uses it to
            // build the suggested forwards section.
            m_Clients.OnTrySend += onTrySend;

            if (_config.Forwards != null)
            {
                foreach (var terminal in _config.Forwards)
                {
                    writeLog(LogWindow.LD,
                             string.Format("Forward from terminal {0} to {1}:{2}", terminal.Id, terminal.Ip,
                                           terminal.Port));
                    m_Clients.Add(terminal.Id, terminal.Ip, terminal.Port);
                }
            } // foreach

            m_Clients.PingTime = _config.PingTime;

            // Per this message, PingTime is in seconds.
            writeLog(LogWindow.LD, string.Format("PingTime {0} second(s)", m_Clients.PingTime));
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _reallyClose = true;
            Close();
        }

        /// <summary>
        /// Every pane message goes through here; it reaches the screen only on the next timer tick.
        /// </summary>
        private void writeLog(LogWindow window, string message)
        {
            CSU.BeginInvoke(null, addLogText, window, message);
        }

        /// <summary>
        /// Puts a timestamp on the pane copy only; the rolling log file gets the bare message. A
        /// pane without a buffer is skipped, but the message is still written to the file.
        /// </summary>
        private void addLogText(LogWindow window, string message)
        {
            StringBuilder sb;
            _outputText.TryGetValue(window, out sb);

            if (sb != null)
            {
                sb.AppendLine(string.Format("[{0}] {1}", DateTime.Now, message));
            }

            m_loggerWindows.Info(message);
        }

        private void OnLoadModuleEnd(int nModuleLoaded)
        {
            // Shows the number of loaded modules in the status bar, then lists each plug-in type
            // with its file name, or "unknown" when no file info is available.
            toolStatusLoadModule.Text = nModuleLoaded.ToString();

            writeLog(LogWindow.LD, "Supported protocols: ");
            foreach (var plType in PluginLoader.Instance.GetLoadedPluginsTypes())
            {
                var fi = PluginLoader.Instance.GetPluginFileInfo(plType);
                string fileName = fi == null ? "unknown" : fi.Name;

                writeLog(LogWindow.LD, string.Format("    <{0}>({1})", plType, fileName));
            }
        }

        private void OnLoadModuleError(string szErrorModule)
        {
            writeLog(LogWindow.LD, szErrorModule + " is not plugin.");
        }

        private string GetFullLogGUID(string logGuid)
        {
            return string.Format("{0}.{1}.{2}", LOGGER_CLIENT_NAME, _portType, logGuid.Replace(':', '_'));
        }

        /// <summary>
        /// Rotation keeps at most one backup: the current .LOG file replaces any earlier .LOG.BAK.
        /// Failures are only logged, and the caller continues either way.
        /// </summary>
        private void CreateBackUp(string szLogger)
        {
            try
            {
                string szFileName = $"{szLogger}.LOG";
                if (File.Exists(szFileName))
                {
                    string szBackup = $"{szFileName}.BAK";

                    File.Delete(szBackup);
                    File.Move(szFileName, szBackup);
                }
            }
            catch (Exception ex)
            {
                writeLog(LogWindow.LD, ex.Message);
            }
        }

        private FileStream CreateStream(string szLogger)
        {
            string szFileName = string.Format("{0}.LOG", szLogger);

            try
            {
                // OpenOrCreate plus a seek to the end appends to a file left by an earlier run
                // instead of overwriting it. On failure the error is logged and null is returned.
                FileStream fileStream = new FileStream(szFileName, FileMode.OpenOrCreate, FileAccess.Write);
                fileStream.Position = fileStream.Length;
                return fileStream;
            }
            catch (Exception ex)
            {
                writeLog(LogWindow.LD, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the dictionary key for this client, or an empty string when input logging is
        /// off. The stream is opened only on the first call for a key, so repeated connects and
        /// data reuse it.
        /// </summary>
        private string CreateServerLog(string logGuid)
        {
            if (!_enabledLogInput) return string.Empty;
            lock (m_dicClientLoggers)
            {
                string szFullGUID = GetFullLogGUID(logGuid);

                if (!m_dicClientLoggers.ContainsKey(szFullGUID))
                {
                    m_dicClientLoggers[szFullGUID] = CreateStream(szFullGUID);
                }
                return szFullGUID;
            }
        }

        /// <summary>
        /// Closes and forgets the stream when the client disconnects; the next connect or data from
        /// the same id reopens it in append mode.
        /// </summary>
        private void RemoveServerLog(string logGuid)
        {
            lock (m_dicClientLoggers)
            {
                string szFullGUID = GetFullLogGUID(logGuid);
                if (m_dicClientLoggers.ContainsKey(szFullGUID))
                {
                    m_dicClientLoggers[szFullGUID].Close();
                    m_dicClientLoggers.Remove(szFullGUID);
                }
            }
        }

        private void onClientConnected(object sender, ServerEventArgs e)
        {
            var server = sender as IServer;

            if (server != null)
            {
                writeLog(LogWindow.LU, $"{server.Name}: Connected client at {e.ClientName}");
                // tryAddClient returns false for a client that already has a plug-in, so the
                // second call from onDataReceived never creates a duplicate.
                tryAddClient(e.ClientId);
                CreateServerLog(e.ClientId);
            }
        }

        private void onClientDisconnected(object sender, ServerEventArgs e)
        {
            var server = sender as IServer;

            if (server != null)
            {
                writeLog(LogWindow.LU, $"{server.Name}: Disconnected client from {e.ClientName}");
                lock (m_dicPluginClient)
                {
                    IPosPlugin2 plugin;
                    if (m_dicPluginClient.TryGetValue(e.ClientId, out plugin))
                    {
                        // Unsubscribes first, so the dropped plug-in no longer calls back into the
                        // form; both maps are cleared inside the same lock.
                        plugin.OnPosError -= onPosError;
                        plugin.OnDataReady -= onDataReady;
                        plugin.OnResponse -= onResponse;

                        m_dicPluginClient.Remove(e.ClientId);
                        _clientId.Remove(plugin);
                    }
                }
                RemoveServerLog(e.ClientId);
            }
        }

        private void onDataReceived(object sender, ServerDataEventArgs e)
        {
            var server = sender as IServer;
            if (server != null)
            {
                // The "first data" line is logged only when this call created the client's
                // plug-in.
                if (tryAddClient(e.ClientId))
                    writeLog(LogWindow.LU, $"{server.Name}: Received first data from client at {e.ClientName}:{e.ClientId}");

                processData(e);
            }
        }

        private void onError(object sender, ContainingEventArgs<Exception> e)
        {
            writeLog(LogWindow.LU, e.Data.Message);
        }


        public void OnRemoteClientSendError(string message)
        {
            writeLog(LogWindow.RD, message);
        }

        public void OnRemoteClientConnectError(Socket soc, string ip, int port, Exception e)
        {
        }

        private void OnRemoteClientBeginConnect(Socket soc, string ip, int port)
        {
        }

        private void OnRemoteClientConnected(Socket soc, string ip, int port)
        {
            string szConnected = string.Format("Client connected to {0}:{1}", ip, port);
            writeLog(LogWindow.RD, szConnected);
        }

        /// <summary>
        /// Overload used by the HTTP streaming server; the Socket-based overloads serve the TCP
        /// client pool.
        /// </summary>
        private void OnRemoteClientConnected(System.Net.IPEndPoint endPoint, string terminalId)
        {
            string szConnected = string.Format("Http client connected: terminalId={0}, remoteAddress={1}:{2}",
                                               terminalId, endPoint.Address.ToString(), endPoint.Port);
            writeLog(LogWindow.RD, szConnected);
        }

        private void OnRemoteClientDisconnected(Socket soc, string ip, int port, Exception e)
        {
            string szDisconnected = string.Format("Client disconnected from {0}:{1}", ip, port);
            writeLog(LogWindow.RD, szDisconnected);
        }

        private void OnRemoteClientDisconnected(System.Net.IPEndPoint endPoint, string terminalId,
                                                string exceptionMessage)
        {
            string szDisconnected = string.Format("Client disconnected: terminalId={0}, remoteAddress={1}:{2}, reason={3}",
                                                  terminalId, endPoint.Address.ToString(), endPoint.Port,
                                                  exceptionMessage);
            writeLog(LogWindow.RD, szDisconnected);
        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Show must come first, because minimizing hid the form; then the remembered state is
            // restored.
            Show();
            WindowState = _lastWindowState;
        }

        /// <summary>
        /// Windows sends this message when it asks whether the session may end (logoff or
        /// shutdown).
        /// </summary>
        private static int WM_QUERYENDSESSION = 0x0011;
        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Minimizing hides the form, so only the tray icon remains; the state before
            // minimizing is remembered for restoring.
            if (WindowState != FormWindowState.Minimized)
                _lastWindowState = WindowState;
            if (WindowState == FormWindowState.Minimized)
                this.Hide();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_QUERYENDSESSION)
            {
                // Setting the flag before Close makes MainForm_FormClosing shut everything down
                // instead of hiding; the message then returns without default handling.
                _reallyClose = true;
                Close();
                return;
            }
            base.WndProc(ref m);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_reallyClose)
            {
                Hide();
                e.Cancel = true;
            }
            else
            {
                // Shutdown order: the outgoing TCP pool, then the HTTP server, then the input
                // server is stopped and disposed. Null checks cover whichever channel was never
                // created.
                if (m_Clients != null)
                {
                    m_Clients.Close();
                }
                if (m_httpServer != null)
                    m_httpServer.Dispose();

                if (_server != null)
                {
                    _server.Stop();
                    _server.Dispose();
                }
            }
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only the text boxes are emptied; the pane buffers are untouched, so text already
            // queued still appears on the next tick.
            leftdownText.Text = string.Empty;
            leftupText.Text = string.Empty;
            rightdownText.Text = string.Empty;
            rightupText.Text = string.Empty;
        }

        /// <summary>
        /// Returns true only when it created and registered a new plug-in. A PluginServer supplies
        /// its own plug-in; otherwise the loader is asked for the configured protocol, and an
        /// object that only implements IPosPlugin is wrapped in PosPluginWrapper.
        /// </summary>
        private bool tryAddClient(string key)
        {
            lock (m_dicPluginClient)
            {
                if (!m_dicPluginClient.ContainsKey(key) && IsConfigured)
                {
                    IPosPlugin2 plugin = null;

                    var pluginServer = _server as PluginServer;
                    if (pluginServer != null)
                    {
                        plugin = pluginServer.CreatePlugin();
                    }
                    else
                    {
                        object pl = PluginLoader.Instance.GetPosTranslator(m_ProtocolName);

                        plugin = pl as IPosPlugin2;
                        if (plugin == null && pl is IPosPlugin)
                        {
                            plugin = new PosPluginWrapper(pl as IPosPlugin);
                        }
                    }

                    if (plugin != null)
                    {
                        plugin.OnPosError += onPosError;
                        plugin.OnDataReady += onDataReady;
                        plugin.OnResponse += onResponse;

                        // Plug-ins that implement IPosPluginSettings are configured with the
                        // string built by getPluginSettings before their first use.
                        var plSettings = plugin as IPosPluginSettings;
                        if (plSettings != null)
                            plSettings.SetupPluginSettings(getPluginSettings(_config.PluginSettings));

                        // Both directions of the client-to-plug-in mapping are recorded together
                        // under the lock.
                        m_dicPluginClient[key] = plugin;
                        _clientId[plugin] = key;
                        return true;
                    }
                    else
                    {
                        // With no plug-in the client stays unregistered, so every later data event
                        // calls tryAddClient again.
                        Trace.TraceError("No plugin loaded. Key: {0}", key);
                    }
                }
            }

            return false;
        }

        private void processData(ServerDataEventArgs data)
        {
            // Raw bytes are logged before decoding, even for clients that have no plug-in.
            logInput(data.Data, data.ClientId);

            // Holding the lock during ProcessData runs the plug-ins of all clients one at a time.
            lock (m_dicPluginClient)
            {
                try
                {
                    IPosPlugin2 plugin;
                    if (m_dicPluginClient.TryGetValue(data.ClientId, out plugin))
                        plugin.ProcessData(data.Data, data.Info);
                }
                catch (Exception ex)
                {
                    // The failing input is shown as text decoded with Encoding.Default, the system
                    // ANSI code page on .NET Framework.
                    string szError = string.Format("Some error: {1}{0}Error on input data: {2}", Environment.NewLine,
                                                   ex.Message, Encoding.Default.GetString(data.Data));

                    writeLog(LogWindow.RU, szError);
                }
            }
        }

        private void onPosError(object sender, PosErrorEventArgs args)
        {
            string error = string.Format("Exception(error) message: {1}{0}Exception source: {2}",
                                         Environment.NewLine,
                                         args.Data.Message,
                                         args.Data.Source);

            writeLog(LogWindow.RD, error);
        }

        /// <summary>
        /// Write first, then check Position: once the file reaches _maxLogSize bytes it is closed,
        /// backed up and reopened empty. Example: limit 1000, file at 900, a 200-byte write brings
        /// Position to 1100, which is 1000 or more, so it rotates and those 200 bytes end up in the
        /// backup.
        /// </summary>
        private void logInput(byte[] buffer, string logGUID)
        {
            try
            {
                string szFullGUID = CreateServerLog(logGUID);
                if (string.IsNullOrEmpty(szFullGUID))
                    return;

                lock (m_dicClientLoggers)
                {
                    m_dicClientLoggers[szFullGUID].Write(buffer, 0, buffer.Length);

                    if (m_dicClientLoggers[szFullGUID].Position >= _maxLogSize)
                    {
                        m_dicClientLoggers[szFullGUID].Close();
                        m_dicClientLoggers[szFullGUID] = null;

                        CreateBackUp(szFullGUID);
                        m_dicClientLoggers[szFullGUID] = CreateStream(szFullGUID);
                    }
                }
            }
            catch (Exception ex)
            {
                writeLog(LogWindow.LD, ex.Message);
            }
        }

        private string getPluginSettings(PluginSettings plSettings)
        {
            return string.Empty;
        }


        private string xml2string(XmlDocument xml)
        {
            // A null document gives null, which sendData treats as no coded data.
            if (xml == null)
                return null;

            string result;

            using (StringWriter stringWriter = new StringWriter())
            using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
            {
                // StringWriter is UTF-16, so the saved declaration says utf-16; the Replace
                // changes every occurrence of that text to utf-8. A leading newline is added
                // before the document.
                writer.Formatting = Formatting.Indented;

                xml.Save(writer);

                result = Environment.NewLine +
                         stringWriter.ToString().Replace("utf-16", "utf-8");
            }

            return result;
        }

        private void sendXmlToClient(string clientId, XmlDocument xml, XmlDocument codedXml)
        {
            // A null xml sends nothing and writes no log line; a null codedXml only means the
            // plain form is sent.
            if (xml != null)
                sendStringToClient(clientId, xml2string(xml), xml2string(codedXml));
        }

        private void sendStringToClient(string clientId, string data, string codedData)
        {
            // Sending needs both a key and data; otherwise only "No data received from plugin" is
            // written to RU.
            if (!string.IsNullOrEmpty(clientId) &&
                !string.IsNullOrEmpty(data))
            {
                writeLog(LogWindow.RU,
                         string.Format("Send XML to {0} <{1}> {2}{3}",
                                       IsUseHttpStreaming ? "http client" : "device",
                                       clientId, Environment.NewLine, data));

                sendData(clientId, data, codedData);
            }
            else
            {
                writeLog(LogWindow.RU, "No data received from plugin");
            }
        }

        /// <summary>
        /// In HTTP mode only the plain text is pushed and the coded form is ignored. In TCP mode
        /// the coded text wins when it is present, and both are converted with Encoding.Default.
        /// </summary>
        private void sendData(string clientId, string data, string codedData)
        {
            if (IsUseHttpStreaming)
            {
                m_httpServer.PushMessage(clientId, data);
                return;
            }

            if (!string.IsNullOrEmpty(codedData))
                m_Clients.Send(clientId, Encoding.Default.GetBytes(codedData));
            else
                m_Clients.Send(clientId, Encoding.Default.GetBytes(data));
        }

        private void sendBinaryToClient(string clientId, byte[] data)
        {
            if (!string.IsNullOrEmpty(clientId) &&
                data != null)
            {
                writeLog(LogWindow.RU,
                         string.Format("Send binary data to device <{0}> {1}", clientId, Environment.NewLine));

                // Binary output is passed to the TCP pool unchanged, with no text conversion; HTTP
                // clients get it as text decoded with Encoding.Default, as sendData encodes text.
                if (IsUseHttpStreaming)
                    m_httpServer.PushMessage(clientId, Encoding.Default.GetString(data));
                else
                    m_Clients.Send(clientId, data);
            }
            else
            {
                writeLog(LogWindow.RU, "No data received from plugin");
            }
        }

        private void onDataReady(object sender, DataReadyEventArgs e)
        {
            // Precedence is XML, then Text, then Buffer; only the first one present is sent, and
            // an event with none of them sends nothing.
            if (e.XML != null)
            {
                sendXmlToClient(e.Key, e.XML, e.CodedXml);
            }
            else if (!string.IsNullOrEmpty(e.Text))
            {
                sendStringToClient(e.Key, e.Text, null);
            }
            else if (e.Buffer != null)
            {
                sendBinaryToClient(e.Key, e.Buffer);
            }
        }

        private void onResponse(object sender, ResponseEventArgs e)
        {
            var plugin = sender as IPosPlugin2;
            string key;

            // Replies go back to the register connection that owns the sending plug-in, found
            // through the _clientId reverse map.
            if (plugin != null && _clientId.TryGetValue(plugin, out key))
            {
                _server.Send(key, e.Data);
            }
        }

        /// <summary>
        /// Runs once per new device id. It rebuilds the list of every id seen so far, matches each
        /// one to its config entry, and logs a forwards XML section ready to paste into the config.
        /// Ids without an entry get MUST SET as their address.
        /// </summary>
        private void onTrySend(string id)
        {
            // Called on each sending plug-in's own thread, so two new ids can arrive at once.
            lock (_senders)
            {
                if (!_senders.ContainsKey(id))
                {
                    _senders[id] = id;

                    this.writeLog(LogWindow.LD, string.Format("Found DeviceID {0}.", id));

                    List<Forward> list = new List<Forward>();
                    foreach (var key in _senders.Keys)
                    {
                        Forward fwd = _config != null && _config.Forwards != null
                                          ? _config.Forwards.FirstOrDefault(o => o.Id == key)
                                          : null;
                        if (fwd != null)
                        {
                            list.Add(fwd);
                        }
                        else
                        {
                            list.Add(new Forward { Id = key, Ip = MUST_SET, Port = 0 });
                        }
                    }

                    // Numeric ids sort by value, so "12" and "3" come out as 3, 12; a non-numeric id
                    // sorts by its object's hash code, so its position is arbitrary.
                    list = list.OrderBy(o =>
                                            {
                                                int numericId;
                                                return int.TryParse(o.Id, out numericId) ? numericId : o.GetHashCode();
                                            }).ToList();

                    this.writeLog(LogWindow.LD,
                                  string.Format("Devices[{0}]: {1}", _senders.Count,
                                                string.Join(";", list.Select(o => o.Id))));

                    XElement root = new XElement("forwards");
                    list.ForEach(o =>
                        {
                            // Port 0, which the placeholder entries use, is written as MUST SET
                            // instead of a number.
                            XElement e = new XElement("forward",
                                                      new XAttribute("ip", o.Ip),
                                                      new XAttribute("port",
                                                                     o.Port == 0 ? MUST_SET : o.Port.ToString()),
                                                      new XAttribute("id", o.Id));
                            root.Add(e);
                        });

                    this.writeLog(LogWindow.LD,
                                  string.Format("Forwards section:{0}{1}", Environment.NewLine, root.ToString()));
                }
            }
        }

        /// <param name="textBox">
        /// TextBox instance
        /// </param>
        public static void ScrollToBottom(TextBox textBox)
        {
            // Scrolls to the last page so the newest lines are visible.
            SendMessage(textBox.Handle, MainForm.WM_VSCROLL, (System.IntPtr)MainForm.SB_PAGEBOTTOM, System.IntPtr.Zero);
        }

        /// <summary>
        /// Runs on the UI thread every 1000 ms and moves each non-empty buffer into its text box.
        /// The line count is checked before appending, so a box may go over 1500 lines by one batch
        /// before the next tick clears it.
        /// </summary>
        private void outputTextTimer_Tick(object sender, System.EventArgs e)
        {
            foreach (var item in this._textBoxes)
            {
                var textBox = item.Value;

                if (null == textBox)
                {
                    continue;
                }

                StringBuilder sb;
                if (!this._outputText.TryGetValue(item.Key, out sb))
                {
                    continue;
                }

                if (null == sb || 0 >= sb.Length)
                {
                    continue;
                }

                textBox.SuspendLayout();

                if (textBox.Lines.Length > MAX_TEXT_LINES)
                {
                 textBox.Clear();
                }

                textBox.AppendText(sb.ToString());
                sb.Clear();

                ScrollToBottom(textBox);


                textBox.ResumeLayout();
            }
        }
    }
}
