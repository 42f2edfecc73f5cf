/*
 * The plug-ins that read a settings file from Protocols/Settings (ThermalPlugin, VelreRio, KKM) and
 * the older IPosPlugin AlohaSpyPlugin (wrapped in PosPluginWrapper): each through the program's own
 * plug-in loader with the shipped settings, the branches their decoding rests on, and the running
 * MixForward listing all four and forwarding AlohaSpy's TCP input (through its own wrapper) as XML.
 */
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml;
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
        /// A packet whose code thermal_commands.xml lacks is reported and leaves the shared buffer,
        /// so the packets after it are still sent.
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
        [InlineData("AlohaSpyPlugin", "ZZ\tHello\t3\r\n", "Unknown command 'ZZ'")]
        public void UnknownCodeIsReportedAndNotSent(string type, string input, string message)
        {
            var plugin = new LoadedPlugin(type);
            plugin.Feed(input);

            Assert.Empty(plugin.Output);
            Assert.Contains(message, plugin.Errors.Single().Message);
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
