/*
 * Receives HTTP requests on one URL prefix and passes each request body to onEventData as a
 * string, reporting progress through onMessageLog. StartListen starts the HttpListener and
 * launches the receive loop. Each request is read, answered with an empty 200 response, and then
 * raised as an event. StopListen clears the flag and closes the listener, which ends the loop.
 */
using PluginLogger;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace SecurOSPlugin
{
	internal class WrapperHttpListener
	{
		//--> Delagation events
		public delegate void OnEvent(string msg);

		public event OnEvent onEventData;

		public delegate void OnMessageLog(string logStr, logType type);

		public event OnMessageLog onMessageLog;

		private string _url;

		/// <summary>
		/// Volatile because StopListen writes it from another thread while the receive loop reads
		/// it.
		/// </summary>
		private volatile bool isListening;

		private Thread bgListnearThread;

		private HttpListener _listener;

        private HttpListenerContext context;

        //reference to context.Request property
        private HttpListenerRequest request;

        //reference to context.Response property
        private HttpListenerResponse response;

        public WrapperHttpListener(string url)
		{
			_url = url;
			_listener = new HttpListener();
		}

        //Add _url into listener options and
        //start listener in background thread
        public void StartListen()
		{
			try
			{
                // HttpListener requires each prefix to end with "/"; a bad prefix or a start
                // failure is logged, and isListening stays false.
                _listener.Prefixes.Add(this._url);
                _listener.Start();
                isListening = true;
				onLog("Start listener server ...", logType.Info);
				// Start is async void, so this thread returns at the first await and later
				// iterations continue on thread-pool threads.
				bgListnearThread = new Thread(new ThreadStart(this.Start));
				bgListnearThread.IsBackground = true;
				bgListnearThread.Start();
			}
			catch (Exception e)
			{
				onLog("failed to create Listener Server " + e.Message, logType.Error);
			}
		}

        //Listener loop for receive request data
        public async void Start()
		{
			while (isListening)
			{
				try
				{
                    // Only one request is awaited and handled at a time; the context, request and
                    // response fields are overwritten for each request.
                    context = await _listener.GetContextAsync();

                    request = context.Request;
                    response = context.Response;
                    if (!request.HasEntityBody)
					{
						// A request without a body is only logged; an empty string is still read
						// and raised.
						onLog("Request has not entity body", logType.Warning);
					}
					System.IO.Stream body = request.InputStream;
					System.Text.Encoding encoding = request.ContentEncoding;
					System.IO.StreamReader reader = new System.IO.StreamReader(body, encoding);
					string msg = reader.ReadToEnd();

					response.Headers.Clear();
					response.SendChunked = false;
					response.StatusCode = 200;
					response.Headers.Add("Server", string.Empty);
					response.Headers.Add("Date", string.Empty);
                    // The reply is sent before handlers run, so the sender never waits on event
                    // processing.
                    response.Close();
					// raise event for message
					onEventData(msg);
				}
				catch (Exception err)
				{
					// A failed request ends only itself; StopListen ends the loop.
					onLog("Listener undefined behavior " + err.Message, logType.Error);
				}
			}
		}

		public void onLog(string message, logType type)
		{
			if(onMessageLog != null) onMessageLog(message, type);
		}

		//When termialsevermanager call onStop then stop listener in underground thread
		//and join
		public void StopListen()
		{
			onLog("Stop listener server ...", logType.Info);
			isListening = false;
			if (bgListnearThread != null && _listener != null)
			{
				// Stopping the listener makes the pending GetContextAsync throw; the loop logs
				// that error, sees the cleared flag and exits.
				_listener.Stop();
				_listener.Close();
				// Waits at most one second for the thread, then returns anyway.
				bgListnearThread.Join(1000);
            }
        }
    }
}
