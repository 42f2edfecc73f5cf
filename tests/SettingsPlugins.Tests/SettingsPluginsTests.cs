/*
 * The plug-ins that read a settings file from Protocols/Settings (ThermalPlugin, VelreRio, KKM) and
 * the older IPosPlugin AlohaSpyPlugin (wrapped in PosPluginWrapper): each through the program's own
 * plug-in loader with the shipped settings, the branches their decoding rests on, and the running
 * MixForward listing all four and forwarding AlohaSpy's TCP input (through its own wrapper) as XML,
 * and KKM's under a kkm.xml of the run's own.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using ForwardContracts;
using MixForward;
using TestSupport;
using Xunit;

namespace SettingsPlugins.Tests
{
    public class SettingsPluginsTests
    {
        /// <summary>
        /// The block's XML without its TransactionTimestamp, which changes on every run.
        /// </summary>
        private static string body(XmlDocument xml)
        {
            var copy = (XmlDocument)xml.Clone();
            var stamp = copy.SelectSingleNode("/TransactionBlock/TransactionTimestamp");
            if (stamp != null)
                stamp.ParentNode.RemoveChild(stamp);
            return copy.OuterXml;
        }

        [Fact]
        public void ThermalPluginCutsPacketsSplitAcrossCalls()
        {
            var plugin = new LoadedPlugin("ThermalPlugin");
            plugin.Feed("\u0002PRA;B\u001cMilk/1.20\rBread/0.80\u0003\u0002PR");
            plugin.Feed("C\u001cTea/2.00\u0003");

            Assert.Empty(plugin.Errors);
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.1" }, plugin.Output.Select(o => o.Key));
            Assert.Equal("<TransactionBlock><FunctionNumber>10</FunctionNumber><FunctionCode>PR</FunctionCode><FunctionName>Print</FunctionName>" +
                         "<Command0>A</Command0><Command1>B</Command1><Item0>Milk</Item0><Item1>1.20</Item1><Item2>Bread</Item2><Item3>0.80</Item3></TransactionBlock>",
                         body(plugin.Output[0].XML));
            Assert.Equal("<TransactionBlock><FunctionNumber>10</FunctionNumber><FunctionCode>PR</FunctionCode><FunctionName>Print</FunctionName>" +
                         "<Command0>C</Command0><Item0>Tea</Item0><Item1>2.00</Item1></TransactionBlock>",
                         body(plugin.Output[1].XML));
        }

        /// <summary>
        /// A packet whose code thermal_commands.xml lacks is reported and leaves the buffer, so the
        /// packets after it are still sent.
        /// </summary>
        [Fact]
        public void ThermalUnknownCommandIsReportedAndDoesNotBlockTheNextPackets()
        {
            var plugin = new LoadedPlugin("ThermalPlugin");
            plugin.Feed("\u0002ZZX\u001cnot in the settings\u0003");
            plugin.Feed("\u0002PRX;TOT\u001cSUM 2.00\u0003");
            plugin.Feed("\u0002PRC\u001cTea/0.50\u0003");

            Assert.Contains("Command ('ZZ') not describe", plugin.Errors.Single().Message);
            Assert.Equal(new[] { "Total", "Print" }, plugin.Output.Select(o => o.XML.SelectSingleNode("/TransactionBlock/FunctionName").InnerText));
        }

        /// <summary>
        /// Each device's plug-in keeps its own buffer: a packet split across reads is not joined
        /// with another device's packet.
        /// </summary>
        [Fact]
        public void ThermalInstancesKeepTheirOwnBuffers()
        {
            var first = new LoadedPlugin("ThermalPlugin");
            var second = new LoadedPlugin("ThermalPlugin");
            first.Feed("\u0002PRA\u001cMilk/1.20\r");
            second.Feed("\u0002PRC\u001cTea/0.50\u0003");
            first.Feed("Bread/0.80\u0003");

            Assert.Equal(new[] { "Milk" }, first.Output.Select(o => o.XML.SelectSingleNode("/TransactionBlock/Item0").InnerText));
            Assert.Equal(new[] { "Tea" }, second.Output.Select(o => o.XML.SelectSingleNode("/TransactionBlock/Item0").InnerText));
        }

        /// <summary>
        /// Text that never matches is cut to its last 255 characters on each read, so a packet
        /// whose ETX was lost is dropped and the next packet is sent on its own.
        /// </summary>
        [Fact]
        public void ThermalKeepsOnlyTheLast255UnmatchedCharacters()
        {
            var plugin = new LoadedPlugin("ThermalPlugin");
            string text = string.Concat(Enumerable.Repeat("Thank you for your visit\r", 12));
            plugin.Feed(text);
            plugin.Feed("\u0002PRA\u001cMilk/1.20\r");
            plugin.Feed(text);
            plugin.Feed("\u0002PRC\u001cTea/0.50\u0003");

            Assert.Equal("<TransactionBlock><FunctionNumber>10</FunctionNumber><FunctionCode>PR</FunctionCode><FunctionName>Print</FunctionName>" +
                         "<Command0>C</Command0><Item0>Tea</Item0><Item1>0.50</Item1></TransactionBlock>",
                         body(plugin.Output.Single().XML));
        }

        /// <summary>
        /// With no OnPosError subscriber a packet that fails is skipped without throwing.
        /// </summary>
        [Fact]
        public void ThermalFailsQuietlyWithoutAnErrorSubscriber()
        {
            new LoadedPlugin("ThermalPlugin");
            var plugin = (IPosPlugin2)PluginLoader.Instance.GetPosTranslator("ThermalPlugin");
            int sent = 0;
            plugin.OnDataReady += (s, e) => sent++;
            plugin.ProcessData(Encoding.ASCII.GetBytes("\u0002ZZX\u001cnot in the settings\u0003\u0002PRC\u001cTea/0.50\u0003"),
                               new PluginAdditionalInfo { Address = IPAddress.Loopback });

            Assert.Equal(1, sent);
        }

        /// <summary>
        /// The entry Index 1 Value TOT replaces the default and cuts the text by its RegExp; TOT at
        /// another position keeps the default, which splits the text.
        /// </summary>
        [Theory]
        [InlineData("A;TOT", "<FunctionNumber>11</FunctionNumber><FunctionCode>PR</FunctionCode><FunctionName>Total</FunctionName><Command0>A</Command0><Command1>TOT</Command1><Item1>3.50</Item1>")]
        [InlineData("TOT;A", "<FunctionNumber>10</FunctionNumber><FunctionCode>PR</FunctionCode><FunctionName>Print</FunctionName><Command0>TOT</Command0><Command1>A</Command1><Item0>SUM 3.50</Item0>")]
        public void ThermalEntryOverridesTheDefaultOnlyAtItsIndex(string commands, string expected)
        {
            var plugin = new LoadedPlugin("ThermalPlugin");
            plugin.Feed("\u0002PR" + commands + "\u001cSUM 3.50\u0003");

            Assert.Equal("<TransactionBlock>" + expected + "</TransactionBlock>", body(plugin.Output.Single().XML));
        }

        [Fact]
        public void VelreRioSendsRecordsWithoutBytesFromOutsideThem()
        {
            var plugin = new LoadedPlugin("VelreRio");
            plugin.Feed("junk$A,1,2,3\r\n$B,4");
            plugin.Feed(",5\r\n");

            var first = plugin.Output.Where(o => o.Key == "1").Select(o => body(o.XML)).ToArray();
            Assert.Equal(new[]
            {
                "<TransactionBlock><FunctionNumber>1</FunctionNumber><item0>A</item0><item1>1</item1><item2>2</item2></TransactionBlock>",
                "<TransactionBlock><FunctionNumber>1</FunctionNumber><item0>B</item0><item1>4</item1><item2>5</item2></TransactionBlock>"
            }, first);
        }

        /// <summary>
        /// The second rule gets its own block per record, keyed by its TerminalId, holding only the
        /// items it names.
        /// </summary>
        [Fact]
        public void VelreRioSecondRuleTakesItsOwnItems()
        {
            var plugin = new LoadedPlugin("VelreRio");
            plugin.Feed("$C,7,8,9\r");

            Assert.Equal(new[] { "1", "2" }, plugin.Output.Select(o => o.Key));
            Assert.Equal("<TransactionBlock><FunctionNumber>1</FunctionNumber><item0>C</item0><item3>9</item3></TransactionBlock>", body(plugin.Output[1].XML));
        }

        [Fact]
        public void KkmNamesTheFieldsOfCp866LinesByTheirPacket()
        {
            var plugin = new LoadedPlugin("KKM");
            plugin.Feed("#CREP;2024-05-06 10:00;1;15;Хлеб&20белый;1,20;POS1\r\n#CREP;2024-05-06 10:01;1;16;Milk;0,90;POS2\r\n", Encoding.GetEncoding(866));

            Assert.Empty(plugin.Errors);
            Assert.Equal(new[] { "POS1", "POS2" }, plugin.Output.Select(o => o.Key));
            Assert.Equal("<TransactionBlock><FunctionNumber>1</FunctionNumber><FunctionName>Sale</FunctionName><Prefix>#CREP</Prefix><Date>2024-05-06 10:00</Date>" +
                         "<Func>1</Func><Receipt>15</Receipt><Item>Хлеб белый</Item><Price>1,20</Price><PosId>POS1</PosId></TransactionBlock>",
                         body(plugin.Output[0].XML));
            Assert.Contains("<Item>Milk</Item><Price>0,90</Price><PosId>POS2</PosId>", plugin.Output[1].XML.OuterXml);
        }

        [Fact]
        public void AlohaSpyThroughTheWrapperKeysItemsByDeviceAndCheck()
        {
            var plugin = new LoadedPlugin("AlohaSpyPlugin");
            plugin.Feed("TK\tOpen Ticket 105\t3\r\nIT\tBurger\t5,00\t2\t3\r\n");

            Assert.Empty(plugin.Errors);
            Assert.Equal(new[] { "3", "3" }, plugin.Output.Select(o => o.Key));
            Assert.Equal("<TransactionBlock><Source>TK Open Ticket 105 3</Source><DeviceID>3</DeviceID><FunctionNumber>7</FunctionNumber>" +
                         "<FunctionCode>TK</FunctionCode><check_number>105</check_number></TransactionBlock>",
                         plugin.Output[0].XML.OuterXml);
            Assert.Equal("<TransactionBlock><Source>IT Burger 5,00 2 3</Source><DeviceID>3</DeviceID><FunctionNumber>6</FunctionNumber><FunctionCode>IT</FunctionCode>" +
                         "<item_name>Burger</item_name><item_price>5.00</item_price><item_count>2</item_count><check_number>105</check_number><item_total>10</item_total></TransactionBlock>",
                         plugin.Output[1].XML.OuterXml);
        }

        /// <summary>
        /// A KKM function number missing from kkm.xml and an AlohaSpy code without a handler are
        /// reported through OnPosError and send nothing.
        /// </summary>
        [Theory]
        [InlineData("KKM", "#CREP;2024-05-06 10:00;9;15;Milk;0,90;POS1\r\n", "function(EventID) 9 in file kkm.xml")]
        [InlineData("KKM", "#CREP;2024-05-06 10:00;X;15;Milk;0,90;POS1\r\n", "function(EventID) X in file kkm.xml")]
        [InlineData("AlohaSpyPlugin", "ZZ\tHello\t3\r\n", "Unknown command 'ZZ'")]
        public void UnknownCodeIsReportedAndNotSent(string type, string input, string message)
        {
            var plugin = new LoadedPlugin(type);
            plugin.Feed(input);

            Assert.Empty(plugin.Output);
            Assert.Contains(message, plugin.Errors.Single().Message);
        }

        /// <summary>
        /// With pos_id_field 7 in the run's kkm.xml, a line without item 7 is dropped and the next
        /// line is still forwarded.
        /// </summary>
        [Fact]
        public void KkmLineWithoutThePosIdItemIsDropped()
        {
            int port = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("TCP", port, "KKM", listener.Port), folder =>
            {
                string file = Path.Combine(folder, "Protocols", "Settings", "kkm.xml");
                File.WriteAllText(file, File.ReadAllText(file).Replace("pos_id_field=\"6\"", "pos_id_field=\"7\"").Replace(";PosId<", ";Till;PosId<"));
            }))
            {
                Assert.True(mixForward.WaitForLog("Client connected to 127.0.0.1:" + listener.Port));
                using (var register = new TcpClient("127.0.0.1", port))
                {
                    byte[] bytes = Encoding.ASCII.GetBytes("#CREP;2024-05-06 10:00;1;15;Milk;0,90;POS1\r\n#CREP;2024-05-06 10:01;1;16;Tea;0,50;2;POS2\r\n");
                    register.GetStream().Write(bytes, 0, bytes.Length);
                    string text = listener.WaitFor(15000, "<PosId>POS2</PosId>");
                    Assert.Contains("<PosId>POS2</PosId>", text);
                    Assert.DoesNotContain("Milk", text);
                }
            }
        }

        /// <summary>
        /// MixForward lists the four plug-ins at start and, wrapping the older IPosPlugin itself,
        /// forwards AlohaSpy's decoded TCP input as XML to the forward listener.
        /// </summary>
        [Fact]
        public void MixForwardForwardsTheDecodedTcpInput()
        {
            int port = Paths.FreePort();
            using (var listener = new ForwardListener())
            using (var mixForward = MixForwardProcess.Start(MixForwardProcess.Config("TCP", port, "AlohaSpyPlugin", listener.Port)))
            {
                foreach (var entry in new[] { "<ThermalPlugin>(ThermalPlugin.dll)", "<VelreRio>(VelreRio.dll)", "<KKM>(KKMPlugin.dll)", "<AlohaSpyPlugin>(AlohaSpyPlugin.dll)" })
                    Assert.Contains(entry, mixForward.Log);
                Assert.Contains("Using protocol : <AlohaSpyPlugin>", mixForward.Log);
                Assert.True(mixForward.WaitForLog("Client connected to 127.0.0.1:" + listener.Port));
                using (var register = new TcpClient("127.0.0.1", port))
                {
                    byte[] bytes = Encoding.ASCII.GetBytes("TK\tOpen Ticket 105\t3\r\nIT\tBurger\t5,00\t2\t3\r\n");
                    register.GetStream().Write(bytes, 0, bytes.Length);
                    string text = listener.WaitFor(15000, "<check_number>105</check_number>", "<item_total>10</item_total>");
                    Assert.Contains("<check_number>105</check_number>", text);
                    Assert.Contains("<item_total>10</item_total>", text);
                }
            }
        }
    }
}
