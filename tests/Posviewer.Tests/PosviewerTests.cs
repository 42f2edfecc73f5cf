/*
 * Posviewer's jobs through the running program: a temporary copy of out/Posviewer is started under
 * Mono on an Xvfb display of its own (1024x768, so the clicks below land where the window lays out
 * the controls), its Iidk stand-in pointed at a loopback listener that plays the video system's core
 * (connection type POSVIEWER) and the POS server (pos_srv/POS). Clicks go through xdotool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DRAREREX.Misc;
using TestSupport;
using Xunit;

namespace Posviewer.Tests
{
    public class PosviewerTests
    {
        // SELECT ID, date, summa, fraction FROM receipts WHERE pos = %objid% AND cashier = ':who' AND summa >= :min
        private const string QUERY_HEX = "53454C4543542049442C20646174652C2073756D6D612C206672616374696F6E2046524F4D20726563656970747320574845524520706F73203D20256F626A69642520414E442063617368696572203D20273A77686F2720414E442073756D6D61203E3D203A6D696E";
        // params<2>,param0_name<who>,param0_title<Cashier>,param0_def<anna>,param0_type<string>,param1_name<min>,param1_title<Min. sum>,param1_def<5>,param1_type<int>
        private const string PARAMS_HEX = "706172616D733C323E2C706172616D305F6E616D653C77686F3E2C706172616D305F7469746C653C436173686965723E2C706172616D305F6465663C616E6E613E2C706172616D305F747970653C737472696E673E2C706172616D315F6E616D653C6D696E3E2C706172616D315F7469746C653C4D696E2E2073756D3E2C706172616D315F6465663C353E2C706172616D315F747970653C696E743E";
        // SELECT name, price FROM receipt_lines WHERE pos = %objid% AND receipt = %value%
        private const string CHILD_HEX = "53454C454354206E616D652C2070726963652046524F4D20726563656970745F6C696E657320574845524520706F73203D20256F626A69642520414E442072656365697074203D202576616C756525";

        private const string FORM = "Receipts of till 5";

        [Fact]
        public void SendPosSetupActivateOpenAPosWindow()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                // The window connects to the POS server SETUP names and offers the title SEND_POS lists.
                openForm(run);

                Assert.True(run.WindowExists("Title 7"));
            }
        }

        [Fact]
        public void SearchSendsTheQuerySqlToThePosServer()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);

                Msg query = search(run);

                Assert.Equal("SELECT ID, date, summa, fraction FROM receipts WHERE pos = 5 AND cashier = 'anna' AND summa >= 5", fromHex(query.GetParam("sql")));
                Assert.Equal("5", query.SourceId);
                Assert.Equal("5", query.GetParam("objid"));
                Assert.Equal("1", query.GetParam("sender_id"));
                Assert.EndsWith("23:59:59.000", query.GetParam("to_date"));
            }
        }

        /// <summary>
        /// Values typed in the parameter cells, with Tab and clicks between them, stay in their
        /// cells (a cell entered again keeps its value) and reach the query.
        /// </summary>
        [Fact]
        public void EditedParametersStayInTheirCellsAndReachTheQuery()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);

                run.Click(297, 190, 1);
                run.Keys("key ctrl+a type --delay 100 12");
                run.Keys("key Tab");
                run.Click(297, 168, 1);
                run.Keys("key ctrl+a type --delay 100 bob");
                run.Click(297, 190, 1);
                run.Click(297, 168, 1);
                Msg query = search(run);

                Assert.Equal("SELECT ID, date, summa, fraction FROM receipts WHERE pos = 5 AND cashier = 'bob' AND summa >= 12", fromHex(query.GetParam("sql")));
            }
        }

        /// <summary>
        /// A double-click on a till's name leaves it checked, so the search still goes to it.
        /// </summary>
        [Fact]
        public void DoubleClickingATillKeepsItsCheck()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);

                run.Click(60, 574, 2);

                Assert.Equal("5", search(run).SourceId);
            }
        }

        /// <summary>
        /// Results that find nothing show the empty list under its tab, and Posviewer keeps running.
        /// </summary>
        [Fact]
        public void EmptyResultsShowTheEmptyList()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);
                search(run);

                // Many, so that one arrives while the list is painted.
                for (int i = 0; i < 300; i++)
                {
                    run.Send("pos_srv/POS", "POS|5|RESULT_SQL_QUERY|record_count<0>,fields.count<4>,fields_types.count<4>,fields.0<ID>,fields_types.0<5>,fields.1<date>,fields_types.1<135>,fields.2<summa>,fields_types.2<5>,fields.3<fraction>,fields_types.3<5>");
                    Thread.Sleep(10);
                }

                Assert.True(Paths.WaitUntil(() => run.WindowExists("Till 5 [0]"), 10000), "the results tab does not count 0 rows");
                Thread.Sleep(2000);
                Assert.True(run.WindowExists(FORM), "Posviewer has ended");
            }
        }

        [Fact]
        public void ResultThenRowsFillTheList()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);
                search(run);

                Msg getRows = fillRows(run);

                Assert.Equal(0, getRows.GetParamAsInt32("from"));
                Assert.Equal(1, getRows.GetParamAsInt32("to"));
                Assert.True(Paths.WaitUntil(() => run.WindowExists("Till 5 [2]"), 10000), "the results tab does not count 2 rows");
            }
        }

        [Fact]
        public void OpeningARowAsksForDetailAndVideo()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);
                search(run);
                fillRows(run);

                Msg detail = openRow(run);
                Msg video = run.Wait("POSVIEWER", "GO_VIDEO");
                run.Send("pos_srv/POS", "POS|5|RESULT_SQL_QUERY_DETAIL|record_count<1>,fields.count<2>,fields.0<name>,fields_types.0<202>,fields.1<price>,fields_types.1<5>,name.0<Milk>,price.0<1.5>");

                Assert.Equal("SELECT name, price FROM receipt_lines WHERE pos = 5 AND receipt = 101", fromHex(detail.GetParam("sql")));
                Assert.Equal("POSVIEWER|1|GO_VIDEO|cam<3>,date<12-05-24>,time<10:15:00.250>", video.ToString());
                Assert.True(Paths.WaitUntil(() => run.WindowExists("'Till 5'"), 10000), "the detail caption does not name the till");
            }
        }

        [Fact]
        public void PrintStartsTheReportProgramWithTemplateAndReport()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);
                search(run);
                fillRows(run);
                openRow(run);
                run.Send("pos_srv/POS", "POS|5|RESULT_SQL_QUERY_DETAIL|record_count<1>,fields.count<2>,fields.0<name>,fields_types.0<202>,fields.1<price>,fields_types.1<5>,name.0<Milk>,price.0<1.5>");
                Assert.True(Paths.WaitUntil(() => run.WindowExists("'Till 5'"), 10000));

                run.Click(414, 667, 1);
                Assert.True(Paths.WaitUntil(() => run.WindowExists("Печать"), 10000), "no print window");
                run.Click(417, 309, 1);
                run.Click(463, 517, 1);
                string log = Path.Combine(run.Folder, "bin", "ReportViewer", "ReportViewer.log");
                Assert.True(Paths.WaitUntil(() => File.Exists(log), 15000), "the report program was not started");
                string report = File.ReadAllText(log);

                Assert.Contains("ReportViewer/templates/Pos/Print2CheckReport.rst".Replace('/', '\\'), report);
                Assert.Contains("<property label=\"Касса\" value=\"Till 5\" />", report);
                Assert.Contains("<property label=\"Камера\" value=\"Camera 3\" />", report);
                Assert.Contains("<value>Milk 1.5</value>", report);
            }
        }

        /// <summary>
        /// After a detail-only result of till 5, a double-click on till 6, which has no detail
        /// answer, opens its results tab.
        /// </summary>
        [Fact]
        public void DoubleClickingATillWithoutDetailAfterADetailOnlyResultOpensItsTab()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run, true);
                run.Send("pos_srv/POS", "POS|5|RESULT_SQL_QUERY_DETAIL|record_count<1>,fields.count<2>,fields.0<name>,fields_types.0<202>,fields.1<price>,fields_types.1<5>,name.0<Milk>,price.0<1.5>");
                Assert.True(Paths.WaitUntil(() => run.WindowExists("'Till 5'"), 10000), "the detail caption does not name the till");

                run.Click(60, 591, 2);

                Assert.True(Paths.WaitUntil(() => run.WindowExists("Till 6 [0]"), 10000), "the tab of till 6 is not opened");
            }
        }

        /// <summary>
        /// Detail-only results, many while the window paints, each count their rows under the
        /// till's tab.
        /// </summary>
        [Fact]
        public void DetailOnlyResultsCountTheirRowsUnderTheTab()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);
                run.Click(60, 574, 2);
                Assert.True(Paths.WaitUntil(() => run.WindowExists("Till 5 [0]"), 10000), "no results tab");

                for (int i = 1; i <= 300; i++)
                {
                    run.Send("pos_srv/POS", "POS|5|RESULT_SQL_QUERY_DETAIL|record_count<" + i + ">,fields.count<1>,fields.0<name>,fields_types.0<202>");
                    Thread.Sleep(10);
                }

                Assert.True(Paths.WaitUntil(() => run.WindowExists("Till 5 [300]"), 10000), "the results tab does not count 300 rows");
                Thread.Sleep(2000);
                Assert.True(run.WindowExists(FORM), "Posviewer has ended");
            }
        }

        [Fact]
        public void DeleteClosesTheWindow()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);

                run.Send("POSVIEWER", "POSVIEWER|1|DELETE|");

                Assert.True(Paths.WaitUntil(() => !run.WindowExists(FORM), 10000), "the POS window is still there");
            }
        }

        [Fact]
        public void ErrorFromThePosServerMarksItsStatus()
        {
            using (PosviewerRun run = new PosviewerRun())
            {
                openForm(run);
                search(run);

                run.Send("pos_srv/POS", "POS|5|ERROR|description<no such table: receipts>");
                Thread.Sleep(1000);
                // A click on a status cell marked as an error shows the error text.
                run.Click(215, 574, 1);

                Assert.True(Paths.WaitUntil(() => run.WindowExists("Ошибка"), 10000), "the status is not marked as an error");
                using (StreamReader log = new StreamReader(new FileStream(Path.Combine(run.Folder, "bin", "Posviewer.LOG"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    Assert.Contains("no such table: receipts", log.ReadToEnd());
            }
        }

        /// <summary>
        /// What the core sends for one POS window (id 1) with till 5 on camera 3, as a POSVIEWER
        /// connection comes up; returns once the window is shown, laid out and connected to the POS
        /// server. With tillSix a second till, 6, whose POS server (127.0.0.2) is not reached.
        /// </summary>
        private static void openForm(PosviewerRun run, bool tillSix = false)
        {
            run.Wait("POSVIEWER", "CONNECT");
            run.Send("POSVIEWER", "POSVIEWER|1|SEND_CAM|id<3>,objname<Camera 3>,ip_address<127.0.0.1>");
            run.Send("POSVIEWER", "POSVIEWER|1|SEND_POS|id<5>,objname<Till 5>,ip_address<127.0.0.1>,parent_id<3>,CAM_TITLE.cam_title_id.count<1>,CAM_TITLE.cam_title_id.0<7>");
            if (tillSix)
                run.Send("POSVIEWER", "POSVIEWER|1|SEND_POS|id<6>,objname<Till 6>,ip_address<127.0.0.2>,parent_id<3>");
            run.Send("POSVIEWER", "POSVIEWER|1|SEND_CAM_TITLE|id<7>,objname<Title 7>,parent_id<3>");
            run.Send("POSVIEWER", "POSVIEWER|1|SETUP|name<" + FORM + ">,login<operator>,user_password<1234>,password_crc<5678>,topmost<0>,deep<7>,color<255>," + (tillSix ? "POS.pos_id.count<2>,POS.pos_id.1<6>," : "POS.pos_id.count<1>,") + "POS.pos_id.0<5>,wide<0>,print<1>,arch_mode<1>,x<0>,y<0>,w<100>,h<100>,allow_move<1>," +
                "QR.name.count<2>,QR.name.0<Receipts>,QR.query.0<" + QUERY_HEX + ">,QR.params.0<" + PARAMS_HEX + ">,QR.child.0<Receipt lines>,QR.name.1<Receipt lines>,QR.is_child.1<1>,QR.query.1<" + CHILD_HEX + ">");
            run.Send("POSVIEWER", "POSVIEWER|1|ACTIVATE|acess_token<00000000-0000-0000-0000-000000000000>");
            Assert.True(Paths.WaitUntil(() => run.WindowExists(FORM), 20000), "no POS window");
            run.Wait("pos_srv/POS", "CONNECT");
            // The window lays itself out after it is shown; clicks before that miss their controls.
            string tree = null;
            Assert.True(Paths.WaitUntil(() =>
            {
                string last = tree;
                Thread.Sleep(500);
                tree = run.WindowTree();
                return tree == last;
            }, 10000), "the POS window does not settle");
        }

        /// <summary>
        /// Clicks Search until the POS server gets the query (the button is enabled once the POS
        /// connection is up).
        /// </summary>
        private static Msg search(PosviewerRun run)
        {
            Msg query = null;
            Assert.True(Paths.WaitUntil(() =>
            {
                run.Click(322, 78, 1);
                return (query = run.Wait("pos_srv/POS", "EXECUTE_SQL", 1000)) != null;
            }, 20000), "no EXECUTE_SQL");
            return query;
        }

        private static Msg fillRows(PosviewerRun run)
        {
            run.Send("pos_srv/POS", "POS|5|RESULT_SQL_QUERY|record_count<2>,fields.count<4>,fields_types.count<4>,fields.0<ID>,fields_types.0<5>,fields.1<date>,fields_types.1<135>,fields.2<summa>,fields_types.2<5>,fields.3<fraction>,fields_types.3<5>");
            Msg getRows = run.Wait("pos_srv/POS", "GET_ROWS");
            run.Send("pos_srv/POS", "POS|5|SEND_ROWS|begin_index<0>,end_index<0>,ID.0<101>,date.0<12-05-2024 10:15:00>,summa.0<150.5>,fraction.0<250>");
            run.Send("pos_srv/POS", "POS|5|END_SEND_ROWS|begin_index<1>,end_index<1>,ID.1<102>,date.1<12-05-2024 11:40:30>,summa.1<42>,fraction.1<0>");
            return getRows;
        }

        /// <summary>
        /// Double-clicks the first result row until the POS server is asked for its detail.
        /// </summary>
        private static Msg openRow(PosviewerRun run)
        {
            Msg detail = null;
            Assert.True(Paths.WaitUntil(() =>
            {
                run.Click(40, 366, 2);
                return (detail = run.Wait("pos_srv/POS", "GET_DETAIL_CHECK", 1000)) != null;
            }, 20000), "no GET_DETAIL_CHECK");
            return detail;
        }

        private static string fromHex(string hex)
        {
            return Encoding.UTF8.GetString(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());
        }
    }

    /// <summary>
    /// One run of Posviewer: its own Xvfb, a temporary copy of out/Posviewer whose Iidk.xml names
    /// the port of a loopback listener that plays the core and the POS server, HOME in that copy
    /// and TZ=UTC (receipt times go out in local time). Messages received are kept per connection
    /// type; everything is ended on Dispose.
    /// </summary>
    internal sealed class PosviewerRun : IDisposable
    {
        private readonly Process _xvfb;
        private readonly Process _posviewer;
        private readonly TcpListener _listener;
        private readonly List<KeyValuePair<string, Msg>> _received = new List<KeyValuePair<string, Msg>>();
        private readonly Dictionary<string, StreamWriter> _writers = new Dictionary<string, StreamWriter>();
        private readonly string _display;

        public PosviewerRun()
        {
            Folder = Path.Combine(Path.GetTempPath(), "posviewer-test-" + Guid.NewGuid().ToString("N"));
            Paths.CopyFolder(Path.Combine(Paths.RepoRoot, "out", "Posviewer"), Folder);
            // Logs left by a manual run in out/Posviewer are not this run's.
            File.Delete(Path.Combine(Folder, "bin", "Posviewer.LOG"));
            File.Delete(Path.Combine(Folder, "bin", "ReportViewer", "ReportViewer.log"));

            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            File.WriteAllText(Path.Combine(Folder, "bin", "Iidk.xml"), "<Iidk><Port>" + ((IPEndPoint)_listener.LocalEndpoint).Port + "</Port></Iidk>");
            new Thread(accept) { IsBackground = true }.Start();

            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1024x768x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
            _display = ":" + _xvfb.StandardOutput.ReadLine();

            ProcessStartInfo info = new ProcessStartInfo("mono", "Posviewer.exe") { WorkingDirectory = Path.Combine(Folder, "bin"), UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["DISPLAY"] = _display;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["HOME"] = Folder;
            info.EnvironmentVariables["TZ"] = "UTC";
            info.EnvironmentVariables.Remove("XDG_DATA_HOME");
            _posviewer = Process.Start(info);
            _posviewer.OutputDataReceived += (s, e) => { };
            _posviewer.ErrorDataReceived += (s, e) => { };
            _posviewer.BeginOutputReadLine();
            _posviewer.BeginErrorReadLine();
        }

        public string Folder { get; private set; }

        public void Send(string type, string text)
        {
            lock (_writers)
                _writers[type].WriteLine(text);
        }

        /// <summary>
        /// The first message with that action not yet taken from a connection of that type, or
        /// null after the timeout.
        /// </summary>
        public Msg Wait(string type, string action, int timeoutMs = 20000)
        {
            Msg found = null;
            Paths.WaitUntil(() =>
            {
                lock (_received)
                {
                    int index = _received.FindIndex(p => p.Key == type && p.Value.Action == action);
                    if (index < 0)
                        return false;
                    found = _received[index].Value;
                    _received.RemoveAt(index);
                    return true;
                }
            }, timeoutMs);
            if (found == null && timeoutMs >= 20000)
                throw new TimeoutException("no " + action + " from " + type);
            return found;
        }

        /// <summary>
        /// Whether a window whose name holds the text is on the display; Mono names a control's
        /// window after its text.
        /// </summary>
        public bool WindowExists(string text)
        {
            return Regex.Matches(WindowTree(), "^ *0x[0-9a-f]+ \"(.*)\": \\(", RegexOptions.Multiline).Cast<Match>().Any(m => m.Groups[1].Value.Contains(text));
        }

        public string WindowTree()
        {
            return x11("xwininfo", "-root -tree");
        }

        public void Click(int x, int y, int count)
        {
            x11("xdotool", string.Format("mousemove {0} {1} click --repeat {2} --delay 80 1", x, y, count));
            Thread.Sleep(300);
        }

        /// <summary>
        /// Keys sent through xdotool, e.g. "key ctrl+a type 12".
        /// </summary>
        public void Keys(string xdotool)
        {
            x11("xdotool", xdotool);
            Thread.Sleep(300);
        }

        private string x11(string tool, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["DISPLAY"] = _display;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(10000);
                return output;
            }
        }

        private void accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => read(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void read(TcpClient client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
                Msg hello = new Msg(reader.ReadLine());
                string type = hello.GetParam("type");
                lock (_writers)
                    _writers[type] = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                string line = hello.ToString();
                do
                {
                    lock (_received)
                        _received.Add(new KeyValuePair<string, Msg>(type, new Msg(line)));
                }
                while ((line = reader.ReadLine()) != null);
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            foreach (Process process in new[] { _posviewer, _xvfb })
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch (Exception)
                {
                }
            }
            _listener.Stop();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
