/*
 * The autonomous plug-in 012 DataMan through the running MixForward (PLUGIN input, ProtocolName
 * DataManPlugin): the test plays the reader that the DataMan SDK stand-in connects to (and answers
 * its discovery), writes Protocols/Settings/DataManPlugin.xml in the temporary copy, and listens as
 * the forward targets. Then the error paths: settings Setup rejects, result documents that forward
 * nothing, and a bad device entry, a refused command and a dropped reader; and Dispose while the
 * reader cannot be reached.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TestSupport;
using Xunit;

namespace DataMan.Tests
{
    public class DataManTests
    {
        private const string Good = "barcode_GOOD:ABC123\r\n";

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GoodAndFailedReadsAreForwardedByGeneratorAndTheFailedImageSaved(bool autoSearch)
        {
            using (var reader = new Reader())
            using (var finder = autoSearch ? new Finder(reader.Port) : null)
            using (var gen1 = new ForwardListener())
            using (var gen2 = new ForwardListener())
            {
                string config = MixForwardProcess.Config("PLUGIN", 0, "DataManPlugin", gen1.Port, "<PluginSettings/>")
                    .Replace("id=\"*\"", "id=\"1\"")
                    .Replace("</forwards>", "<forward id=\"2\" ip=\"127.0.0.1\" port=\"" + gen2.Port + "\"/></forwards>");
                string devices = autoSearch ? "" : device("127.0.0.1", reader.Port);
                using (var mixForward = MixForwardProcess.Start(config, settings(devices, autoSearch, "BadReads")))
                {
                    Assert.True(ready(mixForward, reader, 1, gen1.Port, gen2.Port), mixForward.Log);
                    reader.Send(6, document("6", "QUJDMTIz", "GOOD READ", "1"), png());
                    Assert.True(Paths.WaitUntil(() => reads(gen1) == Good, 15000), mixForward.Log);
                    reader.Send(7, document("7", "", "NO READ", "2"), png());
                    Assert.True(Paths.WaitUntil(() => reads(gen2) == "barcode_NO:7\r\n", 15000), mixForward.Log);
                    Assert.Equal(Good, reads(gen1));
                    string saved = Path.Combine(mixForward.Folder, "BadReads", "BAD_READ_7.jpeg");
                    Assert.True(Paths.WaitUntil(() => File.Exists(saved) && new FileInfo(saved).Length > 0, 10000), mixForward.Log);
                    byte[] jpeg = File.ReadAllBytes(saved);
                    Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
                    Assert.False(File.Exists(Path.Combine(mixForward.Folder, "BadReads", "BAD_READ_6.jpeg")));
                }
            }
        }

        /// <summary>
        /// The plug-in handles reads in parallel, so new keys reach MixForward at the same moment:
        /// every read is forwarded and each new key logged once.
        /// </summary>
        [Fact]
        public void ABurstOfReadsUnderNewKeysIsForwardedWhole()
        {
            using (var reader = new Reader())
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("PLUGIN", 0, "DataManPlugin", listener.Port, "<PluginSettings/>"),
                                                            settings(device("127.0.0.1", reader.Port), false, "BadReads")))
            {
                Assert.True(ready(mixForward, reader, 1, listener.Port), mixForward.Log);
                for (int generator = 1; generator <= 40; generator++)
                    reader.Send(generator, document(generator.ToString(), "QUJDMTIz", "GOOD READ", generator.ToString()), null);

                Assert.True(Paths.WaitUntil(() => reads(listener).Length == 40 * Good.Length, 20000), mixForward.Log);
                Func<string[]> found = () => Regex.Matches(mixForward.Log, "Found DeviceID (\\d+)\\.").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                Assert.True(Paths.WaitUntil(() => found().Length >= 40, 10000), mixForward.Log);
                Assert.Equal(Enumerable.Range(1, 40).Select(g => g.ToString()), found().OrderBy(int.Parse));
            }
        }

        /// <summary>
        /// A missing file, one that does not parse and one without an image folder all end in
        /// Setup's one catch; the missing file stands for them.
        /// </summary>
        [Fact]
        public void SettingsThatSetupRejectsStopThePluginInput()
        {
            using (var mixForward = new MixForwardProcess(MixForwardProcess.Config("PLUGIN", 0, "DataManPlugin", Paths.FreePort(), "<PluginSettings/>"),
                                                          folder => writeSettings(folder, null)))
            {
                Assert.True(mixForward.WaitForLog("Error setup plugin. Autonomous plugin type: DataManPlugin, errorMessage: Invalid settings"), mixForward.Log);
                Assert.DoesNotContain("start listeninig", mixForward.Log);
            }
        }

        /// <summary>
        /// Each document is sent before a good read; only the good read is forwarded. A document
        /// missing its generator fails to parse and is reported; the others are skipped silently.
        /// </summary>
        [Theory]
        [InlineData("<result image_id=\"5\"><general><full_string encoding=\"base64\">QQ==</full_string><status>NO READ</status></general></result>",
                    "Exception(error) message: Object reference not set")]
        [InlineData("<result image_id=\"5\"><general><full_string>QQ==</full_string><status>GOOD READ</status><generator>1</generator></general></result>", null)]
        [InlineData("<result image_id=\"5\"><general><full_string encoding=\"base64\">QQ==</full_string><status></status><generator>1</generator></general></result>", null)]
        [InlineData("<result image_id=\"5\"><other/></result>", null)]
        public void ResultDocumentsThatDoNotParseForwardNothing(string xml, string error)
        {
            using (var reader = new Reader())
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("PLUGIN", 0, "DataManPlugin", listener.Port, "<PluginSettings/>"),
                                                            settings(device("127.0.0.1", reader.Port), false, "BadReads")))
            {
                Assert.True(ready(mixForward, reader, 1, listener.Port), mixForward.Log);
                reader.Send(5, xml, png());
                if (error != null)
                    Assert.True(mixForward.WaitForLog(error, 10000), mixForward.Log);
                reader.Send(6, document("6", "QUJDMTIz", "GOOD READ", "1"), null);
                Assert.True(Paths.WaitUntil(() => reads(listener) == Good, 15000), mixForward.Log);
                Thread.Sleep(500);
                Assert.Equal(Good, reads(listener));
                Assert.False(File.Exists(Path.Combine(mixForward.Folder, "BadReads", "BAD_READ_5.jpeg")));
            }
        }

        /// <summary>
        /// A device entry that does not parse is reported and the next one still connects; a
        /// refused SetResultTypes is reported and the link kept; a reader that drops the link is
        /// reported as disconnected, connected again, and its reads forwarded again.
        /// </summary>
        [Fact]
        public void BadEntriesRefusalsAndDropsAreReportedAndTheReaderServedAgain()
        {
            using (var reader = new Reader { SetReply = "ERROR busy" })
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("PLUGIN", 0, "DataManPlugin", listener.Port, "<PluginSettings/>"),
                                                            settings(device("no-ip", 1) + device("127.0.0.1", reader.Port), false, "BadReads")))
            {
                Assert.True(ready(mixForward, reader, 1, listener.Port), mixForward.Log);
                Assert.True(mixForward.WaitForLog("ERROR busy", 5000), mixForward.Log);
                Assert.Contains("An invalid IP address was specified", mixForward.Log);
                reader.Send(6, document("6", "QUJDMTIz", "GOOD READ", "1"), null);
                Assert.True(Paths.WaitUntil(() => reads(listener) == Good, 15000), mixForward.Log);

                reader.SetReply = "OK";
                reader.Drop();
                Assert.True(mixForward.WaitForLog("Disconnected client from DataManPlugin", 10000), mixForward.Log);
                Assert.True(Paths.WaitUntil(() => reader.Ready == 2, 15000), mixForward.Log);
                reader.Send(8, document("8", "WFla", "GOOD READ", "1"), null);
                Assert.True(Paths.WaitUntil(() => reads(listener) == Good + "barcode_GOOD:XYZ\r\n", 15000), mixForward.Log);
            }
        }

        /// <summary>
        /// The plug-in loaded as PluginServer loads it, with the shipped settings, whose reader
        /// (127.0.0.1:5023) does not run: it keeps trying to connect without pause, and Dispose
        /// ends the tries, so the process goes idle.
        /// </summary>
        [Fact]
        public void DisposeEndsTheConnectTriesToAnUnreachableReader()
        {
            var plugin = LoadedPlugin.Autonomous("DataManPlugin");
            string error = null;
            Assert.True(plugin.Setup("", false, ref error), error);
            plugin.Start();
            Thread.Sleep(2500);
            plugin.Dispose();
            Thread.Sleep(500);
            var process = Process.GetCurrentProcess();
            TimeSpan before = process.TotalProcessorTime;
            Thread.Sleep(2000);
            process.Refresh();
            Assert.InRange(process.TotalProcessorTime - before, TimeSpan.Zero, TimeSpan.FromMilliseconds(400));
        }

        private static bool ready(MixForwardProcess mixForward, Reader reader, int links, params int[] forwards)
        {
            foreach (int port in forwards)
                if (!mixForward.WaitForLog("Client connected to 127.0.0.1:" + port, 10000))
                    return false;
            return Paths.WaitUntil(() => reader.Ready == links, 15000);
        }

        /// <summary>
        /// The forwarded reads, without MixForward's keep-alive blocks.
        /// </summary>
        private static string reads(ForwardListener listener)
        {
            return string.Concat(Regex.Matches(listener.Text(), "barcode_.*?\r\n").Cast<Match>().Select(m => m.Value));
        }

        private static string device(string ip, int port)
        {
            return "<Device ip=\"" + ip + "\" port=\"" + port + "\"/>";
        }

        private static Action<string> settings(string devices, bool autoSearch, string imageFolder)
        {
            return folder => writeSettings(folder, "<Settings><Devices>" + devices + "</Devices><UseAutoSearchDevice>" +
                                                   autoSearch.ToString().ToLower() + "</UseAutoSearchDevice><SaveImagePathOnBadResults>" +
                                                   imageFolder + "</SaveImagePathOnBadResults></Settings>");
        }

        /// <summary>
        /// Writes the plug-in's settings file in the copy; null removes it.
        /// </summary>
        private static void writeSettings(string folder, string text)
        {
            string file = Path.Combine(folder, "Protocols", "Settings", "DataManPlugin.xml");
            if (text == null)
                File.Delete(file);
            else
                File.WriteAllText(file, text);
        }

        private static string document(string imageId, string base64, string status, string generator)
        {
            return "<result image_id=\"" + imageId + "\"><general><full_string encoding=\"base64\">" + base64 +
                   "</full_string><status>" + status + "</status><generator>" + generator + "</generator></general></result>";
        }

        private static byte[] png()
        {
            using (var bitmap = new System.Drawing.Bitmap(2, 2))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The reader on a loopback port: answers each command line with OK (SET with SetReply) and
        /// sends RESULT lines on the link that last got its result types. Links are served one at a
        /// time.
        /// </summary>
        private sealed class Reader : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private TcpClient _link;
            public volatile string SetReply = "OK";
            public int Ready;

            public Reader()
            {
                _listener.Start();
                new Thread(serve) { IsBackground = true }.Start();
            }

            public int Port
            {
                get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
            }

            private void serve()
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        try
                        {
                            var lines = new StreamReader(client.GetStream(), Encoding.ASCII);
                            var replies = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true };
                            string line;
                            while ((line = lines.ReadLine()) != null)
                            {
                                bool set = line.StartsWith("SET RESULTTYPES ReadString,Image");
                                replies.WriteLine(set ? SetReply : "OK");
                                if (set)
                                {
                                    _link = client;
                                    Interlocked.Increment(ref Ready);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            public void Send(int id, string xml, byte[] image)
            {
                string line = "RESULT " + id + " ReadString:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)) +
                              (image != null ? " Image:" + Convert.ToBase64String(image) : "") + "\n";
                byte[] bytes = Encoding.ASCII.GetBytes(line);
                _link.GetStream().Write(bytes, 0, bytes.Length);
            }

            public void Drop()
            {
                _link.Close();
            }

            public void Dispose()
            {
                _listener.Stop();
                if (_link != null)
                    _link.Close();
            }
        }

        /// <summary>
        /// Answers the stand-in's discovery probe for the reader's port. The answer comes half a
        /// second late: MixForward gives a plug-in client only to connections made after its input
        /// has started, and this reader would otherwise connect before.
        /// </summary>
        private sealed class Finder : IDisposable
        {
            private readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

            public Finder(int readerPort)
            {
                Environment.SetEnvironmentVariable("DATAMAN_DISCOVERY_PORT", ((IPEndPoint)_udp.Client.LocalEndPoint).Port.ToString());
                new Thread(() =>
                {
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        if (Encoding.ASCII.GetString(_udp.Receive(ref from)) != "DISCOVER")
                            return;
                        Thread.Sleep(500);
                        byte[] answer = Encoding.ASCII.GetBytes("DATAMAN " + readerPort);
                        _udp.Send(answer, answer.Length, from);
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("DATAMAN_DISCOVERY_PORT", null);
                _udp.Close();
            }
        }
    }
}
