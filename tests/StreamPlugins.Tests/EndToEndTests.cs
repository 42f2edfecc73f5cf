/*
 * Stream plug-ins through the running MixForward (TCP input, TCP forward): 022 answering the
 * register's link on its own connection and forwarding a decoded packet as XML, and 021's bytes
 * reaching the forward listener unchanged.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using TestSupport;
using Xunit;
using T = StreamPlugins.Tests.StreamPluginTests;

namespace StreamPlugins.Tests
{
    public class EndToEndTests
    {
        /// <summary>
        /// Reads until count bytes have arrived or the stream ends (Read returns 0) and returns
        /// only what came. An early close therefore gives a shorter array and fails the
        /// Assert.Equal, instead of leaving trailing zero bytes that could look like an answer.
        /// </summary>
        private static byte[] read(Stream stream, int count)
        {
            var buffer = new byte[count];
            int got = 0;
            while (got < count)
            {
                // Read may return fewer bytes than asked for, so each call fills the buffer from
                // got onward.
                int read = stream.Read(buffer, got, count - got);
                if (read == 0)
                    break;
                got += read;
            }
            return buffer.Take(got).ToArray();
        }

        [Fact]
        public void ScheidtBachmannLinkIsAnsweredAndPacketForwardedAsXml()
        {
            int port = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("TCP", port, "ScheidtBachmann", listener.Port)))
            {
                // The register connects only once MixForward has logged its connection to the
                // forward listener, so the forward link is up before any input is sent.
                Assert.True(mixForward.WaitForLog("Client connected to 127.0.0.1:" + listener.Port));
                using (var register = new TcpClient("127.0.0.1", port))
                {
                    var stream = register.GetStream();
                    // Without a read timeout, a missing answer would block read forever; with it,
                    // the test fails after 15 s.
                    stream.ReadTimeout = 15000;
                    // 0x05 opens the link; the plug-in answers 0x10 0x30, and answers the packet
                    // that follows with 0x10 0x31, the same pair the unit test checks.
                    stream.WriteByte(0x05);
                    Assert.Equal(new byte[] { 0x10, 0x30 }, read(stream, 2));
                    // Code page 1251 gives the Cyrillic fuel name one byte per character, as the
                    // plug-in decodes it.
                    byte[] packet = Encoding.GetEncoding(1251).GetBytes(T.Packet(T.Head, T.Sale("000000001,50")));
                    stream.Write(packet, 0, packet.Length);
                    Assert.Equal(new byte[] { 0x10, 0x31 }, read(stream, 2));

                    string text = listener.WaitFor(15000, "<Text>АИ-95</Text>");
                    // 20 is the head block's function number and 1 is the sale block's, so both
                    // blocks of the packet reached the listener.
                    Assert.Contains("<FunctionNumber>20</FunctionNumber>", text);
                    Assert.Contains("<FunctionNumber>1</FunctionNumber>", text);
                    Assert.Contains("<POSNr>0007</POSNr>", text);
                    Assert.Contains("<Text>АИ-95</Text>", text);
                }
            }
        }

        [Fact]
        public void Bc4000BytesReachTheForwardListenerUnchanged()
        {
            int port = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("TCP", port, "BC4000Plugin", listener.Port)))
            {
                // MixForward logs each plug-in it loads as "<Name>(", so all eight stream plug-ins
                // must have loaded.
                foreach (var type in new[] { "SplitterPlugin", "AriusPlugin", "TeraokaPlugin", "Micros9700Plugin", "JsonPlugin", "SimphonyPlugin", "BC4000Plugin", "ScheidtBachmann" })
                    Assert.Contains("<" + type + ">(", mixForward.Log);
                Assert.True(mixForward.WaitForLog("Client connected to 127.0.0.1:" + listener.Port));
                using (var register = new TcpClient("127.0.0.1", port))
                {
                    // All 256 byte values, from 255 down to 0, so any byte that is dropped,
                    // reordered or translated shows in the comparison.
                    byte[] bytes = Enumerable.Range(0, 256).Select(i => (byte)(255 - i)).ToArray();
                    register.GetStream().Write(bytes, 0, bytes.Length);
                    // Waits until at least as many bytes have arrived, then requires exactly the
                    // same bytes.
                    Assert.True(Paths.WaitUntil(() => listener.Bytes.Length >= bytes.Length, 15000));
                    Assert.Equal(bytes, listener.Bytes);
                }
            }
        }
    }
}
