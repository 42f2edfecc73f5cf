/*
 * The stream plug-ins 003, 006, 007, 009, 011, 016, 021 and 022 through MixForward's own plug-in
 * loader (LoadedPlugin): one test per plug-in feeding two or more records, then the rules and error
 * paths their decoding rests on, grouped.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using ForwardContracts;
using MixForward;
using TestSupport;
using Xunit;

namespace StreamPlugins.Tests
{
    public class StreamPluginTests
    {
        /// <summary>
        /// Used for the feeds that carry Cyrillic text, in the Splitter and ScheidtBachmann tests.
        /// </summary>
        private static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);

        /// <summary>
        /// Returns the text of a direct child of TransactionBlock, or null when that child is
        /// absent, so tests can assert that a field was not written.
        /// </summary>
        private static string V(DataReadyEventArgs e, string name)
        {
            var node = e.XML.SelectSingleNode("/TransactionBlock/" + name);
            return node == null ? null : node.InnerText;
        }

        // 003 SplitterPlugin

        [Fact]
        public void SplitterCutsBlocksAcrossCallsAndKeysThem()
        {
            var p = new LoadedPlugin("SplitterPlugin");
            // The first call ends inside the closing tag. The block is sent only once the second
            // call completes it, and text outside the blocks is discarded.
            p.Feed("junk<TransactionBlock><TerminalId>T7</TerminalId><Name>Молоко</Name></Transaction", Cp1251);
            p.Feed("Block>noise<TransactionBlock><A>1</A></TransactionBlock>", Cp1251);

            Assert.Equal(2, p.Output.Count);
            Assert.Equal("T7", p.Output[0].Key);
            Assert.Equal("Молоко", V(p.Output[0], "Name"));
            // A block with no key element is keyed by the address LoadedPlugin supplies.
            Assert.Equal("127.0.0.1", p.Output[1].Key);
            Assert.Equal("1", V(p.Output[1], "A"));
        }

        /// <summary>
        /// The rows set the key order StationNumber, then TerminalId, then Termnal. A malformed
        /// block gives one error and no output. A root with an attribute is dropped silently, and
        /// it does not stop an earlier block from being sent.
        /// </summary>
        [Theory]
        [InlineData("<TransactionBlock><Termnal>3</Termnal><TerminalId>2</TerminalId><StationNumber>1</StationNumber></TransactionBlock>", "1", false)]
        [InlineData("<TransactionBlock><Termnal>3</Termnal><TerminalId>2</TerminalId></TransactionBlock>", "2", false)]
        [InlineData("<TransactionBlock><Termnal>3</Termnal></TransactionBlock>", "3", false)]
        [InlineData("<TransactionBlock><A></TransactionBlock>", null, true)]
        [InlineData("<TransactionBlock a=\"1\"><Termnal>3</Termnal></TransactionBlock>", null, false)]
        [InlineData("<TransactionBlock><Termnal>1</Termnal></TransactionBlock><TransactionBlock a=\"1\"><Termnal>3</Termnal></TransactionBlock>", "1", false)]
        public void SplitterKeyRulesAndBadBlocks(string stream, string key, bool error)
        {
            var p = new LoadedPlugin("SplitterPlugin");
            p.Feed(stream, Cp1251);

            // SingleOrDefault both allows at most one output and yields null when nothing is sent.
            Assert.Equal(key, p.Output.Select(o => o.Key).SingleOrDefault());
            Assert.Equal(error, p.Errors.Count == 1);
        }

        // 006 AriusPlugin

        private static string Arius(string func, string code, string desc, string qty, string unit, string value, string total)
        {
            // Record layout: cashier "000001", a 6-digit function, a 13-digit code, the
            // description padded to 25, an 8-digit quantity, a 2-character unit, then 10-digit
            // unit and total values.
            return "000001" + func + code + desc.PadRight(25) + qty + unit + value + total;
        }

        [Fact]
        public void AriusDecodesNulSeparatedRecordsKeepingTrailingZeros()
        {
            var p = new LoadedPlugin("AriusPlugin");
            p.Feed(Arius("003004", "0000000012345", "Milk", "00001500", "KG", "0000012350", "0000018525") + "\0" +
                   Arius("004001", "0000000000001", "", "00000000", "  ", "0000000000", "-000020000") + "\0", Encoding.UTF8);

            Assert.Equal(2, p.Output.Count);
            // Every Arius record is keyed by "*".
            Assert.All(p.Output, o => Assert.Equal("*", o.Key));
            var item = p.Output[0];
            // Worked numbers: function 003004 gives 3004; quantity 00001500 gives 1,500 with three
            // decimals; 0000012350 gives 123,50 and 0000018525 gives 185,25. Trailing zeros are
            // kept.
            Assert.Equal(new[] { "3004", "Item inclusion", "000001", "0000000012345", "Milk", "1,500", "KG", "123,50", "185,25" },
                new[] { "FunctionNumber", "FunctionName", "CashierNumber", "Code", "Description", "Quantity", "Unit", "UnitaryValue", "TotalValue" }.Select(n => V(item, n)));
            var pay = p.Output[1];
            // Under function 004001, code 1 is named MONEY. All-zero fields become "0", and
            // -000020000 becomes -200,00.
            Assert.Equal(new[] { "Payment", "MONEY", "", "0", "0", "-200,00" },
                new[] { "FunctionName", "Code", "Description", "Quantity", "UnitaryValue", "TotalValue" }.Select(n => V(pay, n)));
        }

        /// <summary>
        /// An unknown function code or operation code is reported with that exact message and its
        /// record is skipped. The next record, which has no trailing NUL, is still decoded as FAST
        /// and carries no TotalValue.
        /// </summary>
        [Theory]
        [InlineData("009009", "0000000000001", "Undefined function code - 009009")]
        [InlineData("001006", "0000000000077", "Undefined operation code - 0000000000077")]
        public void AriusSkipsRecordsWithUnknownCodes(string func, string code, string error)
        {
            var p = new LoadedPlugin("AriusPlugin");
            p.Feed(Arius(func, code, "X", "00001000", "UN", "0000000100", "0000000100") + "\0" +
                   Arius("001006", "0000000000002", "", "00000000", "  ", "0000000000", "0000000000"), Encoding.UTF8);

            Assert.Equal(error, p.Errors.Single().Message);
            var fast = p.Output.Single();
            Assert.Equal("FAST", V(fast, "Code"));
            Assert.Null(V(fast, "TotalValue"));
        }

        /// <summary>
        /// Line ends after the last NUL are no record: the records before them are sent, nothing
        /// is reported.
        /// </summary>
        [Fact]
        public void AriusSkipsLineEndsAfterTheLastRecord()
        {
            var p = new LoadedPlugin("AriusPlugin");
            p.Feed(Arius("003004", "0000000012345", "Milk", "00001500", "KG", "0000012350", "0000018525") + "\0" +
                   Arius("001006", "0000000000002", "", "00000000", "  ", "0000000000", "0000000000") + "\0\r\n", Encoding.UTF8);

            // The "\r\n" after the last NUL adds no record and no error.
            Assert.Empty(p.Errors);
            Assert.Equal(new[] { "3004", "1006" }, p.Output.Select(o => V(o, "FunctionNumber")));
        }

        [Fact]
        public void AriusWritesValuesUnderOneWithALeadingZero()
        {
            var p = new LoadedPlugin("AriusPlugin");
            p.Feed(Arius("003004", "0000000012346", "Tea", "00000500", "UN", "0000000050", "-000000025"), Encoding.UTF8);

            // 00000500 gives 0,500; 0000000050 gives 0,50; -000000025 gives -0,25. A zero stays
            // before the comma.
            Assert.Equal(new[] { "0,500", "0,50", "-0,25" }, new[] { "Quantity", "UnitaryValue", "TotalValue" }.Select(n => V(p.Output.Single(), n)));
        }

        [Fact]
        public void AriusDecodesWithoutADataSubscriber()
        {
            new LoadedPlugin("AriusPlugin");
            // The translator is taken straight from the loader, so no OnDataReady handler is
            // attached. The additional info passed below is null.
            var plugin = (IPosPlugin2)PluginLoader.Instance.GetPosTranslator("AriusPlugin");

            // Record.Exception returns null when the call throws nothing.
            Assert.Null(Record.Exception(() => plugin.ProcessData(Encoding.UTF8.GetBytes(Arius("005001", "0000000000000", "", "00000000", "  ", "0000000000", "0000000000")), null)));
        }

        // 007 TeraokaPlugin

        [Fact]
        public void TeraokaJoinsLinesAcrossCalls()
        {
            var p = new LoadedPlugin("TeraokaPlugin");
            // The second line is cut after "S65" and finished by the next call.
            p.Feed("S123456,APPLE RED,1,500,3,00,2,00,A,B\r\nS65");
            p.Feed("4321,PEAR,2,000,1,50,0,75,C,D\r\n");

            Assert.Equal(2, p.Output.Count);
            Assert.All(p.Output, o => Assert.Equal("127.0.0.1", o.Key));
            var names = new[] { "FunctionNumber", "item_code", "item_name", "item_count", "item_total", "item_price" };
            // From "S123456,APPLE RED,1,500,3,00,2,00,A,B": code 123456, count 1,500, total 3,00,
            // price 2,00. The total comes before the price, and each number keeps its decimal
            // comma.
            Assert.Equal(new[] { "1", "123456", "APPLE RED", "1,500", "3,00", "2,00" }, names.Select(n => V(p.Output[0], n)));
            Assert.Equal(new[] { "1", "654321", "PEAR", "2,000", "1,50", "0,75" }, names.Select(n => V(p.Output[1], n)));
        }

        /// <summary>
        /// A line that fails the pattern leaves the buffer unsent; every complete line of a read is
        /// handled in that read, each once, and an unfinished line waits.
        /// </summary>
        [Fact]
        public void TeraokaMatchesEachLineOnItsOwn()
        {
            var p = new LoadedPlugin("TeraokaPlugin");
            // A 5-digit code fails the pattern, giving no output and no error.
            p.Feed("S12345,SHORT CODE,1,000,1,00,1,00,A,B\r\n");
            // Two complete lines are sent from one read, while "S888888,FIGS" has no line end yet
            // and is not sent.
            p.Feed("S654321,PEARS,0,750,1,50,2,00,C,D\r\nS777777,PLUMS,2,000,4,00,2,00,E,F\r\nS888888,FIGS");

            Assert.Empty(p.Errors);
            Assert.Equal(new[] { "PEARS", "PLUMS" }, p.Output.Select(o => V(o, "item_name")));
        }

        // 009 Micros9700Plugin

        [Fact]
        public void MicrosSendsMarkedLinesKeyedByEventCode()
        {
            var p = new LoadedPlugin("Micros9700Plugin");
            // The marker is split across two calls. The key is the two characters after EVENT108
            // (42 and 07), and the line with no marker is not sent.
            p.Feed("AB EVENT108");
            p.Feed("42 X\r\nplain line\r\n\u0002EVENT10807\u0003\n");

            Assert.Equal(new[] { "42", "07" }, p.Output.Select(o => o.Key));
            Assert.Equal(new[] { "AB EVENT10842 X\r", "\u0002EVENT10807\u0003\n" }, p.Output.Select(o => o.Text));
        }

        [Fact]
        public void MicrosSkipsControlBytesInsideTheMarker()
        {
            var p = new LoadedPlugin("Micros9700Plugin");
            // The FS and EOT bytes inside the marker are skipped, so the key is still 42.
            p.Feed("EVENT1\u001c08\u000442\r");

            Assert.Equal("42", p.Output.Select(o => o.Key).SingleOrDefault());
        }

        // 011 JsonPlugin

        [Fact]
        public void JsonObjectsBecomeBlocksKeyedByTerminal()
        {
            var p = new LoadedPlugin("JsonPlugin");
            // The key comes from the Terminal given in the additional info.
            var info = new PluginAdditionalInfo { Terminal = "T5" };
            p.Feed("{\"FunctionNumber\":\"1\",\"Item\":\"Чай\"}", Encoding.UTF8, info);
            p.Feed("{\"FunctionNumber\":\"2\",\"Total\":\"3.50\"}", Encoding.UTF8, info);

            Assert.Equal(2, p.Output.Count);
            Assert.All(p.Output, o => Assert.Equal("T5", o.Key));
            // Each JSON property becomes a child element, in order; the Cyrillic value survives
            // UTF-8.
            Assert.Equal("<TransactionBlock><FunctionNumber>1</FunctionNumber><Item>Чай</Item></TransactionBlock>", p.Output[0].XML.OuterXml);
            Assert.Equal("3.50", V(p.Output[1], "Total"));
        }

        /// <summary>
        /// Text that is not JSON, and a property name with a space, each give one error and no
        /// output.
        /// </summary>
        [Theory]
        [InlineData("not json")]
        [InlineData("{\"bad name\":\"1\"}")]
        public void JsonErrorsGoToPosError(string json)
        {
            var p = new LoadedPlugin("JsonPlugin");
            p.Feed(json, Encoding.UTF8, new PluginAdditionalInfo { Terminal = "T5" });

            Assert.Empty(p.Output);
            Assert.Single(p.Errors);
        }

        // 016 SimphonyPlugin

        private const string SimphonyName = "        0EMON INTFC      ";

        /// <summary>
        /// Builds a frame: SOH, the fixed name, STX, the fields joined by FS, then ETX and EOT.
        /// </summary>
        private static string Frame(params string[] fields)
        {
            return "\u0001" + SimphonyName + "\u0002" + string.Join("\u001c", fields) + "\u0003\u0004";
        }

        private static string EventFrame(string seq, string check, string text)
        {
            // Field 0 is the sequence, field 5 the check number and field 11 the text; the others
            // are placeholders.
            return Frame(seq, "M", "EVENT", "3", "4", check, "6", "7", "8", "9", "10", text);
        }

        [Fact]
        public void SimphonyAnswersPingAndSendsEventsAcrossCalls()
        {
            var p = new LoadedPlugin("SimphonyPlugin");
            // The cut at 20 falls inside the 25-character name of the first frame (SOH plus name
            // is 26 characters), so framing must hold across calls.
            string stream = Frame("05", "M", "PING") + EventFrame("07", "1234", "Coffee 2.50") + EventFrame("08", "1235", "Tea 1.20\r\n");
            p.Feed(stream.Substring(0, 20));
            p.Feed(stream.Substring(20));

            Assert.Equal(new[] { "1234", "1235" }, p.Output.Select(o => o.Key));
            // The first text gets Environment.NewLine appended; the second already ends in "\r\n"
            // and is sent as it stands.
            Assert.Equal(new[] { "Coffee 2.50" + Environment.NewLine, "Tea 1.20\r\n" }, p.Output.Select(o => o.Text));
            var replies = p.Responses.Select(r => Encoding.ASCII.GetString(r)).ToArray();
            // The PING is answered, then RESTART, ENABLE (sequence 02) and SET (sequence 01)
            // follow; each EVENT is then acknowledged with its own sequence.
            Assert.Equal(6, replies.Length);
            Assert.Equal(Frame("", "R", "PING", "0", "OK"), replies[0]);
            Assert.Equal(Frame("", "M", "RESTART"), replies[1]);
            Assert.Equal(Frame("02", "M", "ENABLE"), replies[2]);
            Assert.Equal(Frame("01", "M", "SET", "1", "4", "S", "0", " B ", "ALL"), replies[3]);
            Assert.Equal(Frame("07", "R", "EVENT", "0", "OK"), replies[4]);
            Assert.Equal(Frame("08", "R", "EVENT", "0", "OK"), replies[5]);
        }

        /// <summary>
        /// An empty check number gets the event acknowledged but not sent; a frame with no text
        /// field is neither sent nor acknowledged.
        /// </summary>
        [Theory]
        [InlineData("07|M|EVENT|3|4||6|7|8|9|10|text", 0, 1)]
        [InlineData("07|M|EVENT|3|4|5|6|7|8|9|10", 0, 0)]
        public void SimphonyFrameRules(string fields, int outputs, int replies)
        {
            var p = new LoadedPlugin("SimphonyPlugin");
            p.Feed(Frame(fields.Split('|')));

            Assert.Equal(outputs, p.Output.Count);
            Assert.Equal(replies, p.Responses.Count);
        }

        // 021 BC4000Plugin

        [Fact]
        public void Bc4000PassesBytesOnUnchanged()
        {
            var p = new LoadedPlugin("BC4000Plugin");
            var info = new PluginAdditionalInfo { Address = IPAddress.Parse("127.0.0.2") };
            byte[] first = { 0x00, 0x02, 0xFF, 0x80 }, second = { 0x41, 0x0D, 0x0A };
            // Each buffer is passed on as it is, keyed by the address 127.0.0.2.
            p.Plugin.ProcessData(first, info);
            p.Plugin.ProcessData(second, info);
            // A call with null info sends nothing, so only two outputs exist.
            p.Plugin.ProcessData(first, null);

            Assert.Equal(new[] { first, second }, p.Output.Select(o => o.Buffer));
            Assert.All(p.Output, o => Assert.Equal("127.0.0.2", o.Key));
        }

        // 022 ScheidtBachmann

        internal static string Block(string number, params string[] fields)
        {
            string data = string.Concat(fields);
            // The length counts the 5 characters of number and length. Head's data is 4+8+6 = 18
            // characters, giving "01023".
            return number + (data.Length + 5).ToString("D3") + data;
        }

        internal static string F(string text, int width)
        {
            // Pads fixed-width text fields with NUL; the decoded Text comes back without them
            // ("АИ-95").
            return text.PadRight(width, '\0');
        }

        internal static string Packet(params string[] blocks)
        {
            // DLE STX, the blocks, DLE ETX, then the two characters "BC".
            return "\u0010\u0002" + string.Concat(blocks) + "\u0010\u0003BC";
        }

        /// <summary>
        /// Decoded as TransmissionNo 0001 and TransactionTimestamp 2024-12-18T13:45:01.000.
        /// </summary>
        internal static readonly string Head = Block("01", "0001", "18122024", "134501");

        internal static string Sale(string quantity)
        {
            // Fields in order: POSNr 0007, "000000001", ReceiptNo 00042, "00001234", "0001",
            // Amount, Quantity, FuelingPointNo 02, then 18-character Text.
            return Block("03", "0007", "000000001", "00042", "00001234", "0001", "000000123,45", quantity, "02", F("АИ-95", 18));
        }

        internal static string Shift(string text)
        {
            return Block("04", "0007", F(text, 50));
        }

        [Fact]
        public void ScheidtBachmannAnswersTheLinkAndDecodesPackets()
        {
            var p = new LoadedPlugin("ScheidtBachmann");
            string first = Packet(Head, Sale("000000001,50"));
            // Each 0x05 is answered with DLE '0' and each packet with DLE '1'. The first packet is
            // cut at 30 characters across two calls.
            p.Feed("\u0005");
            p.Feed(first.Substring(0, 30), Cp1251);
            p.Feed(first.Substring(30), Cp1251);
            p.Feed("\u0005");
            p.Feed(Packet(Head, Shift("Смена закрыта")), Cp1251);

            Assert.Equal(new[] { "\u00100", "\u00101", "\u00100", "\u00101" }, p.Responses.Select(r => Encoding.ASCII.GetString(r)));
            Assert.Empty(p.Errors);
            Assert.All(p.Output, o => Assert.Equal("0007", o.Key));
            // Three records in all: 20 and 1 from the first packet, and 8 from the second packet's
            // shift block.
            Assert.Equal(new[] { "20", "1", "8" }, p.Output.Select(o => V(o, "FunctionNumber")));
            var sale = p.Output[1];
            Assert.Equal(new[] { "0001", "2024-12-18T13:45:01.000", "0007", "00042", "000000123,45", "000000001,50", "02", "АИ-95" },
                new[] { "TransmissionNo", "TransactionTimestamp", "POSNr", "ReceiptNo", "Amount", "Quantity", "FuelingPointNo", "Text" }.Select(n => V(sale, n)));
            Assert.Equal("Смена закрыта", V(p.Output[2], "FunctionName"));
        }

        /// <summary>
        /// Without 0x05, bytes are reported in hex. A reversed start is rejected. Status 09 is
        /// reported, yet a block after it is still sent (11); alone, it sends nothing.
        /// </summary>
        [Theory]
        [InlineData(false, "AB", null, "Unknown byte sequence: 41 42 ")]
        [InlineData(true, "\u0002\u0010", null, "Invalid packet start")]
        [InlineData(true, "S0", "2", null)]
        [InlineData(true, "S", "3", null)]
        [InlineData(true, "R1", "4", null)]
        [InlineData(true, "R9+", "11", "Unknown fueling status: 09")]
        [InlineData(true, "R9", null, "Unknown fueling status: 09")]
        public void ScheidtBachmannRulesAndErrors(bool enq, string input, string function, string error)
        {
            var p = new LoadedPlugin("ScheidtBachmann");
            if (enq)
                p.Feed("\u0005");
            // The labels choose a prepared packet; any other input is fed as it stands.
            string packet = input == "S0" ? Packet(Head, Sale("000000000,00"), Shift("Акция"))
                : input == "S" ? Packet(Head, Block("03", "0007", "000000001", "00042", "00001234", "0001", "-00000010,00", "000000000,00", "02", F("", 18)), Shift(""))
                : input == "R1" ? Packet(Head, Block("02", "03", "01"))
                : input == "R9+" ? Packet(Head, Block("02", "03", "09"), Shift("Info"))
                : input == "R9" ? Packet(Head, Block("02", "03", "09"))
                : input;
            p.Feed(packet, Cp1251);

            // Only the last record's function number is compared; the result is null when nothing
            // is sent.
            Assert.Equal(function, p.Output.Select(o => V(o, "FunctionNumber")).LastOrDefault());
            Assert.Equal(error, p.Errors.Select(e => e.Message).SingleOrDefault());
        }
    }
}
