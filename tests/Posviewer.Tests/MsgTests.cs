/*
 * Rules of DRAREREX.Misc.Msg, the message text TYPE|ID|ACTION|name<value>,...: escaping of values,
 * reading of texts written by hand, missing parameters, and unions of sub-messages.
 */
using System;
using System.Linq;
using DRAREREX.Misc;
using Xunit;

namespace Posviewer.Tests
{
    public class MsgTests
    {
        [Theory]
        [InlineData(@"C:\dir\file<1>.txt")]
        [InlineData("a,b|c>d<e")]
        [InlineData("line1\r\nline2")]
        [InlineData("")]
        public void ValueSurvivesTextRoundTrip(string value)
        {
            // The value holds the format's own separators, a line break or nothing; each must come
            // back unchanged.
            Msg msg = new Msg("POS", "5", "ERROR");
            msg.SetParam("description", value);
            // A parameter after the escaped value checks that escaping does not swallow or break
            // the next one.
            msg.SetParam("next", "x");

            string text = msg.ToString();
            Msg back = new Msg(text);

            // Line breaks are escaped, so the message text stays on one line.
            Assert.DoesNotContain("\n", text);
            Assert.Equal(value, back.GetParam("description"));
            Assert.Equal("x", back.GetParam("next"));
        }

        [Theory]
        [InlineData("MONITOR||EXPORT_FRAME|cam<5>,file<C:\\Export\\temp_3.bmp>", "MONITOR", "", "EXPORT_FRAME", "file", "C:\\Export\\temp_3.bmp")]
        [InlineData("POSVIEWER|1|SETUP| name<Till 1> , deep<7>", "POSVIEWER", "1", "SETUP", "deep", "7")]
        [InlineData("CORE|2|PING|note<open", "CORE", "2", "PING", "note", "open")]
        [InlineData("CORE|2|PING|", "CORE", "2", "PING", "note", "")]
        [InlineData("CORE|2|PING", "CORE", "2", "PING", "note", "")]
        public void HandWrittenTextIsRead(string text, string type, string id, string action, string name, string value)
        {
            Msg msg = new Msg(text);

            Assert.Equal(type, msg.SourceType);
            Assert.Equal(id, msg.SourceId);
            Assert.Equal(action, msg.Action);
            // A missing parameter reads as an empty string, as the last two cases show.
            Assert.Equal(value, msg.GetParam(name));
        }

        [Theory]
        [InlineData("absent", false, "", 0, false)]
        [InlineData("word", true, "abc", 0, false)]
        [InlineData("one", true, "1", 1, true)]
        public void TypedReadsOfPresentAndMissingParams(string name, bool exists, string text, int number, bool flag)
        {
            Msg msg = new Msg("CORE|1|TEST|word<abc>,one<1>");

            Assert.Equal(exists, msg.IsExists(name));
            Assert.Equal(text, msg.GetParam(name));
            Assert.Equal(number, msg.GetParamAsInt32(name));
            Assert.Equal(flag, msg.GetParamAsBool(name));
        }

        [Fact]
        public void TypedWritesReadBack()
        {
            Guid guid = Guid.NewGuid();
            // The id can be given as an int; it is written as its decimal text.
            Msg msg = new Msg("SERVER", 3, "SETUP");
            msg.SetParam("guid", guid);
            msg.SetParam("active", true);
            msg.SetParam("timeout", 4000000000u);
            msg.SetParamInt("flags", -2);

            Msg back = new Msg(msg.ToString());

            // Parameters appear in the order they were set, the bool as 1 and the uint above the
            // int range in full.
            Assert.Equal("SERVER|3|SETUP|guid<" + guid + ">,active<1>,timeout<4000000000>,flags<-2>", msg.ToString());
            Assert.Equal(guid, back.GetParamAsGuid("guid"));
            // A value that is not a guid reads as Guid.Empty rather than failing.
            Assert.Equal(Guid.Empty, back.GetParamAsGuid("active"));
            Assert.True(back.GetParamAsBool("active"));
            Assert.Equal(-2, back.GetParamAsInt32("flags"));
        }

        [Fact]
        public void UnionRoundTripsAndReplacesTheOldOne()
        {
            Msg panel = new Msg("MDL|1|SETUP|days<30>");
            // A first SERVER union of three entries, replaced below by one.
            panel.SetUnion("SERVER", Enumerable.Range(0, 3).Select(i => new Msg("SERVER", i.ToString(), "SETUP", "slave<S" + i + ">")));
            Msg inner = new Msg("SERVER", 0, "SETUP");
            inner.SetParam("connectionstring", @"Data Source=C:\db<1>;User=a,b");
            panel.SetUnion("SERVER", new[] { inner });

            // Two round trips check that reading and writing the text again gives the same
            // content.
            Msg back = new Msg(new Msg(panel.ToString()).ToString());

            Assert.Equal(30, back.GetParamAsInt32("days"));
            Assert.Single(back.GetUnion("SERVER"));
            // The third entry of the replaced union must not remain.
            Assert.False(back.IsExists("SERVER.2"));
            // A value holding angle brackets, commas and a backslash survives inside a nested
            // message.
            Assert.Equal(@"Data Source=C:\db<1>;User=a,b", back.GetUnion("SERVER")[0].GetParam("connectionstring"));
            // A union that was never set reads as an empty list.
            Assert.Empty(back.GetUnion("SLAVE"));
        }

        [Fact]
        public void CopyIsIndependent()
        {
            Msg msg = new Msg("POSVIEWER|1|SET_TITLE_PARAMS|title_id<7>");
            // Changes to the copy's type, id and parameters must not reach the original.
            Msg copy = msg.Copy();
            copy.SourceType = "MONITOR";
            copy.SourceId = string.Empty;
            copy.SetParam("title_id", "8");

            Assert.Equal("POSVIEWER|1|SET_TITLE_PARAMS|title_id<7>", msg.ToString());
            // An empty id gives two bars in a row in the text.
            Assert.Equal("MONITOR||SET_TITLE_PARAMS|title_id<8>", copy.ToString());
        }
    }
}
