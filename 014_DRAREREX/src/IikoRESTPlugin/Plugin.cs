/*
 * Polls a REST point-of-sale server on a one-shot timer and turns its events into per-terminal XML
 * messages for the host. On the first tick with no token it logs in with a SHA-1 hex hash of the
 * password. It then downloads the event metadata, which it saves raw and as two function-list text
 * files, and loads the terminal list and the employee id-to-name table. Each later tick fetches
 * events from the last revision, runs them through the loaded stylesheet, enriches each event and
 * raises OnDataReady with its terminal id. Setup must run before Start, and any failure during a
 * tick raises OnPosError and drops the session so the next tick logs in again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using ForwardContracts;
using DRAREREX.Misc;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.ServiceModel.Web;
using System.Security.Cryptography;
using DRAREREX.Serialization;
using System.ServiceModel.Channels;
using System.Net.Security;
using System.ServiceModel;
using PluginPathHelper;

namespace IikoRESTPlugin
{
    internal class Plugin : IAutonomousPosPlugin
    {
        private const string XSLT = "IikoEvents.xslt";
        private const string METADATA = "IicoMetadata.xml";
        /// <summary>
        /// Local time with milliseconds and no zone suffix, sent as the events query's from_time.
        /// </summary>
        private const string TIME_ISO = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff";
        /// <summary>
        /// Shared by all four binding timeouts in Setup, so a stalled request fails after 20
        /// seconds and the tick reports it.
        /// </summary>
        private static readonly TimeSpan TIMEOUT = new TimeSpan(0, 0, 20);
        /// <summary>
        /// Matches the first revision element anywhere in the events reply.
        /// </summary>
        private const string REVISION_NODE = "//revision";
        private const char NUMBER_SEPARATOR = '.';
        /// <summary>
        /// Upper bound on one reply body; a larger events or metadata reply fails the call.
        /// </summary>
        private const long MAX_MESSAGE_SIZE = 0xA00000;
        private PluginLogger.PLogger _logger;
        private IIKOSettings _settings;
        private IIikoService _service;
        private XslCompiledTransform _transform = new XslCompiledTransform();
        private System.Threading.Timer _timer;
        private string _token;
        private bool _connected;
        /// <summary>
        /// Set by Start and cleared by Stop under the timer's lock, which each tick holds while it
        /// runs, so a tick that Stop waited for does not arm the timer again.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Next from_rev to request: one past the revision the server last reported, starting at
        /// zero.
        /// </summary>
        private int _revision;
        /// <summary>
        /// Set once when the plugin is created; only _revision moves forward between polls.
        /// </summary>
        private DateTime _receiveTime = DateTime.Now;
        /// <summary>
        /// Terminal ids collected at login and written to the log.
        /// </summary>
        private List<string> _terminals = new List<string>();
        /// <summary>
        /// Employee id to name, filled at login and cleared on disconnect; used to add userName to
        /// events.
        /// </summary>
        private readonly Dictionary<string, string> USERS = new Dictionary<string, string>();
        /// <summary>
        /// Element names checked in this order for an event's target terminal; the first one
        /// present wins.
        /// </summary>
        private readonly string[] TERMINAL_IDS = new string[] { "terminal" , "targetTerminal"};

        #region IPlugin

        public Plugin()
        {
            // Created stopped; Start arms it and each tick rearms it once at its end, so polls
            // never overlap.
            _timer = new Timer(onTimer);
        }

        public bool Setup(string settings, bool privateLog, ref string errorMessage)
        {
            // Returns null on empty or unreadable settings XML instead of throwing.
            _settings = new XmlStringSerializer<IIKOSettings>(settings).Deserialize();
            if (_settings == null)
            {
                errorMessage = "Invalid settings: " + settings;
                return false;
            }

            try
            {
                // The stylesheet is compiled once here and reused for every poll.
                _transform.Load(Path.Combine(PathHelper.folderTransformations(), XSLT));
            }
            catch (Exception)
            {
                errorMessage = "Cannot load IikoEvents.xslt";
                return false;
            }
             
            // This setting is process-wide and affects every HTTPS connection the host makes, not
            // only this plugin.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            Uri uri = new Uri(_settings.BaseURL);
            WebHttpBinding binding = new WebHttpBinding()
            {
                SendTimeout = TIMEOUT,
                ReceiveTimeout = TIMEOUT,
                OpenTimeout = TIMEOUT,
                CloseTimeout = TIMEOUT,
                MaxReceivedMessageSize = MAX_MESSAGE_SIZE
            };
            // Plain http URLs keep the binding's default of no security; an https address needs
            // transport mode or the channel rejects the scheme.
            if (uri.Scheme == "https")
            {
                binding.Security.Mode = WebHttpSecurityMode.Transport;
            }
            // Requests go straight to BaseURL, ignoring any system proxy.
            binding.UseDefaultWebProxy = false;

            WebChannelFactory<IIikoService> webFactory = new WebChannelFactory<IIikoService>(binding, uri);
            // One channel is kept for the plugin's lifetime, and every REST call below goes
            // through it.
            _service = webFactory.CreateChannel();
            if (binding.Security.Mode == WebHttpSecurityMode.Transport)
            {
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
            }

            if(privateLog)
            {
                // Without privateLog no logger exists, and addLog only forwards errors.
                _logger = new PluginLogger.PLogger(GetPluginType());
            }

            return true;
        }

        public bool Start()
        {
            // Stopping first logs out any live session, so a restart always begins with a fresh
            // login on its first tick.
            Stop();
            lock (_timer)
            {
                _started = true;
                // One-shot: the first tick comes after RequestInterval milliseconds, with no period.
                _timer.Change(_settings.RequestInterval, Timeout.Infinite);
            }
            return true;
        }

        public void Stop()
        {
            // Waits for a running tick, so the session is not used and logged out at once.
            lock (_timer)
            {
                _started = false;
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                if (_connected)
                {
                    // Only a session marked connected is logged out; disconnected then clears the
                    // token and the employee table.
                    _service.LogOut(_token);
                }
                disconnected();
            }
        }

        public string GetPluginType() { return "IikoREST"; }

        public string GetFullDescription()
        {
            return "Implementation of the Iiko protocol for REST";
        }

        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;
        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<PosErrorEventArgs> OnPosError;

        public void Dispose()
        {
            if (_logger != null)
            {
                _logger.Dispose();
            }
        }

        #endregion
        
        /// <summary>
        /// Error messages also reach the host as OnPosError, even when private logging is off.
        /// </summary>
        private void addLog(String message, PluginLogger.logType type)
        {
            if(_logger != null)
            {
                _logger.Log(message, type);
            }

            if(type == PluginLogger.logType.Error)
            {
                onError(new Exception(message));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each one-shot tick.
        /// </summary>
        private void onTimer(object state)
        {
            lock (_timer)
            {
                // A tick that fired just before Stop finds the plugin stopped and does nothing.
                if (!_started)
                {
                    return;
                }
                try
                {
                    // Logs in and loads reference data first if no token is held; false means login
                    // gave no token, and this tick only rearms the timer.
                    if (checkConnection())
                    {
                        XPathDocument iikoEvents;
                        using (Stream events = _service.GetEvents(_token, _receiveTime.ToString(TIME_ISO), _revision))
                        {
                            iikoEvents = new XPathDocument(events);
                        }
                        try
                        {
                            // Storing revision plus one makes the next poll start after the events
                            // just received, so a reply with revision 41 makes the next request use
                            // 42. If the element is missing the call throws, the error is reported and
                            // the old revision is kept, so the same range is asked for again.
                            _revision = iikoEvents.CreateNavigator().SelectSingleNode(REVISION_NODE).ValueAsInt + 1;
                        }
                        catch(Exception e)
                        {
                            onError(e);
                        }
                    
                        // The stylesheet output is built into an XmlDocument so events can be edited
                        // before they are passed on.
                        XmlDocument xml = new XmlDocument();
                        using (XmlWriter writer = xml.CreateNavigator().AppendChild())
                        {
                            _transform.Transform(iikoEvents, null, writer);
                        }
                    
                        // The output's first node is taken as the root, and each of its children is
                        // one event.
                        foreach (XmlNode node in xml.FirstChild.ChildNodes)
                        {
                            XmlElement terminalElement = GetTerminalElement(node);
                            if (terminalElement != null)
                            {
                                XmlDocument data = new XmlDocument();
                                // Enrichment changes the node in the transformed document before the
                                // deep copy below, so the added elements are part of what the host
                                // receives.
                                addAdditionalChilds(node, xml);
                                // Each event gets its own document, so handlers can keep or change it
                                // without touching the others.
                                data.AppendChild(data.ImportNode(node, true));
                                // The terminal element's text is the target; subscribers run
                                // synchronously on this timer thread.
                                OnDataReady.Invoke(this, new DataReadyEventArgs(terminalElement.InnerText, data, null));
                            }
                            else
                            {
                                string msg = string.Format("Can't find terminal Node: {0}", node.InnerXml);
                                // Warning level: the message is only logged, not reported as a POS
                                // error.
                                addLog(msg, PluginLogger.logType.Warning);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure in login, fetch or transform drops the session, and with it a token
                    // whose reference data failed to load, so the next tick logs in again.
                    onError(e);
                    disconnected();
                    _token = null;
                }

                // Rearming after all work spaces polls by RequestInterval, measured from the end of
                // the previous one.
                _timer.Change(_settings.RequestInterval, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Returns the first child element named terminal or targetTerminal, or null when the event
        /// has neither.
        /// </summary>
        private XmlElement GetTerminalElement(XmlNode node)
        {
            foreach (String key in TERMINAL_IDS)
            {
                XmlElement elem = node[key];
                if (elem != null)
                {
                    return elem;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds waiterid copied from the waiter text, then userName looked up in USERS by the user
        /// text. An id missing from USERS throws, which is reported as an error, and a waiterid
        /// already added stays on the node.
        /// </summary>
        private void addAdditionalChilds(XmlNode node, XmlDocument xml)
        {
            try
            {
                XmlElement waiter = node["waiter"];
                if (waiter != null)
                {
                    addElementAfterElement(xml, node, "waiterid", waiter.InnerText);
                }
                XmlElement user = node["user"];
                if (user != null)
                {
                    addElementAfterElement(xml, node, "userName", USERS[user.InnerText]);
                }
            }
            catch (Exception e)
            {
                onError(new Exception("Cannot add additional node" + e.Message));
            }
        }

        private void addElementAfterElement(XmlDocument xml, XmlNode node, string nameNewElement, string valueNewElement)
        {
            // The element is created by the transformed document so it can be appended to its
            // nodes; it goes at the end of the event node.
            XmlElement newElement = xml.CreateElement(nameNewElement);
            newElement.InnerText = valueNewElement;
            node.AppendChild(newElement);
        }

        /// <summary>
        /// Logs in only when no token is held, so reference data is loaded once per session;
        /// returns true when a token is held afterwards.
        /// </summary>
        private bool checkConnection()
        {
            if (String.IsNullOrEmpty(_token))
            {
                string hashPassword = String.Empty;
                using (SHA1 sha = SHA1Managed.Create())
                {
                    // Builds the lower-case hex of the password's SHA-1, two characters per byte:
                    // byte 0x0A becomes "0a", giving 40 characters in all.
                    foreach (var a in sha.ComputeHash(Encoding.UTF8.GetBytes(_settings.Password)))
                    {
                        hashPassword += a.ToString("x2");
                    }
                }

                // The whole reply body becomes the session token and is sent as key on every later
                // call.
                _token = toString(_service.Authorize(_settings.Login, hashPassword));
                
                if (!string.IsNullOrEmpty(_token))
                {
                    // The metadata reply is buffered because it is read twice, once saved verbatim
                    // and once parsed.
                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (Stream s = _service.GetMetadata(_token))
                        {
                            s.CopyTo(stream);
                        }
                        // Rewinds after copying; without this, saveMetadata would write nothing.
                        stream.Seek(0, SeekOrigin.Begin);
                        // Also creates the Temp folder that the two following saves write into, so
                        // it must run first.
                        saveMetadata(stream);
                        // Rewinds again because saveMetadata leaves the stream at its end.
                        stream.Seek(0, SeekOrigin.Begin);
                        XPathDocument doc = new XPathDocument(stream);
                        saveFunctionMap(doc);
                        saveXmlTitles(doc);
                    }
                    getTerminals();

                    // Failures loading terminals or employees are reported but don't stop the
                    // login.
                    saveEmployess();

                    connected();
                }
            }
            return !String.IsNullOrEmpty(_token);
        }

        private void getTerminals()
        {
            try
            {
                addLog("Available terminals:", PluginLogger.logType.Info);

                // Reads terminalDto elements inside any terminalDtoes element; entries without a
                // non-empty id are skipped.
                XPathDocument doc;
                using (Stream terminals = _service.SearchTerminals(_token))
                {
                    doc = new XPathDocument(terminals);
                }
                XPathNodeIterator terminalDtoesNodes = doc.CreateNavigator()
                                                                    .Select("//terminalDtoes");

                while (terminalDtoesNodes.MoveNext())
                {
                    XPathNodeIterator terminalDtoNodes = terminalDtoesNodes.Current
                                                        .Select("terminalDto");

                    while (terminalDtoNodes.MoveNext())
                    {
                        XPathNavigator terminalIdNode = terminalDtoNodes.Current.SelectSingleNode("id");
                        if (terminalIdNode != null)
                        {
                            string terminalId = terminalIdNode.Value;

                            if (!string.IsNullOrEmpty(terminalId))
                            {
                                _terminals.Add(terminalId);

                                addLog("TerminalId: " + terminalId, PluginLogger.logType.Info);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure keeps whatever ids were added before it.
                onError(new Exception("Cannot get a list of used terminals." + e.Message));
            }
        }

        private void saveEmployess()
        {
            try
            {
                XPathDocument doc;
                using (Stream employees = _service.GetEmployees(_token))
                {
                    doc = new XPathDocument(employees);
                }
                XPathNodeIterator employesNodes = doc.CreateNavigator()
                                                                   .Select("//employees");

                while (employesNodes.MoveNext())
                {
                    XPathNodeIterator employeNodes = employesNodes.Current
                                                        .Select("employee");

                    while (employeNodes.MoveNext())
                    {
                        // An employee lacking an id or name element throws on Value and ends the
                        // load here.
                        String id = employeNodes.Current
                            .SelectSingleNode("id").Value;

                        String name = employeNodes.Current
                            .SelectSingleNode("name").Value;

                        // Pairs with an empty id or name are skipped.
                        if(!String.IsNullOrEmpty(id) && !String.IsNullOrEmpty(name))
                        {
                            // Add throws on a repeated id, which ends loading and reports the
                            // error; the entries read before it stay.
                            USERS.Add(id, name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                onError(new Exception("Cannot get a list of Employees." + e.Message));
            }
        }

        private void saveMetadata(Stream stream)
        {
            Directory.CreateDirectory(PathHelper.folderTemp());
            // Overwrites the previous metadata file on each login.
            using (Stream file = File.Create(Path.Combine(PathHelper.folderTemp(), METADATA)))
            {
                stream.CopyTo(file);
            }
        }

        private void saveFunctionMap(XPathDocument doc)
        {
            StringBuilder builder = new StringBuilder();
            // Only function starts are needed: one line per type, with its id as name, its name as
            // description and its computed number as content.
            genFunctions(doc, (funcNum, funcId, funcName) =>
                {
                    builder.AppendLine(string.Format("    <Function name=\"{0}\" description=\"{1}\">{2}</Function>", funcId, funcName, funcNum));
                },
                null, null);
            File.WriteAllText(Path.Combine(PathHelper.folderTemp(), "FunctionMap.txt"), builder.ToString());
        }

        private void saveXmlTitles(XPathDocument doc)
        {
            StringBuilder builder = new StringBuilder();
            StringBuilder builderNames = new StringBuilder();
            // The names section is built separately and appended after all per-function sections.
            builderNames.AppendLine("[FUNCTIONNAME]");
            // Each function produces a [number] header, its name, one line per attribute as name:
            // <id>, and then a blank line; type 1 of group 2 yields [2001].
            genFunctions(doc, (funcNum, funcId, funcName) =>
                {
                    builder.AppendLine(string.Format("[{0}]", funcNum));
                    builder.AppendLine(funcName);
                },
                (attrId, attrName) =>
                {
                    builder.AppendLine(string.Format(" {0}: <{1}>", attrName, attrId));
                },
                (funcNum, funcId, funcName) =>
                {
                    builder.AppendLine();
                    builderNames.AppendLine(string.Format("{0}={1}", funcNum, funcName));
                });
            builder.Append(builderNames);
            // Written in the system's ANSI code page, not UTF-8.
            File.WriteAllText(Path.Combine(PathHelper.folderTemp(), "iiko_default_xml_titles.txt"), builder.ToString(), System.Text.Encoding.Default);
        }

        /// <summary>
        /// Walks every group and its type children in document order and calls the three callbacks
        /// for each type, skipping null ones. Attributes are only visited when onAttribute is
        /// given.
        /// </summary>
        private void genFunctions(XPathDocument doc,
             Action<int, string, string> onFunctionStart, Action<string, string> onAttribute, Action<int, string, string> onFunctionEnd)
        {
            int i = 0;
            XPathNodeIterator groups = doc.CreateNavigator().Select("//group");
            while (groups.MoveNext())
            {
                ++i;
                int j = 0;
                XPathNodeIterator types = groups.Current.Select("type");
                while (types.MoveNext())
                {
                    ++j;
                    // The number is the group index times 1000 plus the type index, both counted
                    // from 1, so the third type of the second group is 2003.
                    int funcNum = i * 1000 + j;
                    // A type or attribute lacking an id or name throws here and ends the walk.
                    string funcId = types.Current.SelectSingleNode("id").Value;
                    string funcName = types.Current.SelectSingleNode("name").Value;
                    if (onFunctionStart != null)
                    {
                        onFunctionStart(funcNum, funcId, funcName);
                    }
                    if (onAttribute != null)
                    {
                        XPathNodeIterator attrs = types.Current.Select("attribute");
                        while (attrs.MoveNext())
                        {
                            string attrId = attrs.Current.SelectSingleNode("id").Value;
                            string attrName = attrs.Current.SelectSingleNode("name").Value;
                            onAttribute(attrId, attrName);
                        }
                    }
                    if (onFunctionEnd != null)
                    {
                        onFunctionEnd(funcNum, funcId, funcName);
                    }
                }
            }
        }

        private string toString(Stream stream)
        {
            // Disposes the passed stream as well as the reader.
            using (stream)
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private void connected()
        {
            // Events fire only on a change of state, so repeated calls are harmless.
            if (!_connected)
            {
                _connected = true;
                CSU.Call(this, OnConnected);
            }
        }

        private void disconnected()
        {
            if (_connected)
            {
                _connected = false;
                // Clearing the token makes the next checkConnection log in again, and clearing
                // USERS lets the reload use Add without duplicate keys.
                _token = null;
                USERS.Clear();
                CSU.Call(this, OnDisconnected);
            }
        }

        private void onError(Exception ex)
        {
            CSU.Call(this, OnPosError, new PosErrorEventArgs(ex));
        }
    }

    /// <summary>
    /// Deserialized from the settings string passed to Setup; RequestInterval is the poll delay in
    /// milliseconds, as given to Timer.Change.
    /// </summary>
    public class IIKOSettings
    {
        public String BaseURL;
        public String Login;
        public String Password;
        public int RequestInterval;
    }
}
