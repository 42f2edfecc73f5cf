/*
 * Hosts the WCF REST endpoint and checks posted transaction data before it is forwarded as
 * OnDataReceived. The constructor stores itself in the static WebServiceServer.Server, so service
 * instances that WCF creates per request can call ProcessData or ProcessRawData. ProcessData reads
 * Terminal, FunctionNumber and TransactionTimestamp from either an XML TransactionBlock root or a
 * flat JSON object. It requires all three to be non-empty and the timestamp to start with a
 * date-time in milliseconds. Each failure is thrown as an exception whose message the service
 * returns to the poster. All processing runs under _lock, one request at a time.
 */
using ForwardContracts;
using DRAREREX.Misc;
using JSON.Namespace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using DRAREREX.Framework.Utility.Logging;
using System.Text.RegularExpressions;

namespace MixForward.Server
{
	class WebServiceHolder : IServer
	{
		const string NAME = "Webservice server holder";

		public string Name
		{
			get { return NAME; }
		}

		private object _lock;
		/// <summary>
		/// Static, so every holder instance shares one host, and Start on a second holder replaces
		/// the first one's reference.
		/// </summary>
		private static WebServiceHost _webServiceHost;
		private readonly Uri _uri;
		private Regex _regex;

		const string TRANSACTION_BLOCK = "TransactionBlock";
		const string FUNCTION_NUMBER = "FunctionNumber";
		const string TIMESTAMP = "TransactionTimestamp";
		const string TERMINAL = "Terminal";

		public WebServiceHolder(string ip, int port)
		{
			_lock = new object();
			WebServiceServer.Server = this;
			_uri = new Uri(string.Format("http://{0}:{1}", string.IsNullOrEmpty(ip) ? "localhost" : ip, port));
			// Anchored only at the start, so text after the milliseconds, such as a zone suffix,
			// still matches.
			_regex = new Regex(@"^[0-9]{4}-[0-9]{2}-[0-9]{2}T[0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}");
		}

		public override string ToString()
		{
			return string.Format("{0} - {1}", NAME, _uri.ToString());
		}

		public bool Start()
		{
			try
			{
				_webServiceHost = new WebServiceHost(typeof(WebServiceServer), _uri);
				// Raises both size limits to Int32.MaxValue so large transaction bodies are not
				// rejected by the binding.
				var binding = new WebHttpBinding { MaxBufferSize = Int32.MaxValue, MaxReceivedMessageSize = Int32.MaxValue };
				// The empty relative address places the endpoint at the base URI itself.
				_webServiceHost.AddServiceEndpoint(typeof(IWebServiceServer), binding, string.Empty);
				_webServiceHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceDebugBehavior>().HttpHelpPageEnabled = false;
				_webServiceHost.Open();
				return true;
			}
			catch (Exception e)
			{
				// A failed open is reported through OnError and Start returns false; the faulted
				// host is aborted and dropped, so Stop has nothing left to close.
				CSU.Call(this, OnError, e);
				if (_webServiceHost != null)
				{
					_webServiceHost.Abort();
					_webServiceHost = null;
				}
			}
			return false;
		}

        public void ProcessData(string values, bool jsonFormat)
        {
            lock (_lock)
            {
                string terminal;
                string functionNumber;
                string timestamp;
                if (!jsonFormat)
                {
                    // Malformed XML throws here, and the parser's message becomes the error
                    // description sent back to the poster.
                    var doc = XDocument.Parse(values);
                    if (doc.Root.Name.LocalName == TRANSACTION_BLOCK)
                    {
                        // Only direct children of the root element are read, so nested fields are
                        // not found.
                        functionNumber = getParam(FUNCTION_NUMBER, doc);
                        timestamp = getParam(TIMESTAMP, doc);
                        terminal = getParam(TERMINAL, doc);
                    }
                    else
                    {
                        throw new Exception("Invalid xml data");
                    }
                }
                else
                {
                    // A null parse result becomes an empty dictionary, so missing fields come back
                    // as null and fail the mandatory check below.
                    var doc = JSONHelper.FromJson<Dictionary<string, string>>(values) ?? new Dictionary<string, string>();
                    terminal = getParam(TERMINAL, doc);
                    functionNumber = getParam(FUNCTION_NUMBER, doc);
                    timestamp = getParam(TIMESTAMP, doc);
                }
                // An empty XML element also fails here, because getParam returns its empty Value.
                if (string.IsNullOrEmpty(terminal) || string.IsNullOrEmpty(functionNumber) || string.IsNullOrEmpty(timestamp))
                {
                    throw new Exception(string.Format("Mandatory parameters {0}, {1}, {2}", TERMINAL, FUNCTION_NUMBER, TIMESTAMP));
                }
                if (!_regex.IsMatch(timestamp))
                {
                    throw new Exception(string.Format("Parameter '{0}' must be in a format yyyy-MM-ddTHH:mm:ss.fff", TIMESTAMP));
                }
                // The terminal becomes the event's client id, and the original body is forwarded
                // unchanged as UTF-8 bytes.
                CSU.Call(this, OnDataReceived, new ServerDataEventArgs(terminal, NAME, Encoding.UTF8.GetBytes(values), new PluginAdditionalInfo { Terminal = terminal }));
            }
        }

        /// <summary>
        /// Forwards any body without parsing or field checks, with an empty PluginAdditionalInfo
        /// and the holder name as client id.
        /// </summary>
        public void ProcessRawData(string values)
        {
            lock (_lock)
            {
                CSU.Call(this, OnDataReceived, new ServerDataEventArgs(NAME, NAME, Encoding.UTF8.GetBytes(values), new PluginAdditionalInfo()));
            }
        }

        /// <summary>
        /// A missing element makes FirstOrDefault return null; the resulting exception is replaced
        /// with "Invalid param &lt;name&gt;".
        /// </summary>
        private string getParam(string paramName, XDocument doc)
		{
			try
			{
				return doc.Root.Elements(paramName).FirstOrDefault().Value;
			}
			catch (Exception)
			{
				throw new Exception(string.Format("Invalid param {0}", paramName));
			}
		}

		/// <summary>
		/// A missing key yields null rather than an exception; the caller's mandatory check handles
		/// it.
		/// </summary>
		private string getParam(string paramName, Dictionary<string, string> values)
		{
			string retVal;
			values.TryGetValue(paramName, out retVal);
			return retVal;
		}

		public void Stop()
		{
			try
			{
				if (_webServiceHost != null)
				{
					_webServiceHost.Close();
					_webServiceHost = null;
				}
			}
			catch (Exception e)
			{
				CSU.Call(this, OnError, e);
			}
		}

		/// <summary>
		/// Always returns false, because this server has no channel for pushing data back to
		/// clients.
		/// </summary>
		public bool Send(string clientId, byte[] data)
		{
			return false;
		}


		public event EventHandler<ServerEventArgs> OnClientConnected;

		public event EventHandler<ServerEventArgs> OnClientDisconnected;

		public event EventHandler<ServerDataEventArgs> OnDataReceived;

		public event ContainingEventHandler<Exception> OnError;


		/// <summary>
		/// Holds nothing to release; the host is closed only through Stop.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
