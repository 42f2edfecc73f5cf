/*
 * MixForward's UDP, TCPCLIENT and WEBSERVICE inputs and its HTTP streaming output, each through the
 * running program with a config the test writes, a plug-in from Protocols and a forward listener
 * or HTTP streaming clients.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TestSupport;
using Xunit;

namespace Inputs.Tests
{
    /// <summary>
    /// Drives MixForward's network inputs and its HTTP streaming output end to end. Each test
    /// builds a config with MixForwardProcess.Config, starts the program, and feeds it through UDP
    /// senders, a TCP device that it polls, or HTTP posts. It then checks what reaches a
    /// ForwardListener or a hand-written HTTP client. StartForwarding waits for the forward
    /// connection before any input is sent, so no output is produced while no target is connected.
    /// The streaming tests turn the HTTP output on through httpConfig, then speak HTTP over a raw
    /// TcpClient with get and readUntil, which polls under a time limit.
    /// </summary>
    public class NetInputsTests
    {
        [Fact]
        public void UdpDatagramsReachOnePluginPerSender()
        {
            // The input port has to be chosen before start, because both the config and the
            // senders name it.
            int port = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (StartForwarding(MixForwardProcess.Config("UDP", port, "LbvPlugin", listener.Port), listener))
            using (var first = new UdpClient("127.0.0.1", port))
            using (var second = new UdpClient("127.0.0.1", port))
            {
                // A line split between datagrams is joined only within one sender's plug-in.
                send(first, "$SXHDM,one");
                // The pauses keep arrival order fixed: the second sender's fragment lands between
                // the first sender's two pieces, so a plug-in shared by both senders would mix
                // "two" into the line.
                Thread.Sleep(300);
                send(second, "two\r\n");
                Thread.Sleep(300);
                send(first, ",end\r\n");
                string text = listener.WaitFor(15000, "<Value>$SXHDM,one,end");
                Assert.Contains("<Value>$SXHDM,one,end", text);
                // The second sender's fragment must not appear in anything forwarded, which shows
                // that it never joined the first sender's line.
                Assert.DoesNotContain("two", text);
            }
        }

        [Fact]
        public void UdpEmptyDatagramDoesNotStopReceiving()
        {
            int port = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (StartForwarding(MixForwardProcess.Config("UDP", port, "LbvPlugin", listener.Port), listener))
            using (var sender = new UdpClient("127.0.0.1", port))
            {
                // Mono sends no empty datagram through a connected socket's Send; SendTo does.
                sender.Client.SendTo(new byte[0], new IPEndPoint(IPAddress.Loopback, port));
                // The pause lets the empty datagram be handled before the text arrives.
                Thread.Sleep(300);
                send(sender, "$SXHDM,after empty\r\n");
                // The text is forwarded after the empty datagram, which shows the receive loop
                // kept running.
                Assert.Contains("<Value>$SXHDM,after empty", listener.WaitFor(15000, "$SXHDM,after empty"));
            }
        }

        [Fact]
        public void TcpClientPollsTheDeviceAndForwardsItsAnswersUnderItsTerminal()
        {
            // Port 0 lets the system pick a free port. The device listens before MixForward
            // starts, so its first connect can succeed.
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            int devicePort = ((IPEndPoint)device.LocalEndpoint).Port;
            // The entry gives the device's address, the poll text, a 500 ms interval and the
            // terminal that the answers are reported under.
            string extra = "<TcpClients_Settings><Address IpAddress=\"127.0.0.1\" Port=\"" + devicePort +
                           "\" Message=\"GET\" Interval=\"500\" IdTerminal=\"5\"/></TcpClients_Settings>";
            try
            {
                using (var listener = new ForwardListener())
                using (StartForwarding(MixForwardProcess.Config("TCPCLIENT", 0, "JsonPlugin", listener.Port, extra).Replace("id=\"*\"", "id=\"5\""), listener))
                {
                    // Pending does not block, so a connect that never comes ends the wait at the
                    // timeout instead of hanging in AcceptTcpClient.
                    Assert.True(Paths.WaitUntil(() => device.Pending(), 15000));
                    using (var client = device.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        // If the poll never arrives, the read fails with an IOException after 5 s
                        // instead of blocking the test.
                        stream.ReadTimeout = 5000;
                        var buffer = new byte[16];
                        // The poll is expected as the Message text followed by a carriage return.
                        Assert.Equal("GET\r", Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                        byte[] answer = Encoding.UTF8.GetBytes("{\"Weight\":\"1.25\"}");
                        stream.Write(answer, 0, answer.Length);
                        // JsonPlugin keys its output by the Terminal it is given; only id 5 is forwarded.
                        Assert.Contains("<Weight>1.25</Weight>", listener.WaitFor(15000, "<Weight>1.25</Weight>"));

                        // Silent past the receive timeout (5 s), the device sees its connection
                        // closed, then a new one.
                        stream.ReadTimeout = 15000;
                        // Read returns 0 once MixForward closes the connection. The 15 s timeout
                        // is longer than the 5 s receive timeout, so the close is seen before this
                        // read gives up.
                        while (stream.Read(buffer, 0, buffer.Length) > 0)
                        {
                        }
                        // A new pending connection shows that MixForward connects again after
                        // closing the silent one.
                        Assert.True(Paths.WaitUntil(() => device.Pending(), 15000));
                    }
                }
            }
            finally
            {
                // Stop sits in finally so the device port is released even when an assertion
                // throws.
                device.Stop();
            }
        }

        [Fact]
        public void WebServiceChecksPostedBlocksAndPassesRawBodies()
        {
            // The WEBSERVICE input listens on this port, and each endpoint name is appended to
            // url.
            int port = Paths.FreePort();
            string url = "http://127.0.0.1:" + port + "/";
            using (var listener = new ForwardListener())
            using (StartForwarding(MixForwardProcess.Config("WEBSERVICE", port, "LbvPlugin", listener.Port), listener))
            {
                // Mono's WCF reads a Stream body only as text/plain or application/octet-stream.
                Assert.Contains("<Status>ok</Status>", post(url + "PosEventJson", "text/plain",
                    "{\"Terminal\":\"7\",\"FunctionNumber\":\"1\",\"TransactionTimestamp\":\"2024-01-02T03:04:05.678\",\"Value\":\"$SXHDM,json\"}\n"));
                // The XML block is accepted with a timestamp that ends in Z.
                Assert.Contains("<Status>ok</Status>", post(url + "PosEventXml", "application/octet-stream",
                    "<TransactionBlock><Terminal>7</Terminal><FunctionNumber>2</FunctionNumber><TransactionTimestamp>2024-01-02T03:04:05.678Z</TransactionTimestamp><V>$SXHDM,xml</V></TransactionBlock>\n"));
                // The raw endpoint passes the body on unchecked, so text that is not JSON still
                // gets ok.
                Assert.Contains("<Status>ok</Status>", post(url + "RawEventJson", "text/plain", "not checked $SXDBT,raw\r\n"));

                // This body lacks Terminal; it gets an error answer naming the mandatory
                // parameters.
                string noTerminal = post(url + "PosEventDefault", "text/plain",
                    "{\"FunctionNumber\":\"1\",\"TransactionTimestamp\":\"2024-01-02T03:04:05.678\",\"Value\":\"$SXHDM,rejected\"}\n");
                Assert.Contains("<Status>error</Status>", noTerminal);
                Assert.Contains("Mandatory parameters", noTerminal);
                // This timestamp does not match the expected pattern, so the answer is an error
                // that quotes the pattern.
                string badTime = post(url + "PosEventXml", "text/plain",
                    "<TransactionBlock><Terminal>7</Terminal><FunctionNumber>1</FunctionNumber><TransactionTimestamp>2024-01-02 03:04</TransactionTimestamp><V>$SXHDM,rejected</V></TransactionBlock>\n");
                Assert.Contains("<Status>error</Status>", badTime);
                Assert.Contains("yyyy-MM-ddTHH:mm:ss.fff", badTime);

                // Waits until all three accepted bodies have been forwarded.
                string text = listener.WaitFor(15000, "$SXHDM,json", "$SXHDM,xml", "not checked $SXDBT,raw");
                Assert.Contains("\"Value\":\"$SXHDM,json\"}", text);
                // The XML body is forwarded as escaped text, so its tags appear as entities.
                Assert.Contains("&lt;V&gt;$SXHDM,xml&lt;/V&gt;", text);
                Assert.Contains("<Value>not checked $SXDBT,raw", text);
                // Neither rejected post may have been forwarded.
                Assert.DoesNotContain("rejected", text);
            }
        }

        [Fact]
        public void HttpStreamingSendsEachForwardedXmlAsADataEvent()
        {
            // One free port for the UDP input, and one for the HTTP streaming output.
            int port = Paths.FreePort();
            int httpPort = Paths.FreePort();
            using (var mixForward = MixForwardProcess.Start(httpConfig(port, "LbvPlugin", httpPort)))
            using (var client = new TcpClient("127.0.0.1", httpPort))
            using (var sender = new UdpClient("127.0.0.1", port))
            {
                // The test waits for the connect log before sending, so the datagram cannot be
                // output before the stream client is registered.
                var stream = get(client, "/transactions?terminalId=1");
                Assert.True(mixForward.WaitForLog("Http client connected: terminalId=1"));
                send(sender, "$SXHDM,streamed\r\n");

                // readUntil returns everything read, headers included, so both the content type
                // and the data event are checked on one text.
                string text = readUntil(stream, "</TransactionBlock>", 15000);
                Assert.Contains("text/event-stream", text);
                // Expects a data: line carrying an XML declaration and a TransactionBlock whose
                // Value is the sent line, with any whitespace or line breaks in between.
                Assert.Matches(@"data: \s*<\?xml[^>]*>\s*<TransactionBlock>[\s\S]*<Value>\$SXHDM,streamed", text);
            }
        }

        [Fact]
        public void HttpStreamingTerminalConnectedAgainKeepsItsStreamWhenTheOldOneEnds()
        {
            int port = Paths.FreePort();
            int httpPort = Paths.FreePort();
            using (var mixForward = MixForwardProcess.Start(httpConfig(port, "LbvPlugin", httpPort)))
            using (var first = new TcpClient("127.0.0.1", httpPort))
            using (var second = new TcpClient("127.0.0.1", httpPort))
            using (var sender = new UdpClient("127.0.0.1", port))
            {
                get(first, "/transactions?terminalId=1");
                Assert.True(mixForward.WaitForLog("Http client connected: terminalId=1"));
                var stream = get(second, "/transactions?terminalId=1");
                // Splitting the log on the connect message gives one piece more than it has
                // occurrences, so 3 means both connections were logged.
                Assert.True(Paths.WaitUntil(() => mixForward.Log.Split(new[] { "Http client connected: terminalId=1" }, StringSplitOptions.None).Length == 3, 15000));
                // The old connection ends; MixForward sees it at a keep-alive write.
                first.Close();
                // After the old stream is dropped, terminal 1's newer stream must still be served,
                // which the next send checks.
                Assert.True(mixForward.WaitForLog("Client disconnected: terminalId=1", 30000));
                send(sender, "$SXHDM,to the new stream\r\n");
                Assert.Contains("$SXHDM,to the new stream", readUntil(stream, "$SXHDM,to the new stream", 15000));
            }
        }

        [Fact]
        public void HttpStreamingAnswersAPathThatIsNotTheStream()
        {
            int httpPort = Paths.FreePort();
            using (MixForwardProcess.Start(httpConfig(Paths.FreePort(), "LbvPlugin", httpPort)))
            {
                // A path under /transactions that is not the stream.
                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + httpPort + "/transactions/other");
                request.Timeout = 10000;
                using (var response = request.GetResponse())
                using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    // GetResponse throws WebException on error statuses, so reaching this point
                    // means a success status; the body must be empty.
                    Assert.Equal(string.Empty, reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void HttpStreamingSendsAPluginsBinaryOutput()
        {
            int port = Paths.FreePort();
            int httpPort = Paths.FreePort();
            using (var mixForward = MixForwardProcess.Start(httpConfig(port, "BC4000Plugin", httpPort)))
            using (var client = new TcpClient("127.0.0.1", httpPort))
            using (var sender = new UdpClient("127.0.0.1", port))
            {
                var stream = get(client, "/transactions?terminalId=1");
                Assert.True(mixForward.WaitForLog("Http client connected: terminalId=1"));
                // BC4000Plugin hands on the bytes it gets as they are.
                send(sender, "weight 1.25");
                // The bytes have no line ending and still arrive as one data event.
                Assert.Contains("data: weight 1.25", readUntil(stream, "weight 1.25", 15000));
            }
        }

        /// <summary>
        /// Starts MixForward and waits until its forward connection stands, so that no output is
        /// sent before it.
        /// </summary>
        internal static MixForwardProcess StartForwarding(string config, ForwardListener listener)
        {
            // On timeout the process is disposed before throwing, so it does not outlive the test.
            var mixForward = MixForwardProcess.Start(config);
            if (!mixForward.WaitForLog("Client connected to 127.0.0.1:" + listener.Port))
            {
                mixForward.Dispose();
                throw new TimeoutException("MixForward did not connect to the forward listener");
            }
            return mixForward;
        }

        /// <summary>
        /// A UDP input config whose output goes to HTTP streaming clients on httpPort.
        /// </summary>
        private static string httpConfig(int port, string protocol, int httpPort)
        {
            // Nothing listens on the forward port, so output reaches only HTTP clients. The
            // Replace matches Config's disabled HTTP entry word for word; if that text differs,
            // the output stays off.
            return MixForwardProcess.Config("UDP", port, protocol, Paths.FreePort())
                .Replace("use=\"false\" ip=\"http://127.0.0.1\" port=\"8080\"", "use=\"true\" ip=\"http://127.0.0.1\" port=\"" + httpPort + "\"");
        }

        private static NetworkStream get(TcpClient client, string path)
        {
            var stream = client.GetStream();
            // A minimal HTTP/1.1 request. The response is not read here; callers read it through
            // readUntil.
            byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
            stream.Write(request, 0, request.Length);
            return stream;
        }

        /// <summary>
        /// Reads the stream until the text read holds the piece or the time is up; returns that text.
        /// </summary>
        private static string readUntil(NetworkStream stream, string piece, int timeoutMs)
        {
            var received = new StringBuilder();
            var buffer = new byte[8192];
            // The one-second timeout returns each Read to WaitUntil's loop, so the overall limit
            // is checked. A timed-out read throws an IOException, which is ignored.
            stream.ReadTimeout = 1000;
            Paths.WaitUntil(() =>
            {
                try
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    // A read of 0 bytes, when the peer closes, appends nothing, and the loop goes
                    // on until the time is up.
                    received.Append(Encoding.UTF8.GetString(buffer, 0, read));
                }
                catch (System.IO.IOException)
                {
                }
                return received.ToString().Contains(piece);
            }, timeoutMs);
            // The text is returned even on timeout, so callers see in their failed assertion what
            // did arrive.
            return received.ToString();
        }

        private static void send(UdpClient client, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            // The client is connected, so Send needs no endpoint; each call is one datagram.
            client.Send(bytes, bytes.Length);
        }

        private static string post(string url, string contentType, string body)
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = contentType;
                // UploadString sends a POST and returns the response body as text.
                return web.UploadString(url, body);
            }
        }
    }
}
