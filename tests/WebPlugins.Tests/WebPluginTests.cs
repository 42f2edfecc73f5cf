/*
 * The autonomous plug-ins 002 SelvaVel and 020 OFDPlatform through the running MixForward (PLUGIN
 * input), polling the PurchasesApi stand-in: served receipts are forwarded once, as the plug-ins key
 * them; a wrong token and a server that is down forward nothing and are reported, and what was
 * sold while the server was down is forwarded when it is back. Stop during a poll, with the
 * plug-ins loaded as PluginServer loads them. Also the test's own handle on the stand-in program
 * (started from out/PurchasesApi on a data folder it writes).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using TestSupport;
using Xunit;

namespace WebPlugins.Tests
{
    /// <summary>
    /// Each test either starts MixForward with a PLUGIN input or loads the plug-in in-process,
    /// points the plug-in's settings at a local port, and judges the result by the TransactionBlock
    /// documents that blocks and value read from the forward listeners.
    /// </summary>
    public class WebPluginTests
    {
        /// <summary>
        /// The same token goes on the ApiStandIn command line and into the plug-in settings of the
        /// passing tests; the failure theory passes "wrong" instead and expects "-&gt; 401" in the
        /// server output.
        /// </summary>
        internal const string Token = "secret";

        [Fact]
        public void SelvaVelForwardsEachServedPurchaseOnce()
        {
            // The port is only reserved here; MixForward starts polling it before the ApiStandIn
            // is created inside the using, so early polls find no server.
            int apiPort = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(config("SelvaVel", settings("SelvaVel", apiPort, Token), forward("*", listener.Port))))
            {
                // Stamped just ahead, so they fall in a poll window after the plug-in began.
                DateTime first = stamp(2), second = stamp(3);
                // Both stamps are whole seconds, 2 and 3 seconds ahead of now.
                using (var api = new ApiStandIn(apiPort, purchases(first, second)))
                {
                    // Waits up to 20 s for two complete blocks; on timeout the message carries
                    // both processes' output.
                    Assert.True(Paths.WaitUntil(() => blocks(listener).Count >= 2, 20000), mixForward.Log + api.Output);
                    var sent = blocks(listener);
                    // Order is checked too: P-1 must arrive before P-2.
                    Assert.Equal(new[] { "P-1", "P-2" }, sent.Select(b => value(b, "purchase_id")));
                    // FunctionNumber and FunctionName are joined, so each block must read "1" and
                    // "Purchase".
                    Assert.All(sent, b => Assert.Equal("1Purchase", value(b, "FunctionNumber") + value(b, "FunctionName")));
                    // 250 is the payment_amount given to P-1 in purchases.
                    Assert.Equal("250", value(sent[0], "payment_amount"));
                    Assert.Equal("Kiosk", value(sent[1], "sale_point_name"));
                    // UseTimeInReceipt: the purchase's own time.
                    Assert.Equal(second.ToString("yyyy-MM-ddTHH:mm:ss.fff"), value(sent[1], "TransactionTimestamp"));

                    // Baseline poll count: after two more polls, still exactly two blocks shows
                    // that purchases served again are not forwarded again.
                    int polls = api.Count("get-purchases");
                    Assert.True(Paths.WaitUntil(() => api.Count("get-purchases") >= polls + 2, 10000));
                    Assert.Equal(2, blocks(listener).Count);
                }
            }
        }

        [Fact]
        public void OfdPlatformForwardsEachServedReceiptAsBlocksKeyedByRegister()
        {
            // Forward ids here are register numbers, and the assertions expect each listener to
            // receive only its own register's blocks.
            int apiPort = Paths.FreePort();
            using (var till1 = new ForwardListener())
            using (var till2 = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(config("OFDPlatform", settings("OFDPlatform", apiPort, Token),
                                                                   forward("0000000001", till1.Port) + forward("0000000002", till2.Port))))
            {
                DateTime first = stamp(2), second = stamp(3);
                using (var api = new ApiStandIn(apiPort, ofdData(first, second)))
                {
                    // 4 blocks for receipt 501 (opening, two items, closing) and 3 for 502
                    // (opening, one item, closing).
                    Assert.True(Paths.WaitUntil(() => blocks(till1).Count >= 4 && blocks(till2).Count >= 3, 20000), mixForward.Log + api.Output);
                    var one = blocks(till1);
                    // FunctionNumber 1 opens a receipt, 2 is one block per item, 3 closes it.
                    Assert.Equal("1,2,2,3", string.Join(",", one.Select(b => value(b, "FunctionNumber"))));
                    // Fields of receipt 501 as served in ofdData; totalSum stays 30000,
                    // unconverted.
                    Assert.Equal(new[] { "501", "0000000001", "30000", "Anna" }, new[] { "rqId", "kktRegId", "totalSum", "operator" }.Select(n => value(one[0], n)));
                    // Items are not nested in the opening block; they arrive as their own blocks.
                    Assert.Null(one[0].SelectSingleNode("/TransactionBlock/items"));
                    // The two item blocks in served order as name/quantity: Tea x1, Cake x2.
                    Assert.Equal(new[] { "Tea/1", "Cake/2" }, one.Skip(1).Take(2).Select(b => value(b, "name") + "/" + value(b, "quantity")));
                    // The closing block repeats the receipt's rqId and register.
                    Assert.Equal("501/0000000001", value(one[3], "rqId") + "/" + value(one[3], "kktRegId"));
                    var two = blocks(till2);
                    Assert.Equal("1,2,3", string.Join(",", two.Select(b => value(b, "FunctionNumber"))));
                    // Receipt 502: opening rqId, its single item Water, closing rqId.
                    Assert.Equal("502/Water/502", value(two[0], "rqId") + "/" + value(two[1], "name") + "/" + value(two[2], "rqId"));

                    // Only output lines containing "/receipts?" are counted; four more such polls
                    // must pass with the block counts unchanged.
                    int polls = api.Count("/receipts?");
                    Assert.True(Paths.WaitUntil(() => api.Count("/receipts?") >= polls + 4, 10000));
                    Assert.Equal(4, blocks(till1).Count);
                    Assert.Equal(3, blocks(till2).Count);
                }
            }
        }

        [Theory]
        [InlineData("SelvaVel", true, "Error parsing xml response")]
        [InlineData("SelvaVel", false, "Error parsing xml response")]
        [InlineData("OFDPlatform", true, "Incorrect organization kkts obtaining process: The remote server returned an error: (401)")]
        [InlineData("OFDPlatform", false, "Incorrect organization kkts obtaining process")]
        public void WrongTokenOrServerDownForwardsNothingAndIsReported(string protocol, bool serverUp, string error)
        {
            // The stamps only matter when the server is up and serves data.
            int apiPort = Paths.FreePort();
            DateTime first = stamp(3), second = stamp(4);
            // With serverUp false, api is null; a using over null skips Dispose, and nothing
            // listens on apiPort. One folder serves both protocols' files.
            using (var api = serverUp ? new ApiStandIn(apiPort, purchases(first, second).Concat(ofdData(first, second)).ToArray()) : null)
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(config(protocol, settings(protocol, apiPort, "wrong"), forward("*", listener.Port))))
            {
                // With the server up, the OFDPlatform message must also carry the 401 status text;
                // SelvaVel logs the same parse error either way.
                Assert.True(mixForward.WaitForLog(error, 15000), mixForward.Log);
                // The server logs each answered request with its status, so "-> 401" shows the
                // wrong token was rejected.
                if (api != null)
                    Assert.Contains("-> 401", api.Output);
                // WaitUntil returning false means no byte reached the listener within 5 s.
                Assert.False(Paths.WaitUntil(() => listener.Bytes.Length > 0, 5000));
                // No "Send XML" entry either, so nothing was even attempted.
                Assert.DoesNotContain("Send XML", mixForward.Log);
                // Failed polls do not show the plug-in as connected.
                Assert.DoesNotContain("Connected client", mixForward.Log);
            }
        }

        /// <summary>
        /// The server goes down after the first polls and comes back: what was sold while it was
        /// down is forwarded once it answers again.
        /// </summary>
        [Theory]
        [InlineData("SelvaVel", "get-purchases", "P-1,P-2")]
        [InlineData("OFDPlatform", "/receipts?", "501,502")]
        public void ReceiptsMadeWhileTheServerIsDownAreForwardedWhenItIsBack(string protocol, string poll, string ids)
        {
            int apiPort = Paths.FreePort();
            // An hour back, so these copies of P-1, P-2, 501 and 502 are expected not to be
            // forwarded; if they were, an id would appear twice and the exact match of ids would
            // fail.
            DateTime old = stamp(-3600);
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(config(protocol, settings(protocol, apiPort, Token), forward("*", listener.Port))))
            {
                // This server lives for one statement only: it is disposed after two polls reached
                // it, and the server is down from then on.
                using (var api = new ApiStandIn(apiPort, purchases(old, old).Concat(ofdData(old, old)).ToArray()))
                    Assert.True(Paths.WaitUntil(() => api.Count(poll) >= 2, 20000), mixForward.Log + api.Output);

                // First and second are 1 and 2 s ahead; sleeping until 3 s after second leaves
                // both in the past while no server answers.
                DateTime first = stamp(1), second = stamp(2);
                Thread.Sleep(second.AddSeconds(3) - DateTime.Now);
                // A new process on the same port, serving the same ids with the new times.
                using (var api = new ApiStandIn(apiPort, purchases(first, second).Concat(ofdData(first, second)).ToArray()))
                {
                    // The receipts' opening blocks, by their ids.
                    Func<string> opened = () => string.Join(",", blocks(listener).Where(b => value(b, "FunctionNumber") == "1")
                                                                                 .Select(b => value(b, "purchase_id") ?? value(b, "rqId")).OrderBy(id => id));
                    // Ids are sorted so arrival order does not matter; for OFDPlatform blocks
                    // purchase_id is null and rqId is used.
                    Assert.True(Paths.WaitUntil(() => opened() == ids, 20000), opened() + mixForward.Log + api.Output);
                }
            }
        }

        /// <summary>
        /// Stop while a poll waits for the server's answer: that poll ends, no other follows, the
        /// plug-in is left disconnected, and a new Start polls again.
        /// </summary>
        [Theory]
        [InlineData("SelvaVel", "{\"success\":true,\"list\":[]}")]
        [InlineData("OFDPlatform", "{\"kktList\":{\"orgName\":\"Shop\",\"orgBranches\":[{\"branchId\":1,\"branches\":[],\"kkts\":[]}]}}")]
        public void StopDuringAPollEndsThePolling(string protocol, string reply)
        {
            // As used here, the server holds the first request unanswered until Release is called
            // and counts requests.
            using (var server = new HeldServer())
            {
                // The plug-in runs inside the test process, without MixForward.
                var plugin = LoadedPlugin.Autonomous(protocol);
                var states = new StringBuilder();
                // Connected and disconnected are recorded as C and D; the lock guards the builder
                // against events raised on other threads.
                plugin.OnConnected += (s, e) => { lock (states) states.Append('C'); };
                plugin.OnDisconnected += (s, e) => { lock (states) states.Append('D'); };
                string error = null;
                // Any Setup error becomes the assertion message.
                Assert.True(plugin.Setup(settings(protocol, server.Port, Token), false, ref error), error);
                plugin.Start();
                // Exactly one poll has reached the server and is held there.
                Assert.True(Paths.WaitUntil(() => server.Requests == 1, 10000));

                // Stop runs on a task so the test can release the held answer while Stop is
                // waiting; the 500 ms lets Stop begin first.
                var stop = Task.Run(() => plugin.Stop());
                Thread.Sleep(500);
                server.Release(reply);
                Assert.True(stop.Wait(10000));
                // 2.5 s spans more than two RequestInterval periods of 1000 ms, so a further poll
                // would have raised the count.
                Thread.Sleep(2500);
                Assert.Equal(1, server.Requests);
                // Neither event fired, not even for the poll that got its reply after Stop.
                lock (states)
                    Assert.Equal("", states.ToString());

                // The same instance is restarted; a second request shows polling resumes.
                plugin.Start();
                Assert.True(Paths.WaitUntil(() => server.Requests == 2, 10000));
                plugin.Stop();
                plugin.Dispose();
            }
        }

        /// <summary>
        /// Drops the fraction of a second: 12:00:05.734 plus 2 s becomes 12:00:07.000, which
        /// matches the seconds-only times written into the served JSON and the ".fff" comparison of
        /// TransactionTimestamp.
        /// </summary>
        private static DateTime stamp(int secondsAhead)
        {
            DateTime t = DateTime.Now.AddSeconds(secondsAhead);
            return t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond));
        }

        private static string[] purchases(DateTime first, DateTime second)
        {
            // Doubled braces are literal braces for string.Format; {1} is written as a bare
            // number, {2} as "yyyy-MM-dd HH:mm:ss".
            const string purchase = "{{\"purchase_id\":\"{0}\",\"external_purchase_id\":\"E{0}\",\"payment_amount\":{1},\"purchase_datetime\":\"{2:yyyy-MM-dd HH:mm:ss}\",\"sale_point_id\":\"7\",\"sale_point_name\":\"Kiosk\"}}";
            // A name/content pair in the form ApiStandIn expects.
            return new[] { "purchases.json", "[" + string.Format(purchase, "P-1", 250, first) + "," + string.Format(purchase, "P-2", 99, second) + "]" };
        }

        /// <summary>
        /// Register 0000000002 belongs to a top-level branch, 0000000001 to its sub-branch; one
        /// receipt for each.
        /// </summary>
        private static string[] ofdData(DateTime first, DateTime second)
        {
            // Branch 1 holds register 0000000002 directly and register 0000000001 through its
            // sub-branch 2.
            string kkts = "{\"kktList\":{\"orgName\":\"Shop\",\"orgBranches\":[{\"branchId\":1,\"kkts\":[{\"kktRegNumber\":\"0000000002\"}]," +
                          "\"branches\":[{\"branchId\":2,\"branches\":[],\"kkts\":[{\"kktRegNumber\":\"0000000001\"}]}]}]}}";
            // The "s" format writes yyyy-MM-ddTHH:mm:ss; 501's totalSum 30000 is its item sums
            // 10000 + 20000.
            string receipts = string.Format(
                "[{{\"kktRegId\":\"0000000001\",\"rqId\":501,\"receiptDate\":\"{0:s}\",\"totalSum\":30000,\"operator\":\"Anna\"," +
                "\"items\":[{{\"name\":\"Tea\",\"price\":10000,\"quantity\":1,\"sum\":10000}},{{\"name\":\"Cake\",\"price\":10000,\"quantity\":2,\"sum\":20000}}]}}," +
                "{{\"kktRegId\":\"0000000002\",\"rqId\":502,\"receiptDate\":\"{1:s}\",\"totalSum\":5000,\"items\":[{{\"name\":\"Water\",\"price\":5000,\"quantity\":1,\"sum\":5000}}]}}]",
                first, second);
            // Two name/content pairs, which the failure tests concatenate with the purchases pair.
            return new[] { "kkts.json", kkts, "receipts.json", receipts };
        }

        private static string settings(string protocol, int apiPort, string token)
        {
            // Any protocol other than "SelvaVel" gets OFD settings. Both poll every 1000 ms, which
            // the tests' poll-count waits rely on; the base paths are /api/ and /ofd/.
            return protocol == "SelvaVel"
                ? "<SelvaVelSettings><BaseUrl>http://127.0.0.1:" + apiPort + "/api/</BaseUrl><Token>" + token +
                  "</Token><RequestInterval>1000</RequestInterval><UseTimeInReceipt>true</UseTimeInReceipt></SelvaVelSettings>"
                : "<OFDSettings><BaseUrl>http://127.0.0.1:" + apiPort + "/ofd/</BaseUrl><Token>" + token +
                  "</Token><RequestInterval>1000</RequestInterval></OFDSettings>";
        }

        private static string forward(string id, int port)
        {
            // The id "*" is used where a single listener takes every block.
            return "<forward id=\"" + id + "\" ip=\"127.0.0.1\" port=\"" + port + "\"/>";
        }

        private static string config(string protocol, string pluginSettings, string forwards)
        {
            // HttpStreaming is off; only the forwards receive output.
            return "<mix_forward_configuration><InputPortType>PLUGIN</InputPortType><ProtocolName>" + protocol + "</ProtocolName>" +
                   "<HttpStreaming use=\"false\" ip=\"http://127.0.0.1\" port=\"8080\"/><forwards>" + forwards + "</forwards>" +
                   "<PluginSettings>" + pluginSettings + "</PluginSettings></mix_forward_configuration>";
        }

        /// <summary>
        /// The complete TransactionBlock documents a forward target has received, in order.
        /// </summary>
        private static List<XmlDocument> blocks(ForwardListener listener)
        {
            // The received stream is split on "<?xml"; a piece without "</TransactionBlock>" is
            // still arriving and is skipped, and the removed prefix is put back before parsing.
            return listener.Text().Split(new[] { "<?xml" }, StringSplitOptions.RemoveEmptyEntries)
                           .Where(p => p.Contains("</TransactionBlock>"))
                           .Select(p =>
                           {
                               var document = new XmlDocument();
                               document.LoadXml("<?xml" + p);
                               return document;
                           }).ToList();
        }

        private static string value(XmlDocument block, string name)
        {
            // Null for a missing child, which lets callers fall back with ?? or Assert.Null.
            var node = block.SelectSingleNode("/TransactionBlock/" + name);
            return node == null ? null : node.InnerText;
        }
    }

    /// <summary>
    /// The PurchasesApi stand-in on the given port and token, with a data folder holding the given
    /// files (name, content, name, content, ...); the folder goes on Dispose.
    /// </summary>
    internal class ApiStandIn : StandInProcess
    {
        /// <summary>
        /// Removed with its contents in Dispose.
        /// </summary>
        private readonly string _folder;

        /// <summary>
        /// A fresh GUID-named folder under the temp path for each instance.
        /// </summary>
        public ApiStandIn(int port, params string[] files)
            : this(port, Path.Combine(Path.GetTempPath(), "purchasesapi-test-" + Guid.NewGuid().ToString("N")), files)
        {
        }

        /// <summary>
        /// writeFolder runs while the base-call arguments are evaluated, so the files exist before
        /// the process starts; the folder path is quoted on the command line.
        /// </summary>
        private ApiStandIn(int port, string folder, string[] files)
            : base("PurchasesApi", port + " " + WebPluginTests.Token + " \"" + writeFolder(folder, files) + "\"")
        {
            _folder = folder;
        }

        private static string writeFolder(string folder, string[] files)
        {
            Directory.CreateDirectory(folder);
            // Entries are read in pairs; an odd count fails at the last name.
            for (int i = 0; i < files.Length; i += 2)
                File.WriteAllText(Path.Combine(folder, files[i]), files[i + 1]);
            return folder;
        }

        /// <summary>
        /// How many requests so far named the given piece of path.
        /// </summary>
        public int Count(string piece)
        {
            // Counts every output line containing the piece, over the whole life of the process.
            return Output.Split('\n').Count(l => l.Contains(piece));
        }

        public override void Dispose()
        {
            // The base is disposed before the folder is deleted; any exception from deleting the
            // folder is swallowed.
            base.Dispose();
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
