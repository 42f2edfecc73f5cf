/*
 * Tests of CamMonitorControl (013) on the stand-in native library (stubs/CamMonitorNative) loaded
 * through the loader stand-in (stubs/Kernel32) from the test output's Modules64 folder: the
 * control on a form of its own UI thread, as a program hosts it; and the example program started
 * under Mono from a temporary copy of its files, with and without the native library.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CamMonitorNativeLibrary;
using TestSupport;
using Xunit;

namespace CamMonitor.Tests
{
    /// <summary>
    /// xUnit runs the tests of one class one after another, so the test that renames the shared
    /// Modules64 folder cannot overlap the tests that need the native library.
    /// </summary>
    public class CamMonitorTests
    {
        /// <summary>
        /// The control with its protected RecreateHandle open, as a form recreating its handle calls it.
        /// </summary>
        private sealed class RecreatableMonitor : CamMonitorControl
        {
            public void Recreate()
            {
                RecreateHandle();
            }
        }

        /// <summary>
        /// A form holding a CamMonitorControl, run by Application.Run on a thread of its own.
        /// </summary>
        private sealed class MonitorForm : IDisposable
        {
            private readonly Thread _thread;
            private readonly ManualResetEventSlim _shown = new ManualResetEventSlim();

            /// <summary>
            /// The whole body, beforeShow included, runs on the new thread before the control is
            /// added to the form, so options set in beforeShow are set while the control has no
            /// handle yet. The constructor returns only after Shown has fired, so by then Form,
            /// Monitor and UiThreadId are all set.
            /// </summary>
            public MonitorForm(Action<CamMonitorControl> beforeShow)
            {
                _thread = new Thread(() =>
                {
                    UiThreadId = Thread.CurrentThread.ManagedThreadId;
                    Form = new Form { ClientSize = new System.Drawing.Size(320, 240) };
                    Monitor = new RecreatableMonitor { Dock = DockStyle.Fill };
                    beforeShow(Monitor);
                    Form.Controls.Add(Monitor);
                    Form.Shown += (s, e) => _shown.Set();
                    Application.Run(Form);
                });
                // Windows Forms expects its UI thread to be in the single-threaded apartment, and
                // the state must be set before the thread starts.
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
                // If Shown does not come within 30 seconds, the constructor fails the test, and
                // the using block never gets an object to dispose.
                Assert.True(_shown.Wait(30000), "the form was not shown");
            }

            public Form Form { get; private set; }
            public RecreatableMonitor Monitor { get; private set; }
            public int UiThreadId { get; private set; }

            /// <summary>
            /// Runs call on the form's UI thread and blocks until it returns, so the tests touch
            /// the control only from its own thread; the result comes back as object and is cast to
            /// T.
            /// </summary>
            public T Invoke<T>(Func<T> call)
            {
                return (T)Form.Invoke(call);
            }

            /// <summary>
            /// The native object behind the control and its handle, to read what reached it.
            /// </summary>
            public T Native<T>(Func<INativeCamMonitor, long, T> read)
            {
                var flags = BindingFlags.Instance | BindingFlags.NonPublic;
                var native = (INativeCamMonitor)typeof(CamMonitorControl).GetField("_nativeCamMonitor", flags).GetValue(Monitor);
                var handle = (long)typeof(CamMonitorControl).GetField("_handle", flags).GetValue(Monitor);
                return Invoke(() => read(native, handle));
            }

            /// <summary>
            /// Close is posted with BeginInvoke because the form belongs to the UI thread; once the
            /// form closes, Application.Run returns and the thread ends, and Join waits up to 10
            /// seconds for that. A form without a handle is not closed.
            /// </summary>
            public void Dispose()
            {
                if (Form != null && Form.IsHandleCreated)
                    Form.BeginInvoke((MethodInvoker)Form.Close);
                _thread.Join(10000);
            }
        }

        /// <summary>
        /// Values set before the control has a handle must read back at once and reach the native
        /// object once it is loaded; CamMenuOptions, set after loading, must reach it directly.
        /// LoadedVersion 1 is the loaded case, against 0 in the test without the native library.
        /// </summary>
        [Fact]
        public void OptionValuesAreCachedUntilLoadThenPushedToTheNativeObject()
        {
            int cachedOverlay = -1;
            using (var form = new MonitorForm(m =>
            {
                m.OverlayMode = 3;
                m.RestoreModeTimeout = 7u;
                // Read back inside beforeShow, while the control is not yet on the form and has no
                // handle.
                cachedOverlay = m.OverlayMode;
            }))
            {
                Assert.Equal(3, cachedOverlay);
                Assert.Equal(1, form.Invoke(() => form.Monitor.LoadedVersion));
                Assert.Equal(3, form.Native((n, h) => n.Call_CamMonitor_get_OverlayMode(h)));
                Assert.Equal(7u, form.Native((n, h) => n.Call_CamMonitor_get_RestoreModeTimeout(h)));
                form.Invoke(() => form.Monitor.CamMenuOptions = 5);
                Assert.Equal(5, form.Native((n, h) => n.Call_CamMonitor_get_CamMenuOptions(h)));
            }
        }

        [Fact]
        public void ConnectRaisesConnectStateAndCameraListOnTheUiThread()
        {
            var events = new List<string>();
            var threads = new List<int>();
            // Each event is kept together with the id of the thread that raised it, under one
            // lock, so the two lists stay the same length and pair up by index.
            Action<string> record = text =>
            {
                lock (events)
                {
                    events.Add(text);
                    threads.Add(Thread.CurrentThread.ManagedThreadId);
                }
            };
            using (var form = new MonitorForm(m =>
            {
                m.OnConnectStateChanged += (s, e) => record("state " + e.state);
                m.OnCamListChange += (s, e) => record("cam " + e.camId + "/" + e.action);
            }))
            {
                form.Invoke(() =>
                {
                    form.Monitor.Connect("127.0.0.1?cams=3,7", "", "", "", "/register/videoserver/SERVER/POSVIEWER");
                    return 0;
                });
                // WaitUntil polls every 50 ms for up to 10 seconds; on failure, the message lists
                // the events received so far.
                Assert.True(Paths.WaitUntil(() => { lock (events) return events.Count == 4; }, 10000), string.Join(";", events));
                lock (events)
                {
                    // Compared without order: Mono's X11 queue, when it grows while X events arrive,
                    // may run BeginInvoke calls out of the order they were made.
                    Assert.Equal(new[] { "cam -1/0", "cam 3/1", "cam 7/1", "state 1" }, events.OrderBy(e => e, StringComparer.Ordinal));
                    Assert.All(threads, id => Assert.Equal(form.UiThreadId, id));
                }
                Assert.Equal(1, form.Invoke(() => form.Monitor.IsConnected()));
                // Only the part of the connect string before '?' is expected back as the address.
                Assert.Equal("127.0.0.1", form.Invoke(() => form.Monitor.GetCurIp()));
            }
        }

        /// <summary>
        /// A lost connection (state 2, reported by the native side's thread) is passed on on the
        /// UI thread, and the control is left unconnected.
        /// </summary>
        [Fact]
        public void ConnectionLostIsRaisedOnTheUiThread()
        {
            // Zero marks that state 2 has not arrived yet; managed thread ids start at 1, so a
            // real id is never 0.
            int thread = 0;
            using (var form = new MonitorForm(m => m.OnConnectStateChanged += (s, e) =>
            {
                if (e.state == 2)
                    thread = Thread.CurrentThread.ManagedThreadId;
            }))
            {
                form.Invoke(() =>
                {
                    form.Monitor.Connect("127.0.0.1?cams=3&lost", "", "", "", "");
                    return 0;
                });
                Assert.True(Paths.WaitUntil(() => thread != 0, 10000), "no connect state 2");
                Assert.Equal(form.UiThreadId, thread);
                // After the loss, IsConnected must report 0 again, not the 1 seen after a normal
                // connect.
                Assert.Equal(0, form.Invoke(() => form.Monitor.IsConnected()));
            }
        }

        [Fact]
        public void ClosingTheFormRaisesHandleDestroyed()
        {
            bool destroyed = false;
            // The using block is empty on purpose: Dispose closes the form and joins its thread,
            // so the handler has run by the time destroyed is checked below.
            using (var form = new MonitorForm(m => m.HandleDestroyed += (s, e) => destroyed = true))
            {
            }
            Assert.True(destroyed);
        }

        [Fact]
        public void ShowCamAndDoReactMonitorReachTheNativeSide()
        {
            // A fresh name for each run keeps runs from reading each other's export file.
            string bmp = Path.Combine(Path.GetTempPath(), "cammonitor-test-" + Guid.NewGuid().ToString("N") + ".bmp");
            bool listed = false;
            using (var form = new MonitorForm(m => m.OnCamListChange += (s, e) => listed |= e.camId == -1))
            {
                try
                {
                    form.Invoke(() =>
                    {
                        form.Monitor.Connect("127.0.0.1?cams=3,7", "", "", "", "");
                        return 0;
                    });
                    // The export is sent only after the camera event with id -1 has arrived, the
                    // one the connect test also receives after the listed cameras.
                    Assert.True(Paths.WaitUntil(() => listed, 10000));
                    Assert.Equal(1, form.Invoke(() => form.Monitor.ShowCam(7, 0, 1)));
                    Assert.Equal("7", form.Invoke(() => form.Monitor.GetLayout()));

                    int done = form.Invoke(() => form.Monitor.DoReactMonitor("MONITOR||EXPORT_FRAME|cam<7>,file<" + bmp + ">"));
                    Assert.Equal(1, done);
                    byte[] file = File.ReadAllBytes(bmp);
                    var size = form.Invoke(() => form.Monitor.Size);
                    Assert.Equal("BM", Encoding.ASCII.GetString(file, 0, 2));
                    // In a BMP file, the two bytes at offset 0 are "BM", and the width and height
                    // are 32-bit little-endian integers at offsets 18 and 22; for a 320x240
                    // control these read 320 and 240.
                    Assert.Equal(size.Width, BitConverter.ToInt32(file, 18));
                    Assert.Equal(size.Height, BitConverter.ToInt32(file, 22));
                }
                finally
                {
                    // File.Delete does not throw when the file is missing, so this cleanup also
                    // works when the export failed.
                    File.Delete(bmp);
                }
            }
        }

        [Fact]
        public void WithoutTheNativeLibraryARecreatedHandleGetsADesignObject()
        {
            string modules = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modules64");
            Exception failure = null;
            // Application.ThreadException receives exceptions that the UI thread's message loop
            // does not handle, so a failure there is recorded for the Assert.Null below instead of
            // ending the run.
            ThreadExceptionEventHandler record = (s, e) => failure = e.Exception;
            // The folder is hidden before the form is created, so the first handle of the control
            // finds no library either; the finally block renames it back even when an assertion
            // fails, which later tests need.
            Directory.Move(modules, modules + ".hidden");
            Application.ThreadException += record;
            try
            {
                using (var form = new MonitorForm(m => { }))
                {
                    form.Invoke(() =>
                    {
                        form.Monitor.Recreate();
                        return 0;
                    });
                    Assert.Null(failure);
                    // 0 means the control kept its design object instead of loading a native one.
                    Assert.Equal(0L, form.Invoke(() => form.Monitor.LoadedVersion));
                }
            }
            finally
            {
                Application.ThreadException -= record;
                Directory.Move(modules + ".hidden", modules);
            }
        }

        /// <summary>
        /// The example program, run as the README says; without Modules64 no native library loads
        /// and the control keeps its design object instead of failing.
        /// </summary>
        [Theory]
        [InlineData(true, "connect state: 1\ncamera: 2\ncamera: 5\ncamera list complete\nconnected: 1, address: 127.0.0.1\n")]
        [InlineData(false, "connected: 0, address: \n")]
        public async Task ExampleShowsTheControlConnectedWithTheReportedCameras(bool withNativeLibrary, string expected)
        {
            string folder = Path.Combine(Path.GetTempPath(), "cammonitor-example-" + Guid.NewGuid().ToString("N"));
            string output = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(folder);
            try
            {
                // Only these files are copied, so the example runs with nothing else from the test
                // output; the native library is added below only in the first case.
                foreach (var name in new[] { "CamMonitorExample.exe", "CamMonitorNativeLibrary.dll", "CamMonitorNativeLibrary.dll.config", "libkernel32.so" })
                    File.Copy(Path.Combine(output, name), Path.Combine(folder, name));
                if (withNativeLibrary)
                {
                    Directory.CreateDirectory(Path.Combine(folder, "Modules64"));
                    File.Copy(Path.Combine(output, "Modules64", "CamMonitorNative_x64.dll"), Path.Combine(folder, "Modules64", "CamMonitorNative_x64.dll"));
                }
                // The quotes keep the address as a single argument of the example program.
                var info = new ProcessStartInfo("mono", "CamMonitorExample.exe \"127.0.0.1?cams=2,5\"")
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                // MONO_IOMAP=all lets Mono resolve file paths written with backslashes or in a
                // different letter case.
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (var process = Process.Start(info))
                {
                    // Both streams are read asynchronously before waiting, so the child never
                    // blocks on a full output pipe while the test waits for it to exit.
                    var stdout = process.StandardOutput.ReadToEndAsync();
                    var stderr = process.StandardError.ReadToEndAsync();
                    // A run that takes more than 40 seconds is killed; the following wait of up to
                    // 5 seconds lets the kill finish, and the exit check below then fails with
                    // everything the program wrote.
                    if (!process.WaitForExit(40000))
                        process.Kill();
                    process.WaitForExit(5000);
                    string text = await stdout, errors = await stderr;
                    Assert.True(process.HasExited && process.ExitCode == 0, text + errors);
                    // Carriage returns are removed, so output with CRLF line ends still matches
                    // the expected text.
                    Assert.Equal(expected, text.Replace("\r", ""));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
