/*
 * Polls a purchase service on a one-shot timer and turns each returned receipt into an XML
 * transaction block raised through OnDataReady. Setup deserializes the XML settings and builds the
 * HTTP requester, with the token sent as the Authorization header. Start arms the timer. Each tick
 * posts a JSON body covering the window from the previous send time to now, moves the window start
 * forward when the request succeeded, processes the reply and re-arms the timer unless Stop came
 * meanwhile. Connection state is a flag set by each successful tick and cleared by Stop, so the
 * connected and disconnected events fire only on transitions. Setup must succeed before Start,
 * because both the timer and the tick read the settings.
 */
using JSON.Namespace;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Xml.Xsl;
using HttpHelper;
using ForwardContracts;
using PluginLogger;
using DRAREREX.Serialization;
using DRAREREX.Misc;

namespace SelvaVel
{
    /// <summary>
    /// Holds the relative request path, which SimpleHttpRequester appends directly to BaseUrl.
    /// </summary>
    internal static class GALLEDEXUrlApi
    {
        // Возвращает относительный URL запроса для списка чеков за период
        public static string GetUrlPurchases()
        {
            return "get-purchases";
        }

        // Возвращает список параметров для запроса списка чеков за период
        public static string GetParamPurchases(string dateFrom, string dateTo)
        {
            // Produces key=value pairs joined by &, in the form that a GET request appends after
            // the question mark.
            return $"data_from={dateFrom}&date_to={dateTo}";
        }
    }

    /// <summary>
    /// Filled from the settings XML by XmlSerializer, so the public field names are the element
    /// names it expects.
    /// </summary>
    public class SelvaVelSettings
    {
        public string BaseUrl;

        public string Token;

        /// <summary>
        /// Milliseconds from the end of one tick to the start of the next, passed straight to
        /// Timer.Change.
        /// </summary>
        public int RequestInterval;

        /// <summary>
        /// When true, TransactionTimestamp comes from the receipt's own purchase_datetime instead
        /// of the local time of processing.
        /// </summary>
        public bool UseTimeInReceipt;
    }

    /// <summary>
    /// One receipt from the service's JSON; JavaScriptSerializer matches these lowercase property
    /// names to the JSON keys.
    /// </summary>
    public class ListReceipt
    {
        public string purchase_id { get; set; }
        public string external_purchase_id { get; set; }
        public double payment_amount { get; set; }
        public string purchase_datetime { get; set; }
        public string sale_point_id { get; set; }
        public string sale_point_name { get; set; }
    }

    /// <summary>
    /// Top-level JSON reply; only list is read, and a null list makes the receipt loop throw, which
    /// processResponse reports as an error.
    /// </summary>
    public class GalledexResponseStruct
    {
        public bool success { get; set; }
        public ListReceipt[] list { get; set; }
        public string logger { get; set; }
    }

    public class SelvaVelClass : IAutonomousPosPlugin
    {
        /// <summary>
        /// Serialized by ToJson into the POST body, where NullPropertiesConverter drops any
        /// property whose value is null.
        /// </summary>
        public class PostParam
        {
            public string date_from { get; set; }
            public string date_to { get; set; }
            public bool with_noauth_purchase { get; set; }
        }

        /// <summary>
        /// Local date and time with a space separator and no fraction, used for both window bounds
        /// in the request body.
        /// </summary>
        private const string TIME_ISO = "yyyy'-'MM'-'dd' 'HH':'mm':'ss";

        private const string XSLT = "SelvaVel.xslt";

        private const string TIMESTAMP = "TransactionTimestamp";

        /// <summary>
        /// Format with milliseconds written into TransactionTimestamp; the literal T separates the
        /// date from the time.
        /// </summary>
        private const string TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";

        private readonly int FUNCTION_NUMBER = 1;

        private readonly string FUNCTION_NAME = "Purchase";

        private SelvaVelSettings m_settings = null;

        /// <summary>
        /// Start of the next request window, tracked in UTC; it begins at construction, so the
        /// first request asks for receipts since the plugin object was created.
        /// </summary>
        private DateTime m_dateFrom = DateTime.UtcNow;

        private XslCompiledTransform m_transform = new XslCompiledTransform();

        private SimpleHttpRequester m_HttpClient = null;
        private Timer m_timer = null;
        PLogger m_logger = null;

        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<ResponseEventArgs> OnResponse;
        public event EventHandler<PosErrorEventArgs> OnPosError;
        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;

        /// <summary>
        /// Records whether OnConnected was the last state event raised, so connected and
        /// disconnected each fire once per transition.
        /// </summary>
        private bool m_connected;

        /// <summary>
        /// Set by Start and cleared by Stop under the timer's lock, under which a running tick
        /// checks it before it sets the connected state or re-arms the timer.
        /// </summary>
        private bool m_started;

        public SelvaVelClass()
        {
            // Created with no due time, so nothing runs until Start arms it.
            m_timer = new Timer(new TimerCallback(sendRequestGetPurshases));
        }

        public string GetPluginType()
        {
            return "SelvaVel";
        }

        public string GetFullDescription()
        {
            return "SelvaVel";
        }

        /// <summary>
        /// Returns false, with the raw settings text in errorMessage, when deserialization yields
        /// null; otherwise the requester gets a 5000 ms timeout and the token as its Authorization
        /// header.
        /// </summary>
        public bool Setup(string settings, bool privateLog, ref string errorMessage)
        {
            // Десериализация настроек
            m_settings = new XmlStringSerializer<SelvaVelSettings>(settings).Deserialize();
            // Парсинг настроек
            if (m_settings != null)
            {
                // Инициализация HttpClient
                m_HttpClient = new SimpleHttpRequester(new HttpBaseParams { baseUrl = m_settings.BaseUrl, timeout = 5000, additionalHeaders = new Dictionary<string, string> { { "Authorization", m_settings.Token } } });
                // Requester log messages go through addLog, which ignores them until the private
                // log below is created.
                m_HttpClient.onEventLog += addLog;
            }
            else
            {
                errorMessage = "Invalid settings: " + settings;
                return false;
            }
            // Включаем запись лога плагина, если указали в настройках
            if (privateLog)
            {
                // The logger is named after the plugin type, so its files go into a subfolder of
                // that name under Logs.
                m_logger = new PLogger(GetPluginType());
            }
            return true;
        }

        /// <summary>
        /// Arms the timer for a single tick after RequestInterval ms, with no period; each tick
        /// re-arms the timer itself, so ticks never overlap. For example, an interval of 60000 and
        /// a 2 s request give ticks about 62 s apart.
        /// </summary>
        public bool Start()
        {
            // Stop runs first, so a restart begins from a disarmed timer and a disconnected state.
            Stop();
            m_started = true;
            // Запускаем таймер по периодической отправки запросов чеков за последний период
            m_timer.Change(m_settings.RequestInterval, Timeout.Infinite);
            return true;
        }

        /// <summary>
        /// Disarms the timer and raises OnDisconnected if the plugin was connected.
        /// </summary>
        public void Stop()
        {
            lock (m_timer)
            {
                m_started = false;
                // Останавливаем таймер
                m_timer.Change(Timeout.Infinite, Timeout.Infinite);
                disconnected();
            }
        }

        // Метод запроса списка чеков за последний период
        private void sendRequestGetPurshases(object state)
        {
            // A tick that fired just before Stop does nothing.
            if (!m_started)
            {
                return;
            }
            // Время отправки запроса
            DateTime dateNow = DateTime.UtcNow;
            // Отправляем запрос
            string response = m_HttpClient.SendRequest(GALLEDEXUrlApi.GetUrlPurchases(), new RequestParams { method = "POST", contentType = "application/json", parameters = new PostParam { date_from = m_dateFrom.ToLocalTime().ToString(TIME_ISO), date_to = dateNow.ToLocalTime().ToString(TIME_ISO) , with_noauth_purchase = true }.ToJson() });
            // A failed request gives an empty string: the window start and the connected state
            // stay, so the next tick asks for this window again.
            if (response != string.Empty)
            {
                // Сохраняем время отправки запроса, для следующей отправке 
                m_dateFrom = dateNow;
                // The next window begins where this one ended; both bounds are tracked in UTC but
                // sent as local time. After a Stop during this tick the plugin stays disconnected.
                lock (m_timer)
                {
                    if (m_started)
                        connected();
                }
            }
            // Обработка ответа
            processResponse(response);
            // Перезапускаем таймер; after a Stop during this tick it stays disarmed.
            lock (m_timer)
            {
                if (m_started)
                    m_timer.Change(m_settings.RequestInterval, Timeout.Infinite);
            }
        }

        // Метод обработки ответа
        private void processResponse(string response)
        {
            // Any failure while parsing or building blocks, including a null receipt list or a
            // handler exception, ends the loop and is reported once through OnPosError; receipts
            // already raised stay raised.
            try
            {
                // Десериалиализуем ответ (получаем список чеков)
                GalledexResponseStruct responseData = response.FromJson<GalledexResponseStruct>();
                // Обходим список чеков
                foreach (ListReceipt rec in responseData.list)
                {
                    // Формируем данные, по свойствам чека
                    TransactionBlock tb = new TransactionBlock(FUNCTION_NUMBER, FUNCTION_NAME);
                    // Each receipt property becomes a child element of TransactionBlock in this
                    // order, after FunctionNumber and FunctionName.
                    tb.AddValue("purchase_id", rec.purchase_id);
                    tb.AddValue("external_purchase_id", rec.external_purchase_id);
                    // double.ToString uses the current culture, so the decimal separator follows
                    // the host's locale.
                    tb.AddValue("payment_amount", rec.payment_amount.ToString());
                    tb.AddValue("purchase_datetime", rec.purchase_datetime);
                    tb.AddValue("sale_point_id", rec.sale_point_id);
                    tb.AddValue("sale_point_name", rec.sale_point_name);
                    string timeStamp = DateTime.Now.ToString(TIME_FORMAT);
                    if (m_settings.UseTimeInReceipt)
                    {
                        // DateTime.Parse uses the current culture and throws on an unparsable
                        // purchase_datetime, which ends processing of the remaining receipts
                        // through the catch below.
                        timeStamp = DateTime.Parse(rec.purchase_datetime).ToString(TIME_FORMAT);
                    }
                    tb.AddValue(TIMESTAMP, timeStamp);
                    // Each receipt is raised as a separate event, with the first argument fixed to
                    // "*".
                    OnDataReady.Invoke(this, new DataReadyEventArgs("*", tb.Xml, null));
                }
            }
            catch(Exception ex)
            {
                onError(new Exception("Error parsing xml response: " + ex.Message));
            }
        }

        /// <summary>
        /// Drops the message when no private log was requested in Setup.
        /// </summary>
        private void addLog(string message)
        {
            if(m_logger != null)
            {
                m_logger.Log(message);
            }
        }

        /// <summary>
        /// Stops polling, releases the timer and closes the private log file if one was opened.
        /// </summary>
        public void Dispose()
        {
            Stop();
            m_timer.Dispose();
            if (m_logger != null)
            {
                m_logger.Dispose();
            }
        }

        private void connected()
        {
            if (!m_connected)
            {
                m_connected = true;
                // CSU.Call skips the event when no handler is attached.
                CSU.Call(this, OnConnected);
            }
        }

        private void disconnected()
        {
            if (m_connected)
            {
                m_connected = false;
                CSU.Call(this, OnDisconnected);
            }
        }

        private void onError(Exception ex)
        {
            CSU.Call(this, OnPosError, new PosErrorEventArgs(ex));
        }
    }
}
