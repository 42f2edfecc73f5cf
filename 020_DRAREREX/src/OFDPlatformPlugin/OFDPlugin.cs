/*
 * Polls the fiscal data service on a one-shot timer and raises one XML event per receipt step.
 * Setup reads the XML settings and builds the HTTP client and an idle timer, and Start arms the
 * timer, so Setup must run before Start or Stop. On each tick the plugin loads the register list
 * once, gathers the registers from the branches, and starts one task per register. Each task
 * fetches the new receipts and raises OnDataReady for the receipt opening, for each item and for
 * the closing. m_connected is shared by the tick and Stop, and while it is true the list is not
 * fetched again.
 */
using OFDPlatformPlugin.OFDData;
using OFDPlatformPlugin.OFDData.KKTResponse;
using ForwardContracts;
using DRAREREX.Misc;
using JSON.Namespace;

using System;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Serialization;

namespace OFDPlatformPlugin
{
    class OFDPlugin : IAutonomousPosPlugin
    {
        /// <summary>
        /// Root element name of the closing event; Receipt and Item serialize under the same name
        /// through their XmlRoot attribute.
        /// </summary>
        private const string TRANSACTION_BLOCK = "TransactionBlock";
        private const string FUNCTION_NUMBER = "FunctionNumber";

        /// <summary>
        /// Value written into the FunctionNumber element: 1 opens a receipt, 2 adds one line item,
        /// 3 closes the receipt.
        /// </summary>
        private const string FUNCTION_OPEN_CHECK     = "1";
        private const string FUNCTION_ADD_VALUE_CHECK = "2";
        private const string FUNCTION_CLOSE_CHECK     = "3";

        
        private OFDHttpClient                     m_ofdClient;
        private OFDSettings                       m_settings;
        private KKTSData                          m_kktsData;
        private System.Threading.Timer            m_timer;
        private PluginLogger.PLogger              m_logger = null;

        /// <summary>
        /// Changed only by connected() and disconnected(); once true, isClientKKTS reuses
        /// m_kktsData instead of asking the service again.
        /// </summary>
        private bool                              m_connected;

        /// <summary>
        /// Set by Start and cleared by Stop under the timer's lock, under which a running tick
        /// checks it before it sets the connected state or re-arms the timer.
        /// </summary>
        private bool                              m_started;

        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<PosErrorEventArgs> OnPosError;
        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;
        public OFDPlugin()
        {
        }

        /// <summary>
        /// Returns false with the raw settings text in errorMessage when they cannot be
        /// deserialized; in that case neither the client nor the timer is created.
        /// </summary>
        public bool Setup(string settings, bool privateLog, ref string errorMessage)
        {
            var serializer = new DRAREREX.Serialization.XmlStringSerializer<OFDSettings>(settings);
            m_settings  = serializer.Deserialize();
            if(m_settings != null)
            {
                m_ofdClient = new OFDHttpClient(m_settings.BaseUrl, m_settings.Token);
                // Client request and response text reaches the private log through this handler,
                // and addLog drops it when no logger exists.
                m_ofdClient.onEventLog += addLog;
                // A timer built with only a callback has infinite due time and period, so nothing
                // runs until Start calls Change.
                m_timer = new System.Threading.Timer(onCheckReceipts);
            }
            else
            {
                errorMessage = "Invalid settings: " + settings;
                return false;
            }

            // Создание логгера 
            if (privateLog)
            {
                // The logger is named after the plugin type, so its files go into a folder of that
                // name under Logs.
                m_logger = new PluginLogger.PLogger(GetPluginType());
            }

            return true;
        }

        public bool Start()
        {
            // Stopping first cancels any pending tick and clears the connected state, so every
            // start loads the register list again.
            Stop();
            m_started = true;

            // Запуск первого запроса
            m_timer.Change(m_settings.RequestInterval, Timeout.Infinite);

            return true;
        }

        public void Stop()
        {
            // Infinite due time and period cancel the pending tick without disposing the timer, so
            // Start can arm it again later.
            lock (m_timer)
            {
                m_started = false;
                m_timer.Change(Timeout.Infinite, Timeout.Infinite);

                disconnected();
            }
        }

        public string GetPluginType()
        {
            return "OFDPlatform";
        }

        public string GetFullDescription()
        {
            return "Implementation of the OFD protocol for REST";
        }


        /// <summary>
        /// Only the private logger is released here.
        /// </summary>
        public void Dispose()
        {
            if(m_logger != null)
            {
                m_logger.Dispose();
            }
        }

        /// <summary>
        /// Returns true at once after a successful load. Otherwise it loads the list and connects
        /// only when the organisation has at least one top-level branch. An empty branch list
        /// returns false with no error, and an exception is reported through OnPosError. Either way
        /// the next tick tries again.
        /// </summary>
        private bool isClientKKTS()
        {
            if (m_connected) return true;

            if(m_ofdClient != null)
            {
                try
                {
                    var kktData = m_ofdClient.GetKKTS();

                    m_kktsData = kktData.FromJson<KKTSData>();
                    if (m_kktsData.kktList.orgBranches.Length > 0)
                    {
                        connected();

                        addLog("List kkts organization: " + kktData);
                        
                        return true;
                    }
                }
                catch(Exception ex)
                {
                    onError(new Exception("Incorrect organization kkts obtaining process: " + ex.Message));
                }
            }
            
            return false;
        }

        /// <summary>
        /// Timer callback. Any exception is reported rather than thrown, and the timer is always
        /// armed again at the end. The next poll therefore starts RequestInterval milliseconds
        /// after this tick has started its tasks, not after those tasks finish.
        /// </summary>
        private void onCheckReceipts(Object state)
        {
            // A tick that fired just before Stop does nothing.
            if (!m_started)
            {
                return;
            }
            try
            {
                if (isClientKKTS())
                {
                    // For each top-level branch this takes the registers of its direct
                    // sub-branches, then its own registers. Branch A with sub-branch B holding r1
                    // and its own register r2 gives r1, r2; branches nested deeper than B are not
                    // visited.
                    var kkts = m_kktsData.kktList.orgBranches.SelectMany(fLevel => fLevel.branches.SelectMany(subBranch => subBranch.kkts)
                              .Concat(fLevel.kkts)); 

                    foreach (var kkt in kkts)
                    {
                        process(kkt);
                    }
                }
            }
            catch (Exception ex)
            {
                onError(ex);
            }

            // After a Stop during this tick the timer stays disarmed.
            lock (m_timer)
            {
                if (m_started)
                    m_timer.Change(m_settings.RequestInterval, Timeout.Infinite);
            }
        }

        private void process(Kkt kkt)
        {
            // The request runs on the thread pool and the tick does not wait for it;
            // getReceiptsOfKKT catches its own exceptions.
            Task.Run(() =>
            {
                getReceiptsOfKKT(kkt);
            });
        }

        private void getReceiptsOfKKT(Kkt curKkt)
        {
            try
            {
                // The window ends now, and the client moves its stored start time up to this value
                // for the next request.
                var receiptData = m_ofdClient.GetReceipts(curKkt.kktRegNumber, DateTime.UtcNow);

                var receiptsRoot = receiptData.FromJson<OFDData.ReceiptsResponse.ReceiptData>();

                foreach (var receipt in receiptsRoot.receipts)
                {
                    // Items are marked XmlIgnore in Receipt, so the opening event carries only the
                    // receipt-level fields.
                    sendEvent(receipt, FUNCTION_OPEN_CHECK, receipt.kktRegId);

                    foreach (var item in receipt.items)
                    {
                        sendEvent(item, FUNCTION_ADD_VALUE_CHECK, receipt.kktRegId);
                    }

                    // The closing event repeats rqId and the register id so the consumer can match
                    // it to its opening event.
                    sendEndReceiptEvent(receipt.rqId.ToString(), receipt.kktRegId);
                }
            }
            catch (Exception ex)
            {
                onError(new Exception("Error processing receipts: " + ex.Message));
            }
        }
        
        /// <summary>
        /// The object is serialized as the document root, FunctionNumber is appended as the root's
        /// last child, and the register id becomes the event key.
        /// </summary>
        private void sendEvent(object obj, string funcNumber, string kktId)
        {
            XmlDocument document = new XmlDocument();
            dataToXml(document, obj);
            // A failed serialization has been reported and left no root: nothing to send.
            if (document.DocumentElement == null)
            {
                return;
            }
            addAdditionalElement(document, FUNCTION_NUMBER, funcNumber);

            OnDataReady(this, new DataReadyEventArgs(kktId.ToString(), document, null));
        }

        private void dataToXml(XmlDocument document, object obj)
        {
            try
            {
                // Writing through the navigator's AppendChild writer puts the serializer output
                // straight into the document as its root.
                var navigator = document.CreateNavigator();

                using (var writer = navigator.AppendChild())
                {
                    // Не выставляем потестовую схему
                    var namespaces = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace keeps XmlSerializer from
                    // adding its default xsi and xsd declarations to the root.
                    namespaces.Add(string.Empty, string.Empty);

                    var serializer = new XmlSerializer(obj.GetType());
                    serializer.Serialize(writer, obj, namespaces);
                }
            }
            catch(Exception ex)
            {
                onError(new Exception("Error serialize object" +  ex.Message));
            }
        }

        /// <summary>
        /// Appends a text element as the last child of the document root, so the document must
        /// already have a root.
        /// </summary>
        private void addAdditionalElement(XmlDocument xml, string nameElement, string valueElement)
        {
            var element = xml.CreateElement(nameElement);
            element.InnerText = valueElement;

            xml.DocumentElement.AppendChild(element);
        }

        private void sendEndReceiptEvent(string rqId, string kktId)
        {
            XmlDocument document = new XmlDocument();
            // The closing event is built by hand as TransactionBlock containing FunctionNumber 3,
            // rqId and kktRegId, in that order.
            document.AppendChild(document.CreateElement(TRANSACTION_BLOCK));
            addAdditionalElement(document, FUNCTION_NUMBER, FUNCTION_CLOSE_CHECK);
            addAdditionalElement(document, "rqId", rqId);
            addAdditionalElement(document, "kktRegId", kktId);

            OnDataReady(this, new DataReadyEventArgs(kktId, document, null));
        }

        /// <summary>
        /// Raises OnConnected only on the change from disconnected, so repeated calls raise it
        /// once.
        /// </summary>
        private void connected()
        {
            // After a Stop during a tick the plugin stays disconnected.
            lock (m_timer)
            {
                if(!m_connected && m_started)
                {
                    m_connected = true;
                
                    CSU.Call(this, OnConnected);
                }
            }
        }
        /// <summary>
        /// Raises OnDisconnected only when the plugin was connected, so Stop on an idle plugin
        /// raises nothing.
        /// </summary>
        private void disconnected()
        {
            if(m_connected)
            {
                m_connected = false;

                CSU.Call(this, OnDisconnected);
            }
        }

        private void onError(Exception ex)
        {
            CSU.Call(this, OnPosError, new PosErrorEventArgs(ex));
        }

        /// <summary>
        /// Does nothing unless Setup created a private logger.
        /// </summary>
        private void addLog(string message)
        {
            if(m_logger != null)
            {
                m_logger.Log(message);
            }
        }
    }



}
