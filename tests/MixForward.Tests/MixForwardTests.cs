/*
 * MixForward's main job end to end (TCP input, LbvPlugin, TCP forward), LbvPlugin through the
 * program's own plug-in loader, and that loader on a plug-in built on an abstract base class.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ForwardContracts;
using Microsoft.CSharp;
using TestSupport;
using Xunit;

namespace MixForward.Tests
{
    public class MixForwardTests
    {
        [Fact]
        public void TcpInputIsDecodedByThePluginAndForwarded()
        {
            // FreePort gives the port the TCP input listens on; the forward goes to the listener's
            // own port.
            int port = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("TCP", port, "LbvPlugin", listener.Port)))
            {
                Assert.Contains("Using protocol : <LbvPlugin>", mixForward.Log);
                // Waits until the forward connection is up, so the forwarded lines have somewhere
                // to go before the register sends.
                Assert.True(mixForward.WaitForLog("Client connected to 127.0.0.1:" + listener.Port));
                using (var register = new TcpClient("127.0.0.1", port))
                {
                    // Line one has junk before the marker and is sent whole, line two has no
                    // marker and is dropped, line three is sent.
                    byte[] lines = Encoding.ASCII.GetBytes("junk $SXHDM,1,2\r\nno marker here\r\n$SXDBT,9\r\n");
                    register.GetStream().Write(lines, 0, lines.Length);
                    // Waiting for the closing tag of the last value means everything the earlier
                    // lines gave has arrived by then too.
                    string text = listener.WaitFor(15000, "$SXDBT,9</Value>");
                    Assert.Contains("<FunctionName>Info</FunctionName>", text);
                    Assert.Contains("<Value>junk $SXHDM,1,2", text);
                    Assert.Contains("<Value>$SXDBT,9", text);
                    Assert.DoesNotContain("no marker", text);
                }
            }
        }

        [Fact]
        public void TcpClientResetWhileBeingAcceptedDoesNotStopTheServer()
        {
            int port = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("TCP", port, "LbvPlugin", listener.Port)))
            {
                Assert.True(mixForward.WaitForLog("Client connected to 127.0.0.1:" + listener.Port));
                // A register that gives up at once resets the connection before MixForward takes it.
                using (var gone = new TcpClient())
                {
                    // Linger on with a zero timeout makes closing the socket send a reset instead
                    // of a normal close, so the connection is already broken when MixForward
                    // accepts it.
                    gone.LingerState = new LingerOption(true, 0);
                    gone.Connect("127.0.0.1", port);
                }
                // Gives MixForward time to meet the reset connection before the next register
                // connects.
                Thread.Sleep(500);
                using (var register = new TcpClient("127.0.0.1", port))
                {
                    byte[] line = Encoding.ASCII.GetBytes("$SXHDM,next register\r\n");
                    register.GetStream().Write(line, 0, line.Length);
                    // A line forwarded from the second register shows the server kept accepting
                    // after the failed accept.
                    Assert.Contains("$SXHDM,next register", listener.WaitFor(15000, "$SXHDM,next register"));
                }
            }
        }

        [Fact]
        public void UnknownProtocolIsReportedAndNothingIsForwarded()
        {
            int port = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("TCP", port, "NoSuchPlugin", listener.Port)))
            {
                // The missing plug-in is only reported; the TCP input still accepts the register
                // below.
                Assert.Contains("Plugin with protocol <NoSuchPlugin> not found!", mixForward.Log);
                using (var register = new TcpClient("127.0.0.1", port))
                {
                    byte[] line = Encoding.ASCII.GetBytes("$SXHDM,1\r\n");
                    register.GetStream().Write(line, 0, line.Length);
                    // WaitUntil returning false means no byte reached the listener within two
                    // seconds.
                    Assert.False(Paths.WaitUntil(() => listener.Bytes.Length > 0, 2000));
                }
            }
        }

        [Fact]
        public void LbvPluginSendsLinesWithAMarkerSplitAcrossCalls()
        {
            var plugin = new LoadedPlugin("LbvPlugin");
            // The marker is cut after $SX, so the plug-in must keep the tail of one call to
            // recognise the marker in the next.
            plugin.Feed("abc $SX");
            plugin.Feed("HDM,1\r\nplain line\r\n$SXDBT\n");

            // Of the three lines only two hold the marker; plain line gives no output.
            Assert.Equal(2, plugin.Output.Count);
            Assert.All(plugin.Output, o => Assert.Equal("*", o.Key));
            var values = plugin.Output.Select(o => o.XML.SelectSingleNode("/TransactionBlock/Value").InnerText).ToArray();
            // The first value keeps its carriage return and the last its line feed, exactly as the
            // expected strings show.
            Assert.Equal(new[] { "abc $SXHDM,1\r", "$SXDBT\n" }, values);
            Assert.Equal("1", plugin.Output[0].XML.SelectSingleNode("/TransactionBlock/FunctionNumber").InnerText);
        }

        [Fact]
        public void PluginDerivedFromAnAbstractBaseClassIsLoaded()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mixforward-plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The base class comes first among the assembly's types.
                var parameters = new CompilerParameters(new[] { typeof(IBasePosPlugin).Assembly.Location }, Path.Combine(folder, "BasedPlugin.dll"));
                // The abstract class is declared first, so a loader that took the first matching
                // type would try to create an abstract class.
                var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                    "public abstract class PluginBase : ForwardContracts.IBasePosPlugin { public abstract string GetPluginType(); public string GetFullDescription() { return \"\"; } }\n" +
                    "public class BasedPlugin : PluginBase { public override string GetPluginType() { return \"BasedPlugin\"; } }");
                Assert.Empty(compiled.Errors);

                PluginLoader.Instance.LoadPlugins(folder);
                // The null-conditional turns a missing plug-in into a failed equality with null
                // instead of a NullReferenceException.
                Assert.Equal("BasedPlugin", PluginLoader.Instance.GetPosTranslator("BasedPlugin")?.GetType().Name);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
