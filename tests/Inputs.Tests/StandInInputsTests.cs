/*
 * MixForward's RS232, JMS and MSMQ inputs through the running program, each on its stand-in: a
 * socat pseudo-terminal pair as the serial line, a loopback peer of the WebLogic.Messaging stand-in,
 * and a folder of message files for the System.Messaging stand-in.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using TestSupport;
using Xunit;

namespace Inputs.Tests
{
    public class StandInInputsTests
    {
        [Fact]
        public void SerialLineReachesThePluginAndItsResponseGoesBackOutThePort()
        {
            // A fresh folder per run holds the pseudo-terminal links, so parallel or leftover runs
            // cannot collide, and the finally block can remove everything at once.
            string folder = Path.Combine(Path.GetTempPath(), "mixforward-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string port = Path.Combine(folder, "ttyA");
            string peer = Path.Combine(folder, "ttyB");
            // socat links two pseudo-terminals, raw and without echo, so bytes written to one come
            // out of the other unchanged; MixForward opens port and the test plays the device on
            // peer.
            var socat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", port, peer)) { UseShellExecute = false });
            try
            {
                // socat creates the links only once both terminals are up, so the test waits up to
                // five seconds before any input is configured on them.
                Assert.True(Paths.WaitUntil(() => File.Exists(port) && File.Exists(peer), 5000));
                // Points the RS232 input at the test's port; the baud rate and RTS/DTR flags only
                // have to be accepted by the pseudo-terminal.
                string extra = "<RS232_settings PortName=\"" + port + "\" BaudRate=\"9600\" RtsEnable=\"1\" DtrEnable=\"1\"/>";
                // The peer is opened with a one-byte buffer so each write and read goes to the
                // pseudo-terminal at once instead of waiting in a FileStream buffer.
                using (var listener = new ForwardListener())
                using (var mixForward = NetInputsTests.StartForwarding(MixForwardProcess.Config("RS232", 0, "SimphonyPlugin", listener.Port, extra), listener))
                using (var line = new FileStream(peer, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                {
                    // The input must report the port open before the frame is written; otherwise
                    // the bytes could arrive with nobody reading them.
                    Assert.Contains("start listeninig...OK", mixForward.Log);
                    // An EVENT frame: its twelfth field goes to the forward, an acknowledgement back.
                    byte[] frame = Encoding.ASCII.GetBytes("\u0001    POS\u000207\u001cM\u001cEVENT\u001c3\u001c4\u001c1234\u001c6\u001c7\u001c8\u001c9\u001c10\u001cReceipt text\u0003\u0004");
                    // The fields after 0x02 are split by 0x1C, so the twelfth is "Receipt text",
                    // the only one the listener is asked to wait for.
                    line.Write(frame, 0, frame.Length);
                    line.Flush();
                    // WaitFor returns what the listener has received once the text shows up, or
                    // gives up after fifteen seconds.
                    Assert.Contains("Receipt text", listener.WaitFor(15000, "Receipt text"));

                    // ReadByte on the terminal blocks until data comes, so the answer is collected
                    // on a background thread whose wait the test can bound.
                    var answer = new StringBuilder();
                    var reader = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            int b;
                            // The loop stops at byte 4 (end of transmission), at end of stream, or
                            // on an IOException swallowed below, so the thread always ends once
                            // the line closes.
                            while ((b = line.ReadByte()) >= 0 && b != 4)
                                answer.Append((char)b);
                        }
                        catch (IOException)
                        {
                        }
                    }) { IsBackground = true };
                    reader.Start();
                    // Fails the test if no terminating byte 4 arrives within ten seconds; the
                    // thread is a background one, so a stuck read does not keep the test process
                    // alive.
                    Assert.True(reader.Join(10000));
                    // Only the end is checked: a reply frame with R in place of M, status 0 and
                    // OK, closed by 0x03 before the 0x04 that stopped the reader.
                    Assert.EndsWith("\u000207\u001cR\u001cEVENT\u001c0\u001cOK\u0003", answer.ToString());
                }
            }
            finally
            {
                // socat is stopped before the folder is deleted, because its links live in that
                // folder.
                socat.Kill();
                socat.WaitForExit(5000);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void JmsTextMessagesFromThePeerReachThePlugin()
        {
            // Port 0 lets the system pick a free loopback port, which is then written into the
            // input's URL so that MixForward connects to this listener as its broker.
            var broker = new TcpListener(IPAddress.Loopback, 0);
            broker.Start();
            int brokerPort = ((IPEndPoint)broker.LocalEndpoint).Port;
            string extra = "<JMS_settings Url=\"t3://127.0.0.1:" + brokerPort + "\" Login=\"\" Password=\"\"/>";
            try
            {
                using (var listener = new ForwardListener())
                using (NetInputsTests.StartForwarding(MixForwardProcess.Config("JMS", 0, "LbvPlugin", listener.Port, extra), listener))
                {
                    // Pending turns true once MixForward has connected; the fifteen-second limit
                    // covers program start-up.
                    Assert.True(Paths.WaitUntil(() => broker.Pending(), 15000));
                    using (var client = broker.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        // Without a read timeout a client that never sends its subscription would
                        // hang the test instead of failing it.
                        stream.ReadTimeout = 5000;
                        var subscribe = new StringBuilder();
                        int b;
                        // The subscription is one line, read byte by byte up to the line feed,
                        // which is not kept.
                        while ((b = stream.ReadByte()) >= 0 && b != '\n')
                            subscribe.Append((char)b);
                        Assert.StartsWith("SUBSCRIBE pip.receipts.POSLogLineByLine pip.ExampleClientCCTV.", subscribe.ToString());

                        // Two lines in one write check that the input splits the stream into
                        // separate messages, each becoming its own Value.
                        byte[] messages = Encoding.UTF8.GetBytes("$SXHDM,first\r\n$SXDBT,second\r\n");
                        stream.Write(messages, 0, messages.Length);
                        string text = listener.WaitFor(15000, "$SXHDM,first", "$SXDBT,second");
                        Assert.Contains("<Value>$SXHDM,first", text);
                        Assert.Contains("<Value>$SXDBT,second", text);
                    }
                }
            }
            finally
            {
                broker.Stop();
            }
        }

        [Fact]
        public void JmsReconnectClosesTheConnectionThePeerEnded()
        {
            // As in the test above, a free loopback port serves as the broker so the test can
            // watch each connection attempt.
            var broker = new TcpListener(IPAddress.Loopback, 0);
            broker.Start();
            string extra = "<JMS_settings Url=\"t3://127.0.0.1:" + ((IPEndPoint)broker.LocalEndpoint).Port + "\" Login=\"\" Password=\"\"/>";
            try
            {
                using (var listener = new ForwardListener())
                using (NetInputsTests.StartForwarding(MixForwardProcess.Config("JMS", 0, "LbvPlugin", listener.Port, extra), listener))
                {
                    // Waits for the first connection before ending it.
                    Assert.True(Paths.WaitUntil(() => broker.Pending(), 15000));
                    using (var first = broker.AcceptTcpClient())
                    {
                        // The peer ends its side; the client connects anew and closes the old connection.
                        first.Client.Shutdown(SocketShutdown.Send);
                        // A second pending connection shows the client reacted to the end of the
                        // stream by connecting anew.
                        Assert.True(Paths.WaitUntil(() => broker.Pending(), 15000));
                        var stream = first.GetStream();
                        stream.ReadTimeout = 5000;
                        var buffer = new byte[256];
                        // Read returns 0 only when MixForward closes the old socket; if it stays
                        // open, the five-second timeout makes Read throw and the test fails.
                        while (stream.Read(buffer, 0, buffer.Length) > 0)
                        {
                        }
                    }
                }
            }
            finally
            {
                broker.Stop();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MsmqMessagesOfTheLastMinuteAndLaterReachThePlugin(bool deleteMessages)
        {
            // DeleteMessages switches between peeking and receiving; NoTimeFilter false turns on
            // the arrival-time filter that the messages below rely on.
            string extra = "<MSMQ_settings ReconnectTimeout=\"30\" NoTimeFilter=\"false\" DeleteMessages=\"" + deleteMessages.ToString().ToLower() +
                           "\"><Queue Path=\".\\private$\\q1\" Terminal=\"1\"/></MSMQ_settings>";
            using (var listener = new ForwardListener())
            using (var mixForward = NetInputsTests.StartForwarding(MixForwardProcess.Config("MSMQ", 0, "LbvPlugin", listener.Port, extra), listener))
            {
                // The queue path .\private$\q1 is a folder under the program's own folder, created
                // only after the program is running.
                string queue = Path.Combine(mixForward.Folder, "private$", "q1");
                Directory.CreateDirectory(queue);
                // Arrival times older than the minute before Start are left out.
                message(queue, "m1", "$SXHDM,old\r\n", DateTime.Now.AddMinutes(-5));
                // Fifty seconds old, inside the minute before Start, so it is forwarded.
                message(queue, "m2", "$SXHDM,recent\r\n", DateTime.Now.AddSeconds(-50));
                Assert.Contains("<Value>$SXHDM,recent", listener.WaitFor(15000, "$SXHDM,recent"));
                // Sent after the first forward, this one checks that messages arriving while the
                // input runs are picked up too.
                message(queue, "m3", "$SXDBT,new\r\n", DateTime.Now);
                string text = listener.WaitFor(15000, "$SXDBT,new");
                Assert.Contains("<Value>$SXDBT,new", text);
                // "old" appears only in m1's body, so its absence shows the filter held for the
                // whole run.
                Assert.DoesNotContain("old", text);
                // Peeking leaves the messages; receiving takes them all, the old one too.
                Assert.True(Paths.WaitUntil(() => Directory.GetFiles(queue).Length == (deleteMessages ? 0 : 3), 5000));
            }
        }

        /// <summary>
        /// Sends a message as a sender to the stand-in does: written aside, moved in whole.
        /// </summary>
        private static void message(string queue, string id, string body, DateTime arrived)
        {
            string aside = Path.Combine(Path.GetDirectoryName(queue), id);
            File.WriteAllText(aside, body);
            // The file's write time serves as the message's arrival time, which the time filter
            // compares against.
            File.SetLastWriteTime(aside, arrived);
            File.Move(aside, Path.Combine(queue, id));
        }
    }
}
