/*
 * Wraps one networked reader connection. Connect builds the connector and system, attaches a
 * ResultCollector, enables keep-alive and starts a background loop that keeps calling Connect
 * until the system reports Connected or Connecting. Completed results are handled on a worker
 * task. Read-string XML becomes a formatted text line raised through OnDataReady, and an image
 * result goes to OnSaveImage only when its id was earlier recorded as a failed read. That list of
 * failed-read ids is the state shared by the XML and image paths and is guarded by a lock, and a
 * disconnect raises OnDisconnected and restarts the retry loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Cognex.DataMan.SDK;
using Cognex.DataMan.SDK.Utils;
using ForwardContracts;
using DRAREREX.Misc;

namespace DataMan
{
    class DataManEthSystem : IDisposable
    {
        public delegate void DataManEventHandler(string message);
        public event DataManEventHandler OnConnected;

        
        public event DataManEventHandler OnDisconnected;
        public event DataManEventHandler OnLog;     
        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<PosErrorEventArgs > OnPosError;

        /// <summary>
        /// A public delegate field rather than an event; it is raised with the raw image bytes and
        /// the image id as a string.
        /// </summary>
        public delegate void DataManEventSaveImage(byte[] data, string imageId);
        public DataManEventSaveImage OnSaveImage;
        /// <summary>
        /// Parsed fields of one read-string result; goodStatus starts false, so a result whose XML
        /// could not be parsed counts as a failed read.
        /// </summary>
        private class DataManResponse
        {
            public DataManResponse(){ goodStatus = false; }
            public string text { get; set; }
            public string generatorId { get; set; }
            public bool goodStatus { get; set; }
            public string ImageId { get; set; }
            /// <summary>
            /// The parser sets text and generatorId together or not at all, so in practice this is
            /// false only for XML that was not parsed fully.
            /// </summary>
            public bool ValidData() { return !string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(generatorId); }
        }

        #region properties
        /// <summary>
        /// Fixed at construction and used both for the connector and for the name reported in
        /// connect, disconnect and log messages.
        /// </summary>
        private IPAddress _ip { get; set; }
        private int _port { get; set; }
        #endregion

        private readonly string ETH_LOGIN_DEFAULT = "admin";
        /// <summary>
        /// Compared exactly with the status element text; any other status value marks the read as
        /// failed.
        /// </summary>
        private readonly string GOOD_STATUS = "GOOD READ";
        /// <summary>
        /// Used twice: as the filter for the ResultCollector and as the types requested from the
        /// device after every successful connect.
        /// </summary>
        private ResultTypes REQUESTED_RESULT_TYPES = ResultTypes.ReadString | ResultTypes.Image;
        /// <summary>
        /// Ids of failed reads whose image has not arrived yet, written by processXml and consumed
        /// by processImage on worker threads, so every access locks the list itself; an id stays
        /// here until a matching image arrives.
        /// </summary>
        private List<string> _badReadIdsForSaveImage = new List<string>();

        #region public
        public DataManEthSystem(IPAddress ip, int port)
        {
            _ip = ip;
            _port = port;
        }
        #endregion

        /// <summary>
        /// Returns at once, because the actual connection attempts run on a background task started
        /// at the end of createEthSystemConnector.
        /// </summary>
        public void Connect()
        {
            // create ethernet connector
            this.createEthSystemConnector();
        }

        private void createEthSystemConnector()
        {
            _conn = new EthSystemConnector(_ip, _port);
            _conn.UserName = ETH_LOGIN_DEFAULT;
            _conn.Password = String.Empty;

            //Initializing DataManSystem with selected connector
            _system = new DataManSystem(_conn);

            //default timeout for Send methods = 5000 (ms)
            _system.DefaultTimeout = 5000;

            //setting callback for connect/disconnect events
            _system.SystemConnected += OnSystemConnected;
            // Both handlers are attached before the first connect so the first SystemConnected is
            // not missed.
            _system.SystemDisconnected += OnSystemDisconnected;


            string msg = string.Format("Trying to connect to a device(ethernet): {0}:{1}", this._ip, this._port);
            // OnLog is raised directly here, so a subscriber must be attached before Connect is
            // called.
            this.OnLog(msg);
            //result collector is needed to gather results from different sources
            //with help of ResultTypes flags we can filter gathered results
            //1) ReadString - all results containing decoded symbols
            //2) Image - images (if image streaming is enabled)
            _results = new ResultCollector(_system, REQUESTED_RESULT_TYPES);

            //Image and Barcode results will be collected into ComplexResults
            _results.ComplexResultCompleted += Results_ComplexResultCompleted;

            //Another way to process results is to handle each of them separately
            _results.SimpleResultDropped += Results_SimpleResultDropped;

            //enabling keep-alive messages
            //we need to enable keep-alive messages on current DataMan System
            //in case if we want to handle connection problems when DM device is unresponsive
            _system.SetKeepAliveOptions(true, 3000, 1000);


            // Runs after keep-alive is configured, so the options are in place for the first
            // connection.
            systemConnect();
        }

        /// <summary>
        /// Sends each simple result in a completed result to the parser for its type and ignores
        /// other types. An exception from parsing or from a subscriber is reported through
        /// OnPosError and skips the remaining simple results of that complex result.
        /// </summary>
        private void processResult(ComplexResult complexResult)
        {
            try
            {
                foreach (var result in complexResult.SimpleResults)
                {
                    switch (result.Id.Type)
                    {
                        case ResultTypes.ReadString:
                            {
                                processXml(result);
                                break;
                            }
                        case ResultTypes.Image:
                            {
                                processImage(result);
                                break;
                            }
                    }
                }
            }
            catch(Exception exp)
            {
                OnPosError(this, new PosErrorEventArgs(exp));
            }
        }

        private void processXml(SimpleResult result)
        {
            // On unparseable XML this returns an empty response, which the ValidData check below
            // filters out.
            DataManResponse dataManResponse = GetReadStringFromResultXml(result.GetDataAsString());
            if (dataManResponse.ValidData())
            {
                if (!dataManResponse.goodStatus)
                {
                    //сохраним id для того чтобы в несихронном результате проверить это фоточка или нет, 
                    //тот факт что помещается плохой баркод не гарантирует что картинка придет,так как устройство может работать в другом режиме.
                    lock (_badReadIdsForSaveImage)
                        _badReadIdsForSaveImage.Add(dataManResponse.ImageId);
                }
                // Good and failed reads are both forwarded; for a failed read the text carries the
                // image id instead of decoded data.
                OnDataReady(this, new DataReadyEventArgs(dataManResponse.generatorId, dataManResponse.text));
            }
        }

        private void processImage(SimpleResult result)
        {
            // Image results can arrive on a different worker task than their read string, so the
            // lookup and removal happen under the same lock as the add.
            lock (_badReadIdsForSaveImage)
            {
                // Ids are compared as strings, so the image id attribute "7" matches an image
                // whose Id.Id prints as 7. Only the first match is removed, so a duplicate id
                // consumes one image per entry.
                int index = _badReadIdsForSaveImage.FindIndex(item => item == result.Id.Id.ToString());
                if (index >= 0)
                {
                    //сохраняем картинку только с плохим баркодом.
                    OnSaveImage(result.Data, result.Id.Id.ToString());
                    _badReadIdsForSaveImage.RemoveAt(index);
                }
            }
        }

        void OnSystemConnected(object sender, EventArgs args)
        {
            OnConnected(clientName());
        }

        /// <summary>
        /// After OnDisconnected the retry loop starts again, because the DataManSystem does not
        /// reconnect by itself here.
        /// </summary>
        void OnSystemDisconnected(object sender, EventArgs args)
        {
            OnDisconnected(clientName());
            this.OnLog(string.Format("Start recconect to device:{0}", clientName()));
            systemConnect();
        }

        /// <summary>
        /// async void lets the collector's callback return at once while processResult runs on the
        /// thread pool. Results from separate events can therefore be processed at the same time,
        /// which is why the failed-read list is locked.
        /// </summary>
        private async void Results_ComplexResultCompleted(object sender, ComplexResult e)
        {
            await Task.Factory.StartNew(() =>
            {
                processResult(e);
            });
        }

        /// <summary>
        /// Results the collector could not combine into a complex result are only logged, never
        /// forwarded.
        /// </summary>
        private void Results_SimpleResultDropped(object sender, SimpleResult e)
        {
            this.OnLog(string.Format("Dropped data:{0}", e.GetDataAsString()));
        }


        /// <summary>
        /// Created by createEthSystemConnector and set to null by Dispose.
        /// </summary>
        EthSystemConnector _conn;
        DataManSystem _system;
        ResultCollector _results;

        /// <summary>
        /// On a worker task, while the state is Disconnected it calls Connect and then re-applies
        /// the requested result types. An exception from Connect is swallowed and the loop tries
        /// again on the next pass. It exits once the state is Connected or Connecting, or once
        /// Dispose has released the system.
        /// </summary>
        private async void systemConnect()
        {
            await Task.Factory.StartNew(() =>
            {
                while (_system != null)
                {
                    try
                    {
                        if (_system.State == ConnectionState.Disconnected)
                        {
                            _system.Connect();
                            try
                            {
                                // A failure here is reported but does not undo the connection, and
                                // the loop then exits on its next pass.
                                _system.SetResultTypes(REQUESTED_RESULT_TYPES);
                            }
                            catch (Exception exp)
                            {
                                OnPosError(this, new PosErrorEventArgs(exp));
                            }
                        }
                        else
                        if(_system.State == ConnectionState.Connected || _system.State == ConnectionState.Connecting)
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }


        /// <summary>
        /// Expects a root result element with an image_id attribute and a general child holding
        /// full_string with encoding="base64", plus status and generator elements. A status of
        /// "GOOD READ" with full_string holding base64 for "ABC" gives "barcode_GOOD:ABC\r\n". A
        /// different status with image_id "7" gives "barcode_", the first word of the status, then
        /// ":7\r\n".
        /// </summary>
        private  DataManResponse GetReadStringFromResultXml(string resultXml)
        {
            DataManResponse result = new DataManResponse();
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, no external resources are fetched while the document is
                // loaded.
                doc.XmlResolver = null;
                doc.LoadXml(resultXml);
                XmlNode general = doc.SelectSingleNode("result/general");
                if (general != null)
                {
                    XmlNode full_string = general.SelectSingleNode("full_string");
                    // A general element without full_string throws here, which lands in the catch
                    // below as an error.
                    XmlAttribute encoding = full_string.Attributes["encoding"];
                    if (encoding != null && encoding.InnerText == "base64")
                    {
                        string status = general.SelectSingleNode("status").InnerText;
                        if (!string.IsNullOrEmpty(status))
                        {
                            // Decoding happens for failed reads as well, so malformed base64 is
                            // reported even though the decoded text is then unused.
                            byte[] decodedBytes = Convert.FromBase64String(full_string.InnerText);
                            bool isGood = status == this.GOOD_STATUS;
                            result.ImageId = doc.SelectSingleNode("result").Attributes["image_id"].Value;
                            result.generatorId = general.SelectSingleNode("generator").InnerText;
                            result.goodStatus = (status == this.GOOD_STATUS);
                            string readString = isGood ? System.Text.Encoding.UTF8.GetString(decodedBytes) : result.ImageId;
                            result.text = string.Format("barcode_{0}:{1}", displayStatus(status), readString + "\r\n");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Whatever was filled before the exception is returned. If the generator element
                // is absent, ImageId is set but text and generatorId are not, so ValidData rejects
                // the result.
                OnPosError(this, new PosErrorEventArgs(exp));
            }
            return result;
        }

        /// <summary>
        /// Disposes the system before the collector and connector and nulls each field, so a second
        /// call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_system != null)
            {
                _system.Dispose();
                _system = null;
            }

            if (_results != null)
            {
                _results.Dispose();
                _results = null;
            }

            if (_conn != null)
            {
                _conn.Dispose();
                _conn = null;
            }
        }

        /// <summary>
        /// Joins the address and port with a colon; this string identifies the device in events and
        /// log lines.
        /// </summary>
        string clientName()
        {
            return string.Format("{0}:{1}",this._ip,this._port);
        }

        /// <summary>
        /// Returns the text before the first space, so "GOOD READ" gives "GOOD". A status with no
        /// space, or one starting with a space, comes back whole, and a null status comes back as
        /// null.
        /// </summary>
        string displayStatus(string status)
        {
            try
            {
                var spaceIndex = status.IndexOf(" ");
                if (spaceIndex > 0)
                    return status.Substring(0, spaceIndex);
            }
            catch { }
            return status;
        }
    }


}
