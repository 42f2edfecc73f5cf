/*
 * Implements the host plugin contract for barcode readers. Setup loads the settings file, creates
 * the failed-image folder and optionally a private log. Start then runs network discovery or,
 * after a one-second pause, connects to each listed device. Every reader becomes a
 * DataManEthSystem whose events are relayed to the plugin's own events, with failed-read images
 * written as JPEG files. Setup must succeed before Start, since Start reads the loaded settings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ForwardContracts;
using Cognex.DataMan.SDK.Discovery;
using System.Xml.Serialization;
using System.IO;
using PluginLogger;
using DRAREREX.Misc;
using Cognex.DataMan.SDK;
using System.Drawing;
using System.Drawing.Imaging;

namespace DataMan
{
    class DataManPlugin : IAutonomousPosPlugin
    {
        private EthSystemDiscoverer m_ethSystemDiscoverer;
        private List<DataManEthSystem> m_dataManClients = new List<DataManEthSystem>();
        private PLogger _logger;
        private Settings _settings;

        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;
        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<PosErrorEventArgs> OnPosError;

        /// <summary>
        /// The settings argument only appears in the error message; the configuration is always
        /// read from DataManPlugin.xml in the settings folder. Any read, parse or folder error
        /// returns false with errorMessage filled.
        /// </summary>
        public bool Setup(string settings, bool privateLog, ref string errorMessage)
        {
            XmlSerializer ser = new XmlSerializer(typeof(Settings));
            try
            {
                using (TextReader reader = new StreamReader(Path.Combine(PluginPathHelper.PathHelper.folderSettings(), "DataManPlugin.xml")))
                {
                    this._settings = (Settings)ser.Deserialize(reader);
                }
                // A null or empty path makes CreateDirectory throw, which is reported as invalid
                // settings.
                Directory.CreateDirectory(this._settings.SaveImagePathOnBadResults);
            }
            catch (Exception e)
            {
                errorMessage = $"Invalid settings: settigs={settings}, message={e.Message}";
                return false;
            }

            // Without a private log, addLog writes nothing and only error entries have any effect.
            if (privateLog)
            {
                this._logger = new PLogger(GetPluginType());
            }
            return true;
        }

        /// <summary>
        /// Always returns true; connections are made in the background and reported later through
        /// OnConnected or OnPosError.
        /// </summary>
        public bool Start()
        {
            if (this._settings.UseAutoSearchDevice)
            {
                this.m_ethSystemDiscoverer = new EthSystemDiscoverer();
                this.m_ethSystemDiscoverer.SystemDiscovered += this.OnEthSystemDiscovered;
                // Each system found by discovery gets its own client through
                // OnEthSystemDiscovered.
                this.m_ethSystemDiscoverer.Discover();
            }
            else
            {
                this.staticConnectToDevice();
            }
            return true;
        }

        private void OnEthSystemDiscovered(EthSystemDiscoverer.SystemInfo systemInfo)
        {
            createEthSystemClient(systemInfo.IPAddress, systemInfo.Port);
        }

        /// <summary>
        /// Runs on a worker task so Start does not block, waiting one second before the first
        /// connection. An error for one device is reported and the loop moves on to the next.
        /// </summary>
        private async void staticConnectToDevice()
        {
            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(1000);
                foreach (var device in _settings.Devices)
                {
                    try
                    {
                        // Entries that fail IsValid are skipped without any report.
                        if (!device.IsValid())
                            continue;

                        // IPAddress.Parse and int.Parse throw FormatException on malformed text,
                        // which is reported through the catch below.
                        createEthSystemClient(IPAddress.Parse(device.Ip), int.Parse(device.Port));
                    }
                    catch (Exception exp)
                    {
                        CSU.Call(this, OnPosError, new PosErrorEventArgs(exp));
                    }
                }
            });
        }

        /// <summary>
        /// All handlers are attached before Connect, because the client raises OnLog while Connect
        /// runs.
        /// </summary>
        private void createEthSystemClient(IPAddress ip, int port)
        {
            DataManEthSystem newDataManClient = new DataManEthSystem(ip, port);

            newDataManClient.OnConnected += (string message) =>
            {
                this.addLog($"DataMan client connected: {message}",logType.Info);
                CSU.Call(this, OnConnected);
            };

            newDataManClient.OnDisconnected += (string message) =>
            {
                this.addLog($"DataMan client disconnected: {message}", logType.Info);
                CSU.Call(this, OnDisconnected);
            };

            // Relayed events carry the plugin, not the client, as sender.
            newDataManClient.OnPosError += (object sender, PosErrorEventArgs args) => {
                CSU.Call(this, OnPosError, args);
            };

            newDataManClient.OnDataReady += (object sender, DataReadyEventArgs args) =>
            {
                if (this.OnDataReady != null)
                {
                    CSU.Call(this, OnDataReady, args);
                }
            };

            newDataManClient.OnSaveImage += (byte[] data, string imageId) =>
            {
                // The SDK helper turns the bytes into an image, which is saved as
                // BAD_READ_<imageId>.jpeg in the configured folder; for image id 7 the file is
                // BAD_READ_7.jpeg.
                Image img = ImageArrivedEventArgs.GetImageFromImageBytes(data);
                string fileName = Path.Combine(this._settings.SaveImagePathOnBadResults, string.Format("BAD_READ_{0}.jpeg", imageId));
                try
                {
                    img.Save(fileName, ImageFormat.Jpeg);
                }
                catch (Exception e)
                {
                    CSU.Call(this, OnPosError, new PosErrorEventArgs(e));
                }
                finally
                {
                    img.Dispose();
                }
            };

            newDataManClient.OnLog += (string message) =>
            {
                this.addLog(message, logType.Info);
            };

            newDataManClient.Connect();
            // The list is read only by Dispose, which disposes every client created so far;
            // discovery and the connecting task add to it from their own threads.
            lock (m_dataManClients)
            {
                m_dataManClients.Add(newDataManClient);
            }
        }

        public void Stop()
        {
        }

        public string GetPluginType()
        {
            return "DataManPlugin";
        }

        public string GetFullDescription()
        {
            return "DataManPlugin";
        }

        /// <summary>
        /// Stops discovery first so no new clients appear, then disposes the clients and finally
        /// the private log.
        /// </summary>
        public void Dispose()
        {
            if (this.m_ethSystemDiscoverer != null)
            {
                this.m_ethSystemDiscoverer.Dispose();
                this.m_ethSystemDiscoverer = null;
            }

            lock (this.m_dataManClients)
            {
                this.m_dataManClients.ForEach(o => o.Dispose());
            }
            if (this._logger != null)
                this._logger.Dispose();
        }

        /// <summary>
        /// The message goes to the private log when there is one. An Error entry is also raised as
        /// OnPosError; all calls shown pass Info.
        /// </summary>
        private void addLog(string message, logType type)
        {
            if(this._logger != null)
                this._logger.Log(message);
            if(type == logType.Error)
                CSU.Call(this, OnPosError, new PosErrorEventArgs(new Exception(message)));

        }

    }
}
