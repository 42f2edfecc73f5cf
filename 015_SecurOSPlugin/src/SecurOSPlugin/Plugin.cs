/*
 * Connects the plugin host to a remote REST event service and turns the events it pushes into
 * transaction blocks. Setup reads the XML settings and prepares an HttpClient that sends JSON with
 * Basic authentication. Start posts one subscription per configured object, pointing at the
 * callback URL. It records each accepted subscription with its terminal id and per-event filters,
 * and starts a listener on that URL. Each JSON batch the listener hands to EventReceiver is
 * matched against those filters and raised through OnDataReady. Stop halts the listener, deletes
 * the recorded subscriptions and raises OnDisconnected, and error-level log lines also raise
 * OnPosError.
 */
using ForwardContracts;
using JSON.Namespace;
using PluginLogger;
using SecurOSPlugin.EventSecurOS;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DRAREREX.Misc;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SecurOSPlugin
{
	/// <summary>
	/// Key of _subscribes; it does not override Equals or GetHashCode, so keys compare by reference
	/// and two entries with equal ids stay distinct.
	/// </summary>
	class SubscribeInfo
    {
        /// <summary>
        /// The id the service returned in the subscription response; UnsubscribeEvents builds its
        /// DELETE URL from it.
        /// </summary>
        public string id_subsribe;
        /// <summary>
        /// Copied from ObjectInfo.idTerminal; when not empty, EventReceiver sends it in place of
        /// the camera id.
        /// </summary>
        public string id_terminal;
    }

    //Load settings and start wait event on which will be subsrcibing id transaction terminal
    class Plugin : IAutonomousPosPlugin
    {
        /// <summary>
        /// The status text a response body carries on success; any other value is logged as an
        /// error.
        /// </summary>
        private const string STATUS_OK = "success";

        private string _debugLogPath;
        private SecurOSSettings _settings;
        private HttpClient _httpClient;
        private PLogger _logger;
        private WrapperHttpListener _httpListener;
        /// <summary>
        /// Set by the first event batch after start and cleared by Stop, so OnConnected and
        /// OnDisconnected each fire once per cycle.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// ASCII bytes of "login:password", Base64-encoded into the Basic Authorization header.
        /// </summary>
        private byte[] _authData;

        /// <summary>
        /// Accepted subscriptions, each mapped to one filter per subscribed event name; written by
        /// the subscription continuation and read on the listener's thread, so both sides lock on
        /// the dictionary itself.
        /// </summary>
        private Dictionary<SubscribeInfo, List<Filter>> _subscribes;

        /// <summary>
        /// Maps "TYPE.ACTION" to the first argument of TransactionBlock, e.g. type FACE_X_SERVER
        /// with action MATCH gives "FACE_X_SERVER.MATCH" and 2; a pair missing here throws
        /// KeyNotFoundException on lookup.
        /// </summary>
        private readonly Dictionary<string, int> FUNC_NUMBERS = new Dictionary<string, int>
        {
            {"FACE_X_SERVER.DETECTION" , 1 },
            {"FACE_X_SERVER.MATCH"  , 2 },
            {"CAM.VCA_EVENT" , 3 }
        };


        /// <summary>
        /// Raised when the first event batch arrives, not when subscribing succeeds.
        /// </summary>
        public event EventHandler OnConnected;

        /// <summary>
        /// Raised from Stop only if OnConnected was raised before.
        /// </summary>
        public event EventHandler OnDisconnected;

        /// <summary>
        /// Raised once per incoming event that matches a recorded filter.
        /// </summary>
        public event EventHandler<DataReadyEventArgs> OnDataReady;

        /// <summary>
        /// Raised for each error-level log line and for each exception caught while subscribing.
        /// </summary>
        public event EventHandler<PosErrorEventArgs> OnPosError;

        /// <summary>
        /// Must run before Start; returns false with errorMessage set when deserialization gives
        /// null, and creates the private log only when privateLog is true.
        /// </summary>
        public bool Setup(string settings, bool privateLog, ref string errorMessage)
        {
            _settings = new DRAREREX.Serialization.XmlStringSerializer<SecurOSSettings>(settings).Deserialize();
            if (_settings == null)
            {
                errorMessage = "Invalid settings: " + settings;

                return false;
            }

            _subscribes = new Dictionary<SubscribeInfo, List<Filter>>();
            // Login and password are joined with a colon as Basic authentication requires;
            // Encoding.ASCII turns characters outside ASCII into question marks.
            _authData = Encoding.ASCII.GetBytes(string.Format("{0}:{1}", _settings.Login, _settings.Password));

            if (privateLog)
            {
                _logger = new PLogger(GetPluginType());
            }

            SetupClientHttp();
            return true;
        }

        //Setup client http and add options request
        private void SetupClientHttp()
        {
            _httpClient = new HttpClient();
            // Default headers go on every request this client sends, so SendRequest adds no
            // authentication of its own.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(_authData));
            // SendRequest passes relative URLs, which resolve against this base address.
            _httpClient.BaseAddress = new Uri(_settings.BaseApiURL);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        private void StartListener()
        {
            // Listens on the same URL the subscriptions give the service as callback, so the
            // service's posts arrive here.
            _httpListener = new WrapperHttpListener(_settings.Subscribtions.CallbackUrl);
            _httpListener.onEventData += EventReceiver;
            _httpListener.onMessageLog += EventOnLog;
            _httpListener.StartListen();
        }

        //Create request body and clientHttp and wait response and ending init
        private async void SubscribeOnEvents()
        {
            // Start does not await this async void method, so it returns at the first await; the
            // listener may start, and events arrive, before any subscription is recorded. Each
            // object is subscribed separately, and a failure of one is logged while the loop goes
            // on.
            foreach (ObjectInfo objInfo in _settings.Subscribtions.ObjectInfo)
            {
                // The request carries an empty action; the wanted actions are kept only as the
                // local filters built below.
                SecurOSRequest request = new SecurOSRequest()
                {
                    callback = _settings.Subscribtions.CallbackUrl,
                    filter = new Filter()
                    {
                        action = "",
                        id = isValidField(objInfo.Id) ? objInfo.Id : "",
                        type = objInfo.Type
                    }
                };

                try
                {
                    // Expects 201 Created; any other status is logged as an error, which also
                    // raises OnPosError, and the next object is tried.
                    using (HttpResponseMessage response = await SendRequest(SecurOSUrl.SubscriptionsEventUrl(), "POST", request.ToJson()))
                    {
                        if (response.StatusCode != HttpStatusCode.Created)
                        {
                            string message = $"Not created subscription: url={SecurOSUrl.SubscriptionsEventUrl()} requestParam={request.ToString()} statusCode={response.StatusCode.ToString()}";
                            addLog(message, logType.Error);
                            continue;
                        }
                        using (HttpContent content = response.Content)
                        {
                            //log this response status and data and if ok save id subscribe
                            SecurOSResponse respBody = (await content.ReadAsStringAsync()).FromJson<SecurOSResponse>();
                            // Nothing is recorded unless the body's status is success, so this
                            // object's events are later logged as not subscribed.
                            if (ValidAndSuccessResponse(respBody, "Subscribes"))
                            {
                                SubscribeInfo subscribeInfo = new SubscribeInfo()
                                {
                                    id_subsribe = respBody.data.id,
                                    id_terminal = objInfo.idTerminal
                                };
                                List<Filter> filters = new List<Filter>();

                                // One filter per configured event name, sharing the request's id
                                // and type; an empty id later matches any event id.
                                foreach (var notify in objInfo.SubscribeEvent)
                                {
                                    Filter filter = new Filter()
                                    {
                                        action = notify.Name,
                                        id = request.filter.id,
                                        type = request.filter.type
                                    };

                                    filters.Add(filter);
                                }

                                // Events may already arrive on the listener's thread.
                                lock (_subscribes)
                                {
                                    _subscribes.Add(subscribeInfo, filters);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from sending or parsing one object's subscription are raised as
                    // OnPosError and do not stop the loop.
                    onError(ex);
                }
            }
        }

        //Create request message for methods describe
        //in configure file and return response 
        private Task<HttpResponseMessage> SendRequest(string url, string method, string param = "")
        {
            // The label only tags the log line: a request without a body is logged as an
            // unsubscribe.
            string operation = string.IsNullOrEmpty(param) ? "Unsubsribe" : "Subscribe";
            string message = $"[Request][{operation}] to event: url={_httpClient.BaseAddress}{url}  method={method}  param={param}";
            addLog(message, logType.Info);

            switch (method)
            {
                // POST carries the JSON body as UTF-8; DELETE carries none.
                case "POST":
                    return _httpClient.PostAsync(url, new StringContent(param, Encoding.UTF8, "application/json"));
                case "DELETE":
                    return _httpClient.DeleteAsync(url);
                default:
                    return new Task<HttpResponseMessage>(() => new HttpResponseMessage(HttpStatusCode.MethodNotAllowed));
            }

        }

        //check response on status
        private bool ValidAndSuccessResponse(SecurOSResponse resp, string operation)
        {
            // Success is an exact, case-sensitive match of the status text; the log line reads
            // resp.data.filter, so a response without it throws to the caller's catch.
            bool status = (resp.status == STATUS_OK);
            logType type = status ? logType.Info : logType.Error;
            string message = $"[Response][{operation}] to event: Action={resp.data.filter.action}  Id={resp.data.filter.id}  Type={resp.data.filter.type}  Status={resp.status}";
            addLog(message, type);
            return status;
        }

        //--> Main Method
        public void EventReceiver(string response)
        {
            // Any batch from the listener counts as being connected, even one that fails to parse.
            connected();
            // With no OnDataReady handler the batch is not parsed at all.
            if (OnDataReady != null)
            {
                try
                {
                    // The body is a JSON array of events; one failure anywhere, such as a type and
                    // action missing from FUNC_NUMBERS, ends the batch in the catch below,
                    // dropping the events after it while those before it were already raised.
                    var eventList = response.FromJson<List<IncomingEvent>>();
                    foreach (IncomingEvent ev in eventList)
                    {                       
                        SubscribeInfo subInfo = GetSubscribeInfo(ev);
                        if (subInfo != null)
                        {
                            string func = ev.type + "." + ev.action;
                            TransactionBlock tBlock = new TransactionBlock(FUNC_NUMBERS[func], func);
                            tBlock.AddValue("action", ev.action);
                            tBlock.AddValue("type", ev.type);
                            tBlock.AddValue("type_id", ev.id);
                            tBlock.AddValue("timestamp", ev.time);

                            // The comment parameter is itself JSON, parsed for every matched
                            // event; its fields are read only in the FACE_X_SERVER branch.
                            RootCommentData commentData = ev.@params.comment.FromJson<RootCommentData>();
                            string camId = string.Empty;


                            // Face events take the camera id from the comment; MATCH adds the
                            // similarity and the first, middle and last names joined by single
                            // spaces, so an empty middle name leaves two spaces.
                            if (ev.type == "FACE_X_SERVER")
                            {
                                tBlock.AddValue("cam_id", commentData.cam_id);
                                camId = commentData.cam_id;
                                if (ev.action == "MATCH")
                                {
                                    tBlock.AddValue("similarity", commentData.similarity.ToString());
                                    tBlock.AddValue("person", commentData.person.first_name + " " + commentData.person.middle_name + " " + commentData.person.last_name);
                                }
                            }
                            // VCA_EVENT is checked by action alone, and the event's own id stands
                            // for the camera.
                            if (ev.action == "VCA_EVENT")
                            {
                                camId = ev.id;
                                tBlock.AddValue("description", ev.@params.description);
                                tBlock.AddValue("commentText", ev.@params.commentText);
                            }

                            // With a terminal set for the subscription, a known camera id is
                            // replaced by the terminal id and an unknown one becomes "*": cam_id
                            // "5" with terminal "T1" gives "T1", an empty cam_id gives "*".
                            // Without a terminal the camera id is sent as found, possibly empty.
                            if (!string.IsNullOrEmpty(subInfo.id_terminal))
                            {
                                camId = string.IsNullOrEmpty(camId) ? "*" : subInfo.id_terminal;
                            }

                            OnDataReady(this, new DataReadyEventArgs(camId, tBlock.Xml, null));
                        }
                        else
                        {
                            // Events no filter matches are only logged as warnings.
                            string message = $"Not subscribe this event: type[{ev.type}] action[{ev.action}] id[{ev.id}]";
                            addLog(message, logType.Warning);
                        }

                    }
                }
                catch (Exception e)
                {
                    // Error level, so through addLog this also raises OnPosError.
                    addLog("Error Receive Event" + e.Message, logType.Error);
                }


            }

        }

        //Delegate events for plugin during operation
        public void EventOnLog(string message, logType type)
        {
            addLog(message, type);
        }

        /// <summary>
        /// Same lookup as in EventReceiver; throws KeyNotFoundException for an unlisted pair.
        /// </summary>
        private int getFuncNumber(string type, string action)
        {
            string func = type + "." + action;
            return FUNC_NUMBERS[func];
        }

        /// <summary>
        /// Returns the first subscription holding a filter whose action and type equal the event's
        /// exactly and whose id equals the event id; an empty filter id takes the event's own id
        /// and so matches any. Returns null when none matches.
        /// </summary>
        private SubscribeInfo GetSubscribeInfo(IncomingEvent inEvent)
        {
            lock (_subscribes)
            {
                foreach (var item in _subscribes)
                {
                    foreach (Filter filter in item.Value)
                    {
                        string eventID = isValidField(filter.id) ? filter.id : inEvent.id;
                        if (inEvent.action == filter.action && inEvent.type == filter.type && inEvent.id == eventID)
                        {
                            return item.Key;
                        }
                    }
                }
            }
            return null;
        }

        private bool IsSubscribes()
        {
            return _subscribes.Count > 0;
        }

        private bool isValidField(string field)
        {
            return !string.IsNullOrEmpty(field);
        }

        //Creat unsubscribe request body and clientHttp and wait response and ending unsubscibe
        private void UnsubscribeEvents()
        {
            if (!IsSubscribes())
            {
                return;
            }
            // One try covers the whole loop, so an exception stops the remaining deletions, while
            // non-OK statuses are only logged and skipped.
            try
            {
                foreach (SubscribeInfo subscribeInfo in _subscribes.Keys)
                {
                    // .Result blocks the calling thread until the DELETE completes.
                    using (HttpResponseMessage response = SendRequest(SecurOSUrl.UnSubscriptionsEventUrl(subscribeInfo.id_subsribe), "DELETE", "").Result)
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            string message = $"Unsubscriptions problem: url = {SecurOSUrl.UnSubscriptionsEventUrl(subscribeInfo.id_subsribe)}";
                            addLog(message, logType.Error);
                            continue;
                        }
                        using (HttpContent content = response.Content)
                        {
                            SecurOSResponse respBody = content.ReadAsStringAsync().Result.FromJson<SecurOSResponse>();

                            // The outcome only decides the log level.
                            ValidAndSuccessResponse(respBody, "Unsubscribe");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                addLog(e.Message, logType.Error);
            }
        }

        /// <summary>
        /// Subscribing is not awaited, so Start returns true before the service has answered;
        /// failures show up only as OnPosError.
        /// </summary>
        public bool Start()
        {
            SubscribeOnEvents();
            StartListener();
            return true;
        }

        /// <summary>
        /// Needs Start first, since the listener is created there; it stops before the deletions so
        /// no events arrive while subscriptions are removed, and the handlers are detached
        /// afterwards.
        /// </summary>
        public void Stop()
        {
            _httpListener.StopListen();
            UnsubscribeEvents();
            _httpListener.onEventData -= EventReceiver;
            _httpListener.onMessageLog -= EventOnLog;
            disconnected();
        }

        public string GetPluginType()
        {
            return "SecurOS";
        }

        public string GetFullDescription()
        {
            return "SecurOS Plugin";
        }

        /// <summary>
        /// Closes only the private log; the listener and subscriptions are left to Stop.
        /// </summary>
        public void Dispose()
        {
            if (_logger != null)
            {
                _logger.Dispose();
            }
        }

        /// <summary>
        /// Errors raise OnPosError even when no private log exists, since that log is created only
        /// with privateLog.
        /// </summary>
        private void addLog(string message, logType type)
        {
            if (_logger != null)
            {
                _logger.Log(message, type);
            }
            if (type == logType.Error)
                onError(new Exception(message));
        }
        private void connected()
        {
            if (!_connected)
            {
                _connected = true;
                // OnConnected goes to CSU.Call only on the change from false to true.
                CSU.Call(this, OnConnected);
            }
        }

        private void disconnected()
        {
            if (_connected)
            {
                _connected = false;
                CSU.Call(this, OnDisconnected);
            }
        }

        private void onError(Exception ex)
        {
            CSU.Call(this, OnPosError, new PosErrorEventArgs(ex));
        }
    }
}
