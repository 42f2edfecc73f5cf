/*
 * The autonomous plug-ins through the running MixForward (PLUGIN input): SecurOS subscribing to its
 * stand-in event API and forwarding the events posted back, its rejected subscriptions reported in
 * the log; IikoREST loaded and started from its PluginSettings, its failed poll reported in the log,
 * and its polling ended by a Stop that comes while a poll runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using TestSupport;
using Xunit;

namespace SecurOSIiko.Tests
{
    public class SecurOSIikoTests
    {
        /// <summary>
        /// Three events: a DETECTION that securOSConfig does not subscribe to, a MATCH and a
        /// VCA_EVENT. Each comment is itself JSON held in a JSON string, so its quotes are escaped
        /// twice.
        /// </summary>
        private const string EVENTS = "[" +
            "{\"type\":\"FACE_X_SERVER\",\"id\":\"1\",\"action\":\"DETECTION\",\"time\":\"t0\",\"params\":{\"comment\":\"{\\\"cam_id\\\":\\\"7\\\"}\"}}," +
            "{\"type\":\"FACE_X_SERVER\",\"id\":\"1\",\"action\":\"MATCH\",\"time\":\"t1\",\"params\":{\"comment\":\"{\\\"cam_id\\\":\\\"7\\\",\\\"similarity\\\":0.87," +
            "\\\"person\\\":{\\\"first_name\\\":\\\"Ivan\\\",\\\"middle_name\\\":\\\"P.\\\",\\\"last_name\\\":\\\"Sidorov\\\"}}\"}}," +
            "{\"type\":\"CAM\",\"id\":\"5\",\"action\":\"VCA_EVENT\",\"time\":\"t2\",\"params\":{\"comment\":\"{}\",\"description\":\"Line crossed\",\"commentText\":\"Zone 2\"}}]";

        [Fact]
        public void SubscribedEventsOfTheStandInAreForwarded()
        {
            // A file name unique to this run, written only after both subscriptions and the
            // forward connection are up.
            string eventsFile = Path.Combine(Path.GetTempPath(), "securos-events-" + Guid.NewGuid().ToString("N") + ".json");
            int apiPort = Paths.FreePort();
            using (var standIn = securOSServer(apiPort, "secret", eventsFile))
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(securOSConfig(apiPort, "secret", listener.Port)))
            {
                Assert.True(standIn.WaitFor("subscription 2 created"), standIn.Output);
                Assert.True(mixForward.WaitForLog("Client connected to 127.0.0.1:" + listener.Port));
                File.WriteAllText(eventsFile, EVENTS);
                // Splitting on the closing tag yields more than two pieces once two blocks have
                // been received (e.g. "a</TransactionBlock>b</TransactionBlock>" gives three). The
                // wait's result is not checked here; a timeout surfaces in the assertions below.
                Paths.WaitUntil(() => listener.Text().Split(new[] { "</TransactionBlock>" }, StringSplitOptions.None).Length > 2, 20000);
                string text = listener.Text();

                // Each forwarded document begins with an XML declaration, so the split drops that
                // prefix and it is added back before parsing. Keying by FunctionName makes
                // ToDictionary throw if one event is forwarded twice.
                var blocks = text.Split(new[] { "<?xml" }, StringSplitOptions.RemoveEmptyEntries).Where(b => b.Trim().Length > 0)
                    .Select(b => XDocument.Parse("<?xml" + b).Root).ToDictionary(b => (string)b.Element("FunctionName"));
                // Sorted, so the order in which the two events arrive does not matter.
                Assert.Equal(new[] { "CAM.VCA_EVENT", "FACE_X_SERVER.MATCH" }, blocks.Keys.OrderBy(k => k));
                var match = blocks["FACE_X_SERVER.MATCH"];
                // similarity stays as text ("0.87"), and person joins the first, middle and last
                // names with spaces.
                Assert.Equal(new[] { "2", "MATCH", "1", "t1", "7", "0.87", "Ivan P. Sidorov" },
                    new[] { "FunctionNumber", "action", "type_id", "timestamp", "cam_id", "similarity", "person" }.Select(n => (string)match.Element(n)));
                var vca = blocks["CAM.VCA_EVENT"];
                Assert.Equal(new[] { "3", "VCA_EVENT", "5", "t2", "Line crossed", "Zone 2" },
                    new[] { "FunctionNumber", "action", "type_id", "timestamp", "description", "commentText" }.Select(n => (string)vca.Element(n)));
                // The unsubscribed DETECTION must not appear anywhere in the forwarded text.
                Assert.DoesNotContain("DETECTION", text);
                // T1 and T2 are the idTerminal values of the two ObjectInfo entries.
                Assert.Contains("Send XML to device <T1>", mixForward.Log);
                Assert.Contains("Send XML to device <T2>", mixForward.Log);
            }
            File.Delete(eventsFile);
        }

        [Theory]
        [InlineData(true, "wrong", "statusCode=Unauthorized")]
        [InlineData(false, "secret", "Connection refused")]
        public void RejectedSubscriptionIsReported(bool standInUp, string password, string expected)
        {
            int apiPort = Paths.FreePort();
            using (var standIn = standInUp ? securOSServer(apiPort, "secret", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))) : null)
            using (var mixForward = MixForwardProcess.Start(securOSConfig(apiPort, password, Paths.FreePort())))
            {
                Assert.True(mixForward.WaitForLog(expected), mixForward.Log);
                // A zero timeout only checks the output produced so far: no subscription may have
                // been created.
                Assert.True(standIn == null || !standIn.WaitFor("created", 0));
            }
        }

        [Fact]
        public void IikoRestIsLoadedAndStartedAndItsFailedPollLogged()
        {
            // Nothing listens on this free port, so the first poll fails with a refused
            // connection.
            string settings = "<PluginSettings><IIKOSettings><BaseURL>http://127.0.0.1:" + Paths.FreePort() + "/api/0/</BaseURL>" +
                              "<Login>admin</Login><Password>secret</Password><RequestInterval>200</RequestInterval></IIKOSettings></PluginSettings>";
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("PLUGIN", 0, "IikoREST", Paths.FreePort(), settings)))
            {
                // The log text is matched exactly as MixForward writes it.
                Assert.Contains("Using protocol : <IikoREST>", mixForward.Log);
                Assert.Contains("IikoREST server: start listeninig...OK", mixForward.Log);
                Assert.True(mixForward.WaitForLog("Connection refused"), mixForward.Log);
            }
        }

        /// <summary>
        /// IikoREST loaded as PluginServer loads it, stopped while its login waits for the server's
        /// answer: no poll follows, and a new Start polls again.
        /// </summary>
        [Fact]
        public void IikoRestStopDuringAPollEndsThePolling()
        {
            // The first request it receives stays unanswered until Release.
            using (var server = new HeldServer())
            {
                var plugin = LoadedPlugin.Autonomous("IikoREST");
                string error = null;
                Assert.True(plugin.Setup("<IIKOSettings><BaseURL>http://127.0.0.1:" + server.Port + "/api/0/</BaseURL><Login>admin</Login>" +
                                         "<Password>secret</Password><RequestInterval>200</RequestInterval></IIKOSettings>", false, ref error), error);
                plugin.Start();
                // One request means the login has arrived and is being held.
                Assert.True(Paths.WaitUntil(() => server.Requests == 1, 10000));

                // Stop runs on another task so the test can release the held answer while Stop is
                // under way; the pause lets Stop begin first.
                var stop = Task.Run(() => plugin.Stop());
                Thread.Sleep(500);
                server.Release("token");
                // Stop must complete within 10 seconds once the login is answered.
                Assert.True(stop.Wait(10000));
                // The pause leaves room for another poll; a count still at 1 shows none followed
                // the Stop.
                Thread.Sleep(1500);
                Assert.Equal(1, server.Requests);

                // The same instance is started again, and a second request shows polling resumes.
                plugin.Start();
                Assert.True(Paths.WaitUntil(() => server.Requests == 2, 10000));
                plugin.Stop();
                plugin.Dispose();
            }
        }

        /// <summary>
        /// The built stand-in event API (out/SecurOSServer) with login admin.
        /// </summary>
        private static StandInProcess securOSServer(int port, string password, string eventsFile)
        {
            // Arguments are port, login, password and the events file path, quoted so a path with
            // spaces stays one argument.
            return new StandInProcess("SecurOSServer", string.Format("{0} admin {1} \"{2}\"", port, password, eventsFile));
        }

        /// <summary>
        /// forwardPort is where MixForward sends its XML. The callback URL uses another free port;
        /// FACE_X_SERVER is subscribed with an empty id for terminal T1, and CAM 5 for T2.
        /// </summary>
        private static string securOSConfig(int apiPort, string password, int forwardPort)
        {
            return MixForwardProcess.Config("PLUGIN", 0, "SecurOS", forwardPort,
                "<PluginSettings><SecurOSSettings><BaseApiURL>http://127.0.0.1:" + apiPort + "/api/v1/</BaseApiURL>" +
                "<Login>admin</Login><Password>" + password + "</Password><Subscribtions>" +
                "<CallbackUrl>http://127.0.0.1:" + Paths.FreePort() + "/securos/</CallbackUrl>" +
                "<ObjectInfo Type=\"FACE_X_SERVER\" id=\"\" idTerminal=\"T1\"><SubscribeEvent Name=\"MATCH\"/></ObjectInfo>" +
                "<ObjectInfo Type=\"CAM\" id=\"5\" idTerminal=\"T2\"><SubscribeEvent Name=\"VCA_EVENT\"/></ObjectInfo>" +
                "</Subscribtions></SecurOSSettings></PluginSettings>");
        }
    }
}
