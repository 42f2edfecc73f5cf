/*
 * Runs one POS client panel. It opens a remote connection to each chosen POS viewer and sends
 * every checked viewer the report query picked in the report combo, with the grid parameters and
 * the date range filled in. It then fills a virtual master list and a detail grid from the
 * RESULT_SQL_QUERY, SEND_ROWS/END_SEND_ROWS and RESULT_SQL_QUERY_DETAIL replies. Reply handlers
 * run on the client's callback thread and make their control updates through BeginInvoke;
 * dictionaries keyed by viewer id carry each query's state from request to row download to the
 * list's RetrieveVirtualItem. Double-clicking a receipt finds its time and camera and calls
 * goVideo, which goes through connectAndExecute to connect the camera monitor to a server or
 * archive and play once the camera list arrives, with a watchdog timer retrying. Report
 * definitions come from the parent's setup event, which must fire before a search, because it
 * fills _posQuerys and records the layout that SwapViewMasterAndDetail later swaps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Iidk;
using DRAREREX.Misc;
using Newtonsoft.Json;
using Posviewer.Common;
using Posviewer.Properties;

namespace Posviewer
{
    public partial class PosClientForm : Form
    {
        /// <summary>
        /// Owning main form; the constructor subscribes additionalProcessSetup to its SetupEvent,
        /// which is how report definitions reach this panel.
        /// </summary>
        protected PosMainForm _parentForm;
        /// <summary>
        /// One remote client per viewer id, each with that id in its Tag so the connect, disconnect
        /// and message handlers can map a callback back to a list row; Connect disposes and
        /// rebuilds the whole set.
        /// </summary>
        private readonly Dictionary<string, Client> _connections = new Dictionary<string, Client>();
        /// <summary>
        /// Last title message per title_id, in the MONITOR form built by SetTitleParams; showCam
        /// and goVideo replay every entry into the camera monitor after a camera switch, always
        /// under a lock on the dictionary.
        /// </summary>
        private readonly Dictionary<string, string> _titleParams = new Dictionary<string, string>();
        /// <summary>
        /// Four blank strings added after the name of every viewer row, so that subitems 1 to 3
        /// (state, status, total) exist before updatePosState writes into them by index.
        /// </summary>
        private readonly string[] _listViewerSubitemsDefault = new string[] { "", "", "", "" };
        /// <summary>
        /// Non-child report definitions keyed by their position among enabled reports ("0", "1",
        /// ...), which is also their index in the report combo, so SelectedIndex.ToString() finds
        /// the chosen query.
        /// </summary>
        private readonly Dictionary<string, PosQuery> _posQuerys = new Dictionary<string, PosQuery>();
        /// <summary>
        /// Child (detail) queries keyed by report name; a master query's ChildQueryName picks one
        /// of these on double click.
        /// </summary>
        private readonly Dictionary<string, string> _posChildQuery = new Dictionary<string, string>();
        /// <summary>
        /// Downloaded master rows per viewer id, appended in batches by processingGetRowsResult and
        /// served by index to the virtual master list.
        /// </summary>
        private readonly Dictionary<string, List<ListViewItem>> _answerPos = new Dictionary<string, List<ListViewItem>>();
        /// <summary>
        /// Per-viewer totals for the master query: AllCount from record_count and CurrentDonwload
        /// as the rows received so far; accessed under a lock on the dictionary.
        /// </summary>
        private readonly Dictionary<string, CountReceipts> _countReceipts = new Dictionary<string, CountReceipts>();
        /// <summary>
        /// Per-viewer record counts for detail results; updatePosState shows these instead of the
        /// master counts while _resultOnlyDetail is set.
        /// </summary>
        private readonly Dictionary<string, CountReceipts> _countReceiptsDetail = new Dictionary<string, CountReceipts>();
        /// <summary>
        /// Latest master result message per viewer; it supplies the column list for
        /// setFieldListViewMaster and the first key when AddMasterTitle gets no viewer id.
        /// </summary>
        private readonly Dictionary<string, Msg> _resultSqlQuery = new Dictionary<string, Msg>();
        /// <summary>
        /// Latest detail result message per viewer; processingDetailResult and
        /// GetReportDetailResult read rows and field types from it.
        /// </summary>
        private readonly Dictionary<string, Msg> _resultSqlQueryDetail = new Dictionary<string, Msg>();
        /// <summary>
        /// Every known viewer by id, filled by AddViewer; CreateRemoteClient, selectViewer and
        /// SetSenderParamMsg look viewers up here.
        /// </summary>
        public readonly Dictionary<string, PosViewer> _viewers = new Dictionary<string, PosViewer>();
        /// <summary>
        /// Camera name and address by camera id; connectAndExecute connects to this address unless
        /// an archive is chosen.
        /// </summary>
        public readonly Dictionary<string, Camera> _camerasToIp = new Dictionary<string, Camera>();
        /// <summary>
        /// Archives by id, each with the cameras it records; connectAndExecute searches them in
        /// archive mode.
        /// </summary>
        private readonly Dictionary<string, Arch> _archs = new Dictionary<string, Arch>();
        /// <summary>
        /// Viewers connected by the last Connect, sorted by numeric id so their order matches the
        /// rows of _listViewViewer; listViewViewer_MouseDoubleClick indexes this list with a row
        /// index.
        /// </summary>
        protected List<PosViewer> _usedViewers = new List<PosViewer>();
        /// <summary>
        /// 100 ms UI timer that steps the busy icon of each busy viewer row in timer_Tick.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        private string _currentTitles = string.Empty;
        public string Id { get; private set; }
        public string Login { get; set; }
        public string Pwd { get; set; }
        public string ArchPwd { get; set; }
        public string AccessToken { get; set; }
        /// <summary>
        /// Width shares of the four viewer-list columns; they add up to 1, so at a client width of
        /// 400 the columns get 108, 108, 108 and 76 pixels.
        /// </summary>
        public double[] _listViewViewersColumnsRatio { get { return new double[] { 0.27d, 0.27d, 0.27d, 0.19d }; } }
        /// <summary>
        /// Width shares of the master list columns, used only while the list has exactly four
        /// columns; at 400 pixels this gives 80, 80, 80 and 160.
        /// </summary>
        public double[] _listViewMasterColumnsRatio { get { return new double[] { 0.2d, 0.2d, 0.2d, 0.4d }; } }
        private IntPtr _handle;
        public string SelectedViewer { get; set; }
        /// <summary>
        /// Raised from goVideo with a GO_VIDEO message carrying camera, date and time.
        /// </summary>
        public event EventHandler<MsgArgs> OnMessage;
        #region video
        /// <summary>
        /// Whether the last camera connection was made for live video; null until the first
        /// connect, and in archive mode any change of this value forces a reconnect.
        /// </summary>
        private bool? _lastLiveVideoMode;
        /// <summary>
        /// Action waiting for the camera list of a new connection; camMonitor_OnCamListChange takes
        /// it, clears it and runs it once.
        /// </summary>
        private Action _actionAfterConnect;
        /// <summary>
        /// How long connectAndExecute waits for the camera list before the watchdog retries the
        /// connection.
        /// </summary>
        private const int CAM_LIST_WAIT_MS = 5000;
        /// <summary>
        /// Number of retries the watchdog makes after the first attempt before giving up.
        /// </summary>
        private const int MAX_RECONNECTS = 2;
        private readonly System.Windows.Forms.Timer _connectWatchdog = new System.Windows.Forms.Timer();
        /// <summary>
        /// Guards the rebuild of the master list columns in setFieldListViewMaster.
        /// </summary>
        private readonly object _listViewLock = new object();
        /// <summary>
        /// Set when the camera monitor reports a camId of -1; until then an existing connection to
        /// the same address is not reused and is opened again.
        /// </summary>
        private bool _camListReceived;
        /// <summary>
        /// Set by connection states 2 and 3 and by a forced reconnect; the next reconnect then
        /// recreates the native monitor before connecting.
        /// </summary>
        private bool _camMonitorBroken;
        /// <summary>
        /// Closure that repeats the last connectAndExecute with forceReconnect; the watchdog tick
        /// consumes it once, and stopConnectWatchdog drops it.
        /// </summary>
        private Action _connectRetry;
        /// <summary>
        /// Retries made for the current connection; a connect started by the user sets it back to
        /// zero, retries increase it.
        /// </summary>
        private int _reconnectCount;

        /// <summary>Включает двойную буферизацию элемента управления.</summary>
        private static void setDoubleBuffer(Control control)
        {
            // DoubleBuffered is a protected property of Control, so it is set through reflection
            // with NonPublic instance binding to reduce flicker on list and grid redraws.
            control.GetType().InvokeMember("DoubleBuffered",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null,
                control, new object[] { true });
        }
        /// <summary>
        /// Snapshot of a control's parent and layout, so the master list and detail grid can be
        /// moved into each other's places and back.
        /// </summary>
        private sealed class ControlState
        {
            public Control Parent { get; set; }
            public Rectangle Bounds { get; set; }
            public DockStyle Dock { get; set; }
            public AnchorStyles Anchor { get; set; }
            public Point Location { get; set; }
            public Size Size { get; set; }
            public int TabIndex { get; set; }
        }
        /// <summary>
        /// Captured once by remeberControls; SwapViewMasterAndDetail always restores to these
        /// designer-time positions.
        /// </summary>
        private ControlState _originalListViewState;
        private ControlState _originalGridViewState;
        #endregion
        /// <summary>
        /// True when a detail result arrives while the master list is empty; the detail grid then
        /// takes the master list's place and counts come from _countReceiptsDetail.
        /// </summary>
        private bool _resultOnlyDetail;
        public bool IsSettingsLoaded = false;
        /// <summary>
        /// Busy icons use indexes 2 to 10 of _imageList1; index 0 is the disconnected icon and 1
        /// the connected icon, reached as START_WAIT_INDEX - 2 and - 1.
        /// </summary>
        private const int START_WAIT_INDEX = 2;
        private const int STOP_WAIT_INDEX = 10;
        /// <summary>
        /// Set by a double click on the viewer list so listViewViewer_ItemCheck can undo the check
        /// toggle that the double click would cause.
        /// </summary>
        private bool m_ByDoubleClick;
        /// <summary>
        /// Width-to-height ratio used by alignCamMonitor to fit the video inside the camera panel.
        /// </summary>
        private double _aspectRatio;
        /// <summary>
        /// Frame of _imageListWait shown next by timerAnimation_Tick.
        /// </summary>
        private int _currentAnimationStep;
        private string mCurrentCamera = string.Empty;
        /// <summary>
        /// Time of the last video frame, updated on the UI thread from OnVideoFrame.
        /// </summary>
        public DateTime _currentVideoFrameDate = DateTime.Now;
        /// <summary>
        /// Whether ResizeElements has already moved the layout down for the parameter grid, so the
        /// shift is applied and undone only once.
        /// </summary>
        private bool _openQueryParamPanel { get; set; }
        public SourceVideoMode VideoMode { get; set; }
        /// <summary>
        /// Builds the panel for one client id; the steps below depend on the order of
        /// SetRequiredData, handle creation and loadLocalization.
        /// </summary>
        public PosClientForm(PosMainForm parentForm, String id)
        {
            InitializeComponent();
            // Creates the list columns before loadLocalization sets their captions by index.
            SetRequiredData();

            _parentForm = parentForm;
            _parentForm.SetupEvent += new PosMainForm.SetupHandler(additionalProcessSetup);
            _dataGridViewQueryParam.Visible = false;

            Id = id;
            ShowInTaskbar = false;
            // Reading Handle creates the window handle now, so BeginInvoke calls from client
            // callbacks work even before the form is shown.
            _handle = Handle;
            _timer.Interval = 100;
            _timer.Tick += new EventHandler(timer_Tick);
            _timer.Enabled = true;

            // Drops the master columns made by SetRequiredData; setFieldListViewMaster rebuilds
            // them from the field list of each query result.
            _listViewMasterViewer.Columns.Clear();

            setDoubleBuffer(_listViewViewer);
            setDoubleBuffer(_listViewMasterViewer);
            setDoubleBuffer(_dataGridViewDetail);
            setDoubleBuffer(_tabControl);
            setDoubleBuffer(_tabPageTitlePrivate);

            BackColor = OemInfoNativeLibrary.OemInfo.Get_Oem_Client_Interface_Form_Color();

            foreach (var splitter in new[] { _splitContainer1, _splitContainer2, _splitContainer3 })
            {
                splitter.Panel1.BackColor = BackColor;
                splitter.Panel2.BackColor = BackColor;
            }

            // The results tab stays hidden until a search is started or a viewer is selected.
            showPrivateTab(false);
            DateTime dateNow = DateTime.Now;
            DateTime dateFrom = dateNow.AddDays(-7);
            // Default range starts at 23:59:59 seven days back: if today is day 10, it runs from
            // day 3 at 23:59:59 to day 10 at 23:59:59, the date and time pickers sharing each
            // value.
            dateFrom = new DateTime(dateFrom.Year, dateFrom.Month, dateFrom.Day, 23, 59, 59);

            DateTime dateTo = new DateTime(dateNow.Year, dateNow.Month, dateNow.Day, 23, 59, 59);
            _dateFrom.Value = dateFrom;
            _timeFrom.Value = dateFrom;
            _dateTo.Value = dateTo;
            _timeTo.Value = dateTo;

            SelectedViewer = string.Empty;

            //разрешаем всю доп информацию
            int value = _camMonitor.CamMenuOptions;
            // Adds seven menu option bits to the ones the monitor already has, keeping the
            // existing bits.
            value |= 0x1 | 0x2 | 0x4 | 0x8 | 0x10 | 0x20 | 0x40;
            _camMonitor.CamMenuOptions = value;

            _camMonitor.OnCameraSetup += new CamMonitorNativeLibrary._DCamMonitorEvents_OnCameraSetupEventHandler(camMonitor_OnCameraSetup);
            _camMonitor.OnChangeCamInfo += new CamMonitorNativeLibrary._DCamMonitorEvents_OnGotCamInfoEventHandler(camMonitor_OnChangeCamInfo);
            _camMonitor.OnConnectStateChanged += new CamMonitorNativeLibrary._DCamMonitorEvents_OnConnectStateChangedEventHandler(camMonitor_OnConnectStateChanged);

            // If no camera list arrives within CAM_LIST_WAIT_MS of a connect, connectWatchdog_Tick
            // retries.
            _connectWatchdog.Interval = CAM_LIST_WAIT_MS;
            _connectWatchdog.Tick += connectWatchdog_Tick;

            Login = string.Empty;
            Pwd = string.Empty;
            ArchPwd = string.Empty;
            // The report combo asks this form for an icon per item index, so _posQuerys must hold
            // a key for every combo index.
            _comboQueryReports.OnGetImageByIndex = GetImageByIndex;
            setButtonPrintImage();
            loadLocalization();
        }

        /// <summary>
        /// Records the original parent and layout of the master list and detail grid; each snapshot
        /// is taken only while it is null, so later calls never overwrite the designer layout with
        /// a swapped one.
        /// </summary>
        private void remeberControls()
        {
            if (_originalListViewState == null)
                _originalListViewState = new ControlState
                {
                    Parent = _listViewMasterViewer.Parent,
                    Bounds = _listViewMasterViewer.Bounds,
                    Dock = _listViewMasterViewer.Dock,
                    Anchor = _listViewMasterViewer.Anchor,
                    Location = _listViewMasterViewer.Location,
                    Size = _listViewMasterViewer.Size,
                    TabIndex = _listViewMasterViewer.TabIndex
                };

            if (_originalGridViewState == null)
                _originalGridViewState = new ControlState
                {
                    Parent = _dataGridViewDetail.Parent,
                    Bounds = _dataGridViewDetail.Bounds,
                    Dock = _dataGridViewDetail.Dock,
                    Anchor = _dataGridViewDetail.Anchor,
                    Location = _dataGridViewDetail.Location,
                    Size = _dataGridViewDetail.Size,
                    TabIndex = _dataGridViewDetail.TabIndex
                };
        }
        /// <summary>
        /// With positionDefault true, puts both controls back in their own places; with false,
        /// swaps them only when _resultOnlyDetail is set. It needs remeberControls to have run
        /// first, and it runs later on the UI thread through BeginInvoke.
        /// </summary>
        public void SwapViewMasterAndDetail(bool positionDefault)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                if (!positionDefault)
                {
                    if (_resultOnlyDetail)
                    {
                        // Both controls leave their parents before either is re-added, so each can
                        // move into the other's container.
                        _originalListViewState.Parent.Controls.Remove(_listViewMasterViewer);
                        _originalGridViewState.Parent.Controls.Remove(_dataGridViewDetail);

                        _listViewMasterViewer.Bounds = _originalGridViewState.Bounds;
                        _listViewMasterViewer.Dock = _originalGridViewState.Dock;
                        _listViewMasterViewer.Anchor = _originalGridViewState.Anchor;
                        _listViewMasterViewer.Location = _originalGridViewState.Location;
                        _listViewMasterViewer.Size = _originalGridViewState.Size;
                        _listViewMasterViewer.TabIndex = _originalGridViewState.TabIndex;

                        _dataGridViewDetail.Bounds = _originalListViewState.Bounds;
                        _dataGridViewDetail.Dock = _originalListViewState.Dock;
                        _dataGridViewDetail.Anchor = _originalListViewState.Anchor;
                        _dataGridViewDetail.Location = _originalListViewState.Location;
                        _dataGridViewDetail.Size = _originalListViewState.Size;
                        _dataGridViewDetail.TabIndex = _originalListViewState.TabIndex;

                        _originalListViewState.Parent.Controls.Add(_dataGridViewDetail);
                        _originalGridViewState.Parent.Controls.Add(_listViewMasterViewer);

                        // Child index 0 puts each control at the front of the z-order, so a
                        // Fill-docked control is laid out last and takes the space left by
                        // top-docked siblings such as _panel1.
                        _originalListViewState.Parent.Controls.SetChildIndex(_dataGridViewDetail, 0);
                        _originalGridViewState.Parent.Controls.SetChildIndex(_listViewMasterViewer, 0);
                    }
                }
                else
                {
                    _originalListViewState.Parent.Controls.Remove(_dataGridViewDetail);
                    _originalGridViewState.Parent.Controls.Remove(_listViewMasterViewer);

                    _listViewMasterViewer.Bounds = _originalListViewState.Bounds;
                    _listViewMasterViewer.Dock = _originalListViewState.Dock;
                    _listViewMasterViewer.Anchor = _originalListViewState.Anchor;
                    _listViewMasterViewer.Location = _originalListViewState.Location;
                    _listViewMasterViewer.Size = _originalListViewState.Size;
                    _listViewMasterViewer.TabIndex = _originalListViewState.TabIndex;

                    _dataGridViewDetail.Bounds = _originalGridViewState.Bounds;
                    _dataGridViewDetail.Dock = _originalGridViewState.Dock;
                    _dataGridViewDetail.Anchor = _originalGridViewState.Anchor;
                    _dataGridViewDetail.Location = _originalGridViewState.Location;
                    _dataGridViewDetail.Size = _originalGridViewState.Size;
                    _dataGridViewDetail.TabIndex = _originalGridViewState.TabIndex;

                    // Re-adds each control to its own recorded parent; this branch runs whatever
                    // the current layout is, so after any search the default layout returns.
                    _originalListViewState.Parent.Controls.Add(_listViewMasterViewer);
                    _originalGridViewState.Parent.Controls.Add(_dataGridViewDetail);

                    _originalListViewState.Parent.Controls.SetChildIndex(_listViewMasterViewer, 0);
                    _originalGridViewState.Parent.Controls.SetChildIndex(_dataGridViewDetail, 0);
                }

                _listViewMasterViewer.Refresh();
                _dataGridViewDetail.Refresh();
            }));
        }

        /// <summary>
        /// Fills the title combo with the titles of every connected viewer and selects the first
        /// one, if any viewer has titles.
        /// </summary>
        public void AdditionalActionViewer()
        {
            if (_usedViewers.Count > 0)
            {
                var allTitles = _usedViewers.SelectMany(sm => sm.Titles).ToArray();
                if (allTitles.Count() > 0)
                {
                    setCurrentPosTitle(allTitles, allTitles.First());
                }
            }
        }

        /// <summary>
        /// Returns the camera of the viewer's first title and also rebinds the title combo to that
        /// viewer's titles; with no titles it returns an empty string and leaves the combo as it
        /// was.
        /// </summary>
        public string GetCurrentCameraId(string viewerId)
        {
            if (_viewers[viewerId].Titles.Count > 0)
            {
                var titles = _viewers[viewerId].Titles.ToArray();
                var title = titles.First();
                var res = title.CamId;
                setCurrentPosTitle(titles, title);
                return res;
            }

            return string.Empty;
        }
        /// <summary>
        /// Builds the EXECUTE_SQL message for one viewer from the report selected in the combo and
        /// the rows of the parameter grid, and returns it as text.
        /// </summary>
        public string GetReceiptMessage(string viewerId, DateTime dateFrom, DateTime dateTo)
        {
            int index = _comboQueryReports.SelectedIndex;
            string query = _posQuerys[index.ToString()].QrQuery;
            var replaceContent = new List<ReplaceData>();
            foreach (DataGridViewRow item in _dataGridViewQueryParam.Rows)
            {
                // Grid row i maps to the parameter param{i}_name, so the row order must match the
                // order of the report's parameter definitions.
                string name = _posQuerys[index.ToString()].GetQueryParam(string.Format("param{0}_name", item.Index));
                string key = string.Format(":{0}", name);
                string def = _posQuerys[index.ToString()].GetQueryParam(string.Format("param{0}_def", item.Index));
                // An empty cell falls back to the parameter's default; for a parameter named shop
                // with cell value 5, every ":shop" in the SQL becomes "5".
                string value = string.Format("{0}", item.Cells[1].Value != null ? item.Cells[1].Value.ToString() : def);
                replaceContent.Add(new ReplaceData { param = key, value = value });
            }
            // %objid% is replaced last, after all grid parameters, with the viewer id.
            replaceContent.Add(new ReplaceData { param = "%objid%", value = viewerId });
            // Replacements run one after another as plain text replacement, so later ones also see
            // text inserted by earlier ones.
            query = ReplaceSqlParam(query, replaceContent.ToArray());

            // Viewer ids are parsed as integers for the message header, so a non-numeric id makes
            // int.Parse throw here.
            Msg msg = new Msg("POSVIEWER", int.Parse(viewerId), "EXECUTE_SQL");
            // The SQL text travels hex-encoded by strToHex, which reads its bytes in
            // Encoding.Default.
            msg.SetParam("sql", strToHex(query));
            // Both range ends use the format from GetIsoFormat, day-month-year with milliseconds.
            msg.SetParam("from_date", dateFrom.ToString(GetIsoFormat()));
            msg.SetParam("to_date", dateTo.ToString(GetIsoFormat()));
            msg.SetParam("objid", viewerId);
            SetSenderParamMsg(msg, viewerId);

            return msg.ToString();
        }
        /// <summary>
        /// Routes a reply from a viewer's client by action; called on the client's callback thread,
        /// so control updates go through BeginInvoke or through updatePosState.
        /// </summary>
        public void RemoteClientMessage(Msg msg, string id)
        {
            if (msg.Action == "RESULT_SQL_QUERY")
            {
                // A master result ends detail-only mode, so later counts come from _countReceipts
                // again.
                _resultOnlyDetail = false;
                int count = msg.GetParamAsInt32("record_count");
                lock (_resultSqlQuery) { _resultSqlQuery[id] = msg; }
                // Counts start over for this viewer: the total from record_count, zero rows
                // downloaded.
                lock (_countReceipts) { _countReceipts[id] = new CountReceipts { AllCount = count, CurrentDonwload = 0 }; }
                // With records, asks for rows 0 to count-1, whose batches come back as SEND_ROWS;
                // with none, only the column headers are rebuilt.
                if (count > 0)
                    getRows(id, count);
                else
                    BeginInvoke((MethodInvoker)(() => setFieldListViewMaster(id)));
                // Sets the row back to connected and OK, which also stops its busy icon and
                // refreshes the search button.
                updatePosState(_connections[id], PosState.Connected, PosStatus.Ok, PosMainForm.Localization.PosStatusOk, PosMainForm.Localization.PosStateConnected);
                SwapViewMasterAndDetail(true);

                // чистим детали при получении запрошенных данных
                BeginInvoke((MethodInvoker)(() =>
                {
                    lock (_dataGridViewDetail)
                    {
                        _dataGridViewDetail.Columns.Clear();
                        _dataGridViewDetail.Rows.Clear();
                    }
                }));
            }
            else if (msg.Action == "RESULT_SQL_QUERY_DETAIL")
            {
                // Runs entirely on the UI thread, because it reads the master list's item count.
                BeginInvoke((MethodInvoker)(() =>
                {
                    // A detail reply with an empty master list means detail-only mode, so the
                    // detail grid is swapped into the master's place below.
                    _resultOnlyDetail = _listViewMasterViewer.Items.Count == 0;
                    int count = msg.GetParamAsInt32("record_count");
                    lock (_resultSqlQueryDetail) { _resultSqlQueryDetail[id] = msg; }
                    lock (_countReceiptsDetail) { _countReceiptsDetail[id] = new CountReceipts { AllCount = count, CurrentDonwload = 0 }; }
                    processingDetailResult(id);
                    updatePosState(_connections[id], PosState.Connected, PosStatus.Ok, PosMainForm.Localization.PosStatusOk, PosMainForm.Localization.PosStateConnected);
                    SwapViewMasterAndDetail(false);

                    if (_resultOnlyDetail)
                    {
                        var pos = getPosViewerById(id);
                        if (pos != null)
                        {
                            // Tab caption is the viewer name with the detail record count, for
                            // example "Shop 1 [12]".
                            _tabPageTitlePrivate.Text = string.Format("{0} [{1}]", pos.BaseParams.Name, count);
                        }
                    }
                }));
            }
            else if (msg.Action == "SEND_ROWS" || msg.Action == "END_SEND_ROWS")
            {
                // Both batch actions go through the same handler; END_SEND_ROWS is handled like
                // any other batch.
                processingGetRowsResult(msg, id);
            }
            else if (msg.Action == "ERROR")
            {
                // Error replies keep the viewer connected but show the description in red in the
                // status column, where a click opens it in a message box.
                var text = string.Format("{0}:{1}", PosMainForm.Localization.PosStatusError, msg.GetParam("description"));
                PosMainForm.Logging.Debug(text);
                updatePosState(_connections[id], PosState.Connected, PosStatus.Error, text, PosMainForm.Localization.PosStateConnected);
            }
        }
        /// <summary>
        /// Sets the date pickers like the constructor, but with deep days back; deep 1 gives
        /// yesterday at 23:59:59 to today at 23:59:59.
        /// </summary>
        public void UpdateTimeSearchDeep(int deep)
        {
            var dateNow = DateTime.Now;
            var dateFrom = dateNow.AddDays(-deep);
            dateFrom = new DateTime(dateFrom.Year, dateFrom.Month, dateFrom.Day, 23, 59, 59);
            var dateTo = new DateTime(dateNow.Year, dateNow.Month, dateNow.Day, 23, 59, 59);
            _dateFrom.Value = dateFrom;
            _timeFrom.Value = dateFrom;
            _dateTo.Value = dateTo;
            _timeTo.Value = dateTo;
        }
        private void SetRequiredData()
        {
            createListViewColumn(_listViewViewer, PosConstants.COUNT_COLUMN_LIST_VIEW_VIEWER);
            createListViewColumn(_listViewMasterViewer, PosConstants.COUNT_COLUMN_LIST_VIEW_MASTER);
        }
        /// <summary>
        /// Supplies one row to the virtual master list. With no viewer id, it takes the first
        /// viewer in _resultSqlQuery and stores it as SelectedViewer. A missing or out-of-range row
        /// becomes a blank item with one cell per column, because the virtual list needs e.Item set
        /// on every request.
        /// </summary>
        public void AddMasterTitle(RetrieveVirtualItemEventArgs e, string viewerId)
        {
            List<ListViewItem> rows;
            if (String.IsNullOrEmpty(viewerId))
            {
                #region определения первого элемента
                var pair = _resultSqlQuery.First();
                viewerId = pair.Key;
                SelectedViewer = viewerId;
                #endregion
            }

            if (_answerPos.TryGetValue(viewerId, out rows) && e.ItemIndex >= 0 && e.ItemIndex < rows.Count)
            {
                e.Item = rows[e.ItemIndex];
                return;
            }

            ListViewItem item = new ListViewItem("");
            for (int i = 1; i < _listViewMasterViewer.Columns.Count; i++)
            {
                item.SubItems.Add("");
            }

            e.Item = item;
        }
        /// <summary>
        /// The handler detaches itself while it sets column widths, so width changes cannot call it
        /// again in the middle.
        /// </summary>
        private void listViewViewer_Resize(object sender, EventArgs e)
        {
            _listViewViewer.Resize -= listViewViewer_Resize;
            setListViewColumnsSize(_listViewViewer, _listViewViewersColumnsRatio);
            _listViewViewer.Resize += listViewViewer_Resize;
        }
        /// <summary>
        /// Sets each column to a share of the client width, rounded; with ratios 0.2/0.2/0.2/0.4
        /// and 400 pixels that is 80, 80, 80, 160. Nothing changes unless the column count equals
        /// the ratio count.
        /// </summary>
        private void setListViewColumnsSize(ListView listView, double[] ratio)
        {
            int width = listView.ClientSize.Width;

            if (listView.Columns.Count > 0 && listView.Columns.Count == ratio.Count())
            {
                for (int i = 0; i < listView.Columns.Count; i++)
                {
                    listView.Columns[i].Width = (int)Math.Round(width * ratio[i]);
                }
            }
        }
        /// <summary>
        /// Adds placeholder columns named Columns0, Columns1 and so on, to be captioned later by
        /// loadLocalization.
        /// </summary>
        private void createListViewColumn(ListView listView, int count)
        {
            for (int i = 0; i < count; i++)
            {
                listView.Columns.Add("Columns" + i);
            }
        }

        #region Implementation

        /// <summary>
        /// Without a loaded localization the designer's bracketed placeholder texts stay in place.
        /// </summary>
        private void loadLocalization()
        {
            var currentLocalization = PosMainForm.Localization;
            if (currentLocalization != null)
            {
                _listViewViewer.Columns[0].Text = currentLocalization.Pos;
                _listViewViewer.Columns[1].Text = currentLocalization.State;
                _listViewViewer.Columns[2].Text = currentLocalization.Status;
                _listViewViewer.Columns[3].Text = currentLocalization.Total;

                _labelSearchResultCaption.Text = currentLocalization.SearchResultCaption;
                _labelStringReportsList.Text = currentLocalization.ListReportsSql;
                _labelDateTimeFrom.Text = currentLocalization.DateTimeFrom;
                _labelDateTimeTo.Text = currentLocalization.DateTimeTo;
                _buttonSearch.Text = currentLocalization.SearchButton;
                _cancelButton.Text = currentLocalization.CancelButton;

                ColumnCombo.HeaderText = currentLocalization.Value;
                Column1.HeaderText = currentLocalization.Parameter;

                _checkAllToolStripMenuItem.Text = currentLocalization.CheckAll;
                _uncheckAllToolStripMenuItem.Text = currentLocalization.UncheckAll;
            }
        }

        private void setButtonPrintImage()
        {
            // The printer icon is scaled to 17x17 and set as the print button's background image.
            Bitmap src = Resources.Printer;

            var destResize = new Bitmap(src, new Size(17, 17));
            _buttonPrint.BackgroundImage = destResize;
        }

        /// <summary>
        /// Combines the date of one picker with the time of the other; milliseconds are dropped, so
        /// a search edge is always a whole second.
        /// </summary>
        private DateTime getDateTime(DateTimePicker date, DateTimePicker time)
        {
            var dateValue = date.Value;
            var timeValue = time.Value;
            return new DateTime(dateValue.Year, dateValue.Month, dateValue.Day, timeValue.Hour, timeValue.Minute, timeValue.Second);
        }

        /// <summary>
        /// Restores splitter positions and detail column widths from this client's JSON file. A
        /// missing or unreadable file lands in the catch, which instead splits the detail width
        /// 3:1; for a 420-pixel grid that is 400 pixels, 100 for column 1 and 300 for column 0.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                var text = File.ReadAllText(ConfigName);
                var userSettings = JsonConvert.DeserializeObject<UserSettings>(text);

                _splitContainer1.SplitterDistance = userSettings.Spliter1Distance;
                _splitContainer2.SplitterDistance = userSettings.Spliter2Distance;
                _splitContainer3.SplitterDistance = userSettings.Spliter3Distance;

                if (userSettings.DetailColumn_0_Width > 0) { _dataGridViewDetail.Columns[0].Width = userSettings.DetailColumn_0_Width; }
                if (userSettings.DetailColumn_1_Width > 0) { _dataGridViewDetail.Columns[1].Width = userSettings.DetailColumn_1_Width; }

                // Leaving full screen also moves the camera monitor back into the camera panel and
                // fits it there.
                FullScreen = false;
                IsSettingsLoaded = true;
            }
            catch
            {
                var width = _dataGridViewDetail.ClientRectangle.Width - 20;
                _dataGridViewDetail.Columns[1].Width = width / 4;
                _dataGridViewDetail.Columns[0].Width = width - _dataGridViewDetail.Columns[1].Width;
            }
        }

        /// <summary>
        /// Adds or removes the results tab only when its presence differs from show, so repeated
        /// calls change nothing.
        /// </summary>
        protected void showPrivateTab(bool show)
        {
            var tabIndex = _tabControl.TabPages.IndexOf(_tabPageTitlePrivate);
            if (tabIndex != -1 && !show)
            {
                _tabControl.TabPages.RemoveAt(tabIndex);
            }
            else if (tabIndex == -1 & show)
            {
                _tabControl.TabPages.Add(_tabPageTitlePrivate);
            }
        }

        /// <summary>
        /// Treats value as milliseconds since the Unix epoch in UTC; 86400000 gives midnight UTC
        /// one day after the epoch.
        /// </summary>
        private DateTime millsecondsToUtcDateTime(ulong value)
        {
            DateTime first = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            return first.AddMilliseconds(value);
        }

        /// <summary>
        /// Steps the icon of each busy viewer row through indexes 2 to 10. BusyIndex is first
        /// raised to at least 1, so a row starting at 0 shows 2; after 10 it wraps back to 2.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _listViewViewer.Items)
            {
                var instance = (PosViewer)item.Tag;
                if (instance.State == PosState.Busy)
                {
                    instance.BusyIndex = Math.Max(START_WAIT_INDEX - 1, instance.BusyIndex);
                    instance.BusyIndex++;
                    if (instance.BusyIndex > STOP_WAIT_INDEX)
                        instance.BusyIndex = START_WAIT_INDEX;

                    item.ImageIndex = instance.BusyIndex;
                }
            }
        }

        /// <summary>
        /// Replaces all connections with one per given viewer id, sorts the used viewers by numeric
        /// id, rebuilds the viewer list in that order, and fills the title combo. Ids must convert
        /// to integers for the sort.
        /// </summary>
        public void Connect(string[] viewerIds)
        {
            // Forgets the last live or archive mode, so the next archive request opens a fresh
            // camera connection.
            _lastLiveVideoMode = null;
            _usedViewers.Clear();
            _connections.Values.ToList().ForEach(o => o.Dispose());
            _connections.Clear();
            foreach (var value in viewerIds)
            {
                CreateRemoteClient(value);
            }

            _usedViewers = _usedViewers.OrderBy(o => Convert.ToInt32(o.BaseParams.Id)).ToList();

            _listViewViewer.Items.Clear();
            foreach (var item in _usedViewers)
            {
                AddItemsListView(item);
            }

            AdditionalActionViewer();
        }

        private void AddItemsListView(PosViewer viewer)
        {
            // Rows start checked with the disconnected icon until OnConnected fires; per-subitem
            // styles are enabled so updatePosState can color the state and status cells
            // separately.
            var item1 = new ListViewItem(viewer.BaseParams.Name)
            {
                Checked = true,
                ImageIndex = 0,
                Tag = viewer,
                UseItemStyleForSubItems = false
            };
            _listViewViewer.Items.Add(item1);
            item1.SubItems.AddRange(_listViewerSubitemsDefault.ToArray());
        }

        /// <summary>
        /// Creates and starts the client for one viewer, at the viewer's address on the path
        /// "pos_srv/POS" with a fresh GUID; the viewer id goes into Tag for the event handlers.
        /// </summary>
        public void CreateRemoteClient(string viewer)
        {
            Client remoteClient = new Client(Guid.NewGuid().ToString(), _viewers[viewer].BaseParams.IpAddress, "pos_srv/POS", Client.ResponceType.ResponceTypeRaw, false, false, "", "", "", false) { Tag = viewer };
            remoteClient.OnConnected += new EventHandler(remoteClient_OnConnected);
            remoteClient.OnDisconnected += new EventHandler(remoteClient_OnDisconnected);
            remoteClient.OnMessage += new EventHandler<Client.MessageEventArgs>(remoteClient_OnMessage);

            _usedViewers.Add(_viewers[viewer]);

            // The client is stored before Connect, so its connect and message callbacks can find
            // it in _connections.
            _connections[viewer] = remoteClient;

            remoteClient.Connect();
        }
        /// <summary>
        /// A SEND_CAM_TITLE message from a POSVIEWER source only renames an existing title; any
        /// other message creates or replaces the viewer entry, losing its earlier titles, and
        /// SEND_POS then loads its title ids.
        /// </summary>
        public void AddViewer(Msg msg)
        {
            var baseParams = GetBaseParams(msg);
            if (msg.Action == "SEND_CAM_TITLE" && msg.SourceType == "POSVIEWER")
            {
                updateTitleForPos(baseParams);
                return;
            }

            _viewers[baseParams.Id] = new PosViewer { BaseParams = baseParams };

            if (msg.Action == "SEND_POS")
            {
                AdditionalAddingProcess(baseParams.Id, msg);
            }
        }

        private void AdditionalAddingProcess(string id, Msg msg)
        {
            // Reads CAM_TITLE.cam_title_id.0 to .count-1; each title gets the name "Title.<id>"
            // and no camera until a SEND_CAM_TITLE message for that id fills both.
            var countTitle = msg.GetParamAsInt32("CAM_TITLE.cam_title_id.count");
            if (countTitle > 0)
            {
                List<Title> titles = new List<Title>();
                for (int i = 0; i < countTitle; i++)
                {
                    string titleId = msg.GetParam(string.Format("CAM_TITLE.cam_title_id.{0}", i));
                    titles.Add(new Title { Id = titleId, Name = "Title." + titleId });
                }
                _viewers[id].Titles = titles;
            }
        }

        private void updateTitleForPos(BaseMsgParams baseParams)
        {
            // Searches the titles of all viewers and updates only the first one with that id.
            var items = _viewers.Select(s => s.Value).SelectMany(st => st.Titles).Where(w => w.Id == baseParams.Id).ToArray();
            if (items.Length > 0)
            {
                var item = items.First();
                item.Name = baseParams.Name;
                item.CamId = baseParams.CameraId;
            }
        }

        protected BaseMsgParams GetBaseParams(Msg msg)
        {
            var ipAddress = msg.GetParam("ip_address");
            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = "127.0.0.1";
            }
            BaseMsgParams result = new BaseMsgParams()
            {
                Id = msg.GetParam("id"),
                Name = msg.GetParam("objname"),
                CameraId = msg.GetParam("parent_id"),
                IpAddress = ipAddress
            };
            return result;
        }

        public void AddCam(string cam, string name, string ip_address)
        {
            _camerasToIp[cam] = new Camera { Name = name, IpAddress = ip_address };
        }

        public void AddArch(string arch, string name, string ip_address, bool enabled, string[] cameras)
        {
            _archs[arch] = new Arch { Name = name, IpAddress = ip_address, Enabled = enabled, Cameras = cameras };
        }

        /// <summary>
        /// Marshals to the UI thread, finds the list row whose viewer id matches the client's Tag,
        /// and rewrites its state, status, icon and count cells. It ends by refreshing the search
        /// button and busy animation through setControlState.
        /// </summary>
        public void updatePosState(Client client, PosState state, PosStatus status, string statusDescription, string stateDescription = "", int busyIndex = 0)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                string id = (string)client.Tag;
                foreach (ListViewItem item in _listViewViewer.Items)
                {
                    var viewer = (PosViewer)item.Tag;
                    if (viewer.BaseParams.Id == id)
                    {
                        viewer.State = state;
                        item.SubItems[1].Text = stateDescription;
                        item.SubItems[1].Tag = state;
                        // A new Font is made on every update: underlined for a disconnected state,
                        // plain otherwise.
                        item.SubItems[1].Font = (state == PosState.Disconnected) ? new Font(item.Font, FontStyle.Underline) : new Font(item.Font, item.Font.Style);
                        item.SubItems[1].ForeColor = System.Drawing.SystemColors.WindowText;
                        item.SubItems[2].Text = statusDescription;
                        item.SubItems[2].Tag = status;
                        item.SubItems[2].Font = (status == PosStatus.Error) ? new Font(item.Font, FontStyle.Underline) : new Font(item.Font, item.Font.Style);
                        // Error and Canceled both show red, but only Error is underlined and
                        // clickable in the status column.
                        item.SubItems[2].ForeColor = status == PosStatus.Error || status == PosStatus.Canceled ? Color.Red : System.Drawing.SystemColors.WindowText;
                        if (viewer.State != PosState.Busy)
                        {
                            // Non-busy rows get icon 0 when disconnected and 1 otherwise.
                            item.ImageIndex = (state == PosState.Disconnected) ? START_WAIT_INDEX - 2 : START_WAIT_INDEX - 1;
                        }
                        else
                        {
                            // A busy row takes the caller's icon index; timer_Tick moves it on
                            // from there.
                            viewer.BusyIndex = busyIndex;
                            item.ImageIndex = busyIndex;
                        }

                        if (viewer.State != PosState.Busy)
                        {
                            lock (_countReceipts)
                            {
                                lock (_countReceiptsDetail)
                                {
                                    // In detail-only mode the total column shows detail record
                                    // counts; otherwise master totals, and 0 for viewers without a
                                    // result.
                                    var dict = _resultOnlyDetail ? _countReceiptsDetail : _countReceipts;
                                    item.SubItems[3].Text = string.Format("{0}", dict.ContainsKey(viewer.BaseParams.Id) ? dict[viewer.BaseParams.Id].AllCount : 0);
                                }
                            }
                        }
                        item.Text = viewer.BaseParams.Name;
                        break;
                    }
                }
                setControlState();
            }));
        }

        private void remoteClient_OnDisconnected(object sender, EventArgs e)
        {
            updatePosState((Client)sender, PosState.Disconnected, PosStatus.Ok, PosMainForm.Localization.ClientStatusDisconnect, PosMainForm.Localization.PosStateDisconnected);
        }

        private void remoteClient_OnConnected(object sender, EventArgs e)
        {
            updatePosState((Client)sender, PosState.Connected, PosStatus.Ok, PosMainForm.Localization.ClientStatusConnect, PosMainForm.Localization.PosStateConnected);
        }
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, an empty SelectedViewer always takes the first
        /// key of _answerPos, while a non-empty one is replaced only when it has no rows and
        /// another viewer does.
        /// </summary>
        private void recheckSelectedViewer()
        {
            List<ListViewItem> rows;

            if (string.IsNullOrEmpty(SelectedViewer) || !_answerPos.TryGetValue(SelectedViewer, out rows) && _answerPos.Count > 0)
            {
                #region определения первого элемента
                SelectedViewer = _answerPos.First().Key;
                #endregion
            }
        }
        #endregion

        #region RemoteClient Operations

        /// <summary>
        /// Turns one batch of rows into list items on the UI thread. begin_index and end_index are
        /// both inclusive, so a batch of rows 0 to 99 marks 100 rows as downloaded.
        /// </summary>
        private void processingGetRowsResult(Msg msg, string id)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                int beginIndex = msg.GetParamAsInt32("begin_index");
                int endIndex = msg.GetParamAsInt32("end_index");

                lock (_countReceipts)
                {
                    if (_countReceipts.ContainsKey(id))
                    {
                        _countReceipts[id].CurrentDonwload = endIndex + 1;
                    }
                }

                // Columns are rebuilt from the master result before parsing, because values are
                // read by column caption.
                setFieldListViewMaster(id);

                for (int rowNumber = beginIndex; rowNumber <= endIndex; rowNumber++)
                {
                    ListViewItem item = new ListViewItem();

                    TagData data = new TagData();

                    foreach (ColumnHeader column in _listViewMasterViewer.Columns)
                    {
                        // Each cell is stored under "<column caption>.<row number>" in the
                        // message.
                        var value = msg.GetParam(string.Format("{0}.{1}", column.Text, rowNumber));

                        // The ID column value is kept in the item's TagData for the child query's
                        // %value%.
                        if (column.Text == "ID") { data.check_id = value; }
                        if (FieldType.adDBTimeStamp == (FieldType)column.Tag)
                        {
                            var fraction = msg.GetParamAsInt32(string.Format("{0}.{1}", "fraction", rowNumber));
                            // Timestamp columns join the value with the row's separate fraction
                            // field and are shown in local time; the UTC-based value stays in
                            // TagData for playback.
                            data.checkDate = HelperPos.GetDateTimeWithFraction(value, fraction);
                            value = data.checkDate.ToLocalTime().ToString();
                        }
                        else if (FieldType.adNumber == (FieldType)column.Tag)
                        {
                            double number;
                            if (double.TryParse(value, out number))
                            {
                                // Numbers are rounded to three decimals, so 12.34567 shows as
                                // 12.346, printed in the current culture's format.
                                number = Math.Round(number, 3);
                                value = number.ToString();
                            }

                        }


                        // The column with display index 0 becomes the item text and the other
                        // columns follow as subitems in collection order.
                        if (column.DisplayIndex == 0)
                        {
                            item.Text = value;
                        }
                        else
                        {
                            item.SubItems.Add(value);
                        }
                    }
                    item.Tag = data;

                    lock (_answerPos)
                    {
                        List<ListViewItem> rows;
                        if (_answerPos.TryGetValue(id, out rows))
                        {
                            rows.Add(item);
                        }
                        else
                        {
                            rows = new List<ListViewItem>();
                            rows.Add(item);
                            _answerPos[id] = rows;
                        }
                    }
                }
                // After each batch the selection is checked and the viewer that answered is
                // selected, which resizes the virtual list to the rows received so far.
                recheckSelectedViewer();
                selectViewer(_usedViewers.FirstOrDefault(v => v.BaseParams?.Id == id));
            }));
        }

        /// <summary>
        /// Maps a connection id, through its client's Tag, to the viewer of the matching list row;
        /// returns null when no row has that viewer.
        /// </summary>
        private PosViewer getPosViewerById(string id)
        {
            string viewerId = (string)_connections[id].Tag;
            foreach (ListViewItem item in _listViewViewer.Items)
            {
                var posViewer = (PosViewer)item.Tag;
                if (posViewer.BaseParams.Id == viewerId)
                {
                    return posViewer;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns one text line per detail record, cell values joined by spaces in detail-grid
        /// column order and formatted as in the grid; returns an empty list when there is no id,
        /// viewer or detail result.
        /// </summary>
        public List<string> GetReportDetailResult(string id)
        {
            var res = new List<string>();
            if (!string.IsNullOrEmpty(id))
            {
                var pos = getPosViewerById(id);
                if (pos != null)
                {
                    var idStr = pos.BaseParams.Id;
                    if (_resultSqlQueryDetail.ContainsKey(idStr))
                    {
                        var msg = _resultSqlQueryDetail[idStr];
                        int count = msg.GetParamAsInt32("record_count");

                        for (int rowNumber = 0; rowNumber < count; rowNumber++)
                        {
                            string text = string.Empty;
                            foreach (DataGridViewColumn column in _dataGridViewDetail.Columns)
                            {
                                var value = msg.GetParam(string.Format("{0}.{1}", column.Name, rowNumber));

                                if (FieldType.adDBTimeStamp == (FieldType)column.Tag)
                                {
                                    var fraction = msg.GetParamAsInt32(string.Format("{0}.{1}", "fraction", rowNumber));
                                    TagData data = new TagData();
                                    data.checkDate = HelperPos.GetDateTimeWithFraction(value, fraction);
                                    value = data.checkDate.ToLocalTime().ToString();
                                }
                                else if (FieldType.adNumber == (FieldType)column.Tag)
                                {// from double to string
                                    double number;
                                    if (double.TryParse(value, out number))
                                    {
                                        number = Math.Round(number, 3);
                                        value = number.ToString();
                                    }

                                }

                                text = string.IsNullOrEmpty(text) ? value : string.Format("{0} {1}", text, value);
                            }
                            res.Add(text);
                        }
                    }
                }
            }
            return res;
        }

        private void processingDetailResult(string id)
        {
            var pos = getPosViewerById(id);
            if (pos != null)
            {
                processingDetailResult(pos);
            }
        }
        /// <summary>
        /// Rebuilds the detail grid from the viewer's stored detail message on the UI thread:
        /// columns from fields.N without the fraction field, each with its field type in Tag, then
        /// one row per record.
        /// </summary>
        private void processingDetailResult(PosViewer viewer)
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                var posName = viewer.BaseParams.Name;
                var id = viewer.BaseParams.Id;

                if (_resultSqlQueryDetail.ContainsKey(id))
                {
                    var msg = _resultSqlQueryDetail[id];
                    int countColumn = msg.GetParamAsInt32("fields.count");
                    lock (_dataGridViewDetail)
                    {
                        _dataGridViewDetail.Columns.Clear();
                        _dataGridViewDetail.Rows.Clear();

                        for (int i = 0; i < countColumn; i++)
                        {
                            var field = msg.GetParam(string.Format("fields.{0}", i));
                            if (field != "fraction")
                            {
                                _dataGridViewDetail.Columns.Add(new DataGridViewTextBoxColumn
                                {
                                    Name = field,
                                    SortMode = DataGridViewColumnSortMode.NotSortable,
                                    Tag = msg.GetParamAsInt32(string.Format("fields_types.{0}", i))
                                });
                            }
                        }

                        int count = msg.GetParamAsInt32("record_count");

                        bool actionTitleOnce = false;
                        for (int rowNumber = 0; rowNumber < count; rowNumber++)
                        {
                            int rowIndex = _dataGridViewDetail.Rows.Add();
                            var row = _dataGridViewDetail.Rows[rowIndex];
                            var text = string.Empty;
                            foreach (DataGridViewColumn column in _dataGridViewDetail.Columns)
                            {
                                var value = msg.GetParam(string.Format("{0}.{1}", column.Name, rowNumber));

                                if (FieldType.adDBTimeStamp == (FieldType)column.Tag)
                                {
                                    var fraction = msg.GetParamAsInt32(string.Format("{0}.{1}", "fraction", rowNumber));
                                    TagData data = new TagData();
                                    data.checkDate = HelperPos.GetDateTimeWithFraction(value, fraction);
                                    // The row keeps its receipt time in Tag for double-click
                                    // playback; with several timestamp columns the last one wins.
                                    row.Tag = data;
                                    // The timestamp text is also kept for the caption built below.
                                    value = text = data.checkDate.ToLocalTime().ToString();
                                }
                                else if (FieldType.adNumber == (FieldType)column.Tag)
                                {// from double to string
                                    double number;
                                    if (double.TryParse(value, out number))
                                    {
                                        number = Math.Round(number, 3);
                                        value = number.ToString();
                                    }

                                }

                                row.Cells[column.Name].Value = value;
                            }
                            // The caption is set from the first record only. With template "POS
                            // receipt" and name "A1", the name is inserted after the first space,
                            // giving "POS  'A1' receipt" followed by the first record's timestamp
                            // text.
                            if (!actionTitleOnce)
                            {
                                var titleTemplate = PosMainForm.Localization.PosCaption;
                                int rePosIndex = titleTemplate.IndexOf(' ');
                                if (rePosIndex != -1 && posName.Length != 0)
                                {
                                    titleTemplate = PosMainForm.Localization.PosCaption.Insert(rePosIndex + 1, " '" + posName + "' ");
                                }
                                _labelCaptionPos.Text = string.Format("{0} {1}", titleTemplate, text);
                                actionTitleOnce = true;
                            }
                        }
                    }
                }
            }));
        }

        #endregion

        #region Control Operations
        /// <summary>
        /// Drops all values typed or remembered in the value column and rebuilds the parameter grid
        /// for the current report.
        /// </summary>
        public void ClearHistory()
        {
            ColumnCombo.Items.Clear();
            comboQueryReports_SelectedIndexChangedProcess();
        }
        /// <summary>
        /// Sends a copy of the title message to the camera monitor at once, with the source changed
        /// to MONITOR, and stores that copy by title_id for replay after camera switches.
        /// </summary>
        public void SetTitleParams(Msg msg)
        {
            var copy = msg.Copy();
            copy.SourceType = "MONITOR";
            copy.SourceId = string.Empty;

            _camMonitor.DoReactMonitor(copy.ToString());
            lock (_titleParams)
            {
                _titleParams[copy.GetParam("title_id")] = copy.ToString();
            }
        }

        /// <summary>
        /// Runs on the client's callback thread; the client's Tag supplies the viewer id for
        /// RemoteClientMessage.
        /// </summary>
        private void remoteClient_OnMessage(object sender, Client.MessageEventArgs e)
        {
            var msg = e.Message;
            var client = sender as Client;
            RemoteClientMessage(msg, (string)client.Tag);
        }

        /// <summary>
        /// Setting a non-empty camera id also registers the monitor callback options for it; an
        /// empty value only clears the field.
        /// </summary>
        public string CurrentCamera
        {
            get { return mCurrentCamera; }
            set
            {
                mCurrentCamera = value;
                if (!string.IsNullOrEmpty(value))
                {
                    SetCallBack(mCurrentCamera);
                }
            }
        }

        public void SetCallBack(string camera)
        {
            // The camera id must be numeric; Convert.ToInt32 throws otherwise.
            int camId = Convert.ToInt32(camera);
            _camMonitor.SetCallBackOptions(camId, 0x20 | 0x1);
        }

        /// <summary>
        /// Looks only at checked viewer rows. Search is enabled when one of them is connected and
        /// reports exist; a non-null button Tag, set when checked rows are both connected and busy,
        /// makes the next search click cancel instead.
        /// </summary>
        public void setControlState()
        {
            var usedViewers = _listViewViewer.Items.OfType<ListViewItem>().Where(o => o.Checked).Select(o => (PosViewer)o.Tag).ToArray();
            bool activeItem = usedViewers.Any(o => o.State == PosState.Connected);
            bool busyItem = usedViewers.Any(o => o.State == PosState.Busy);

            _buttonSearch.Enabled = activeItem && _comboQueryReports.Items.Count > 0;
            _buttonSearch.Tag = activeItem && busyItem ? new object() : null;

            // The small progress animation runs while any checked viewer is busy.
            _timerAnimation.Enabled = busyItem;
            _pictureBoxProgress.Visible = busyItem;
        }

        /// <summary>
        /// Empties downloaded rows and the virtual list and captions the results tab with the first
        /// known viewer and a count of 0.
        /// </summary>
        private void clearViewMasterViewer()
        {
            lock (_answerPos)
            {
                _answerPos.Clear();
            }
            _listViewMasterViewer.VirtualListSize = 0;
            _listViewMasterViewer.VirtualMode = true;
            _listViewMasterViewer.Refresh();
            _tabPageTitlePrivate.Text = _viewers.Count > 0 ? string.Format("{0} [{1}]", _viewers.First().Value.BaseParams.Name, 0) : string.Empty;
            showPrivateTab(true);
        }
        /// <summary>
        /// Either cancels or starts a search, depending on the Tag set by setControlState.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            if (_buttonSearch.Tag != null)
            {
                //отмена операции
                foreach (var client in _connections.Values)
                {
                    var id = (string)client.Tag;
                    foreach (ListViewItem item in _listViewViewer.Items)
                    {
                        var viewer = (PosViewer)item.Tag;
                        if (viewer.BaseParams.Id == id)
                        {
                            if (viewer.State == PosState.Busy)
                            {
                                updatePosState(client, PosState.Connected, PosStatus.Canceled, PosMainForm.Localization.PosStatusCancelled, PosMainForm.Localization.PosStateConnected);
                            }
                        }
                    }
                }
                return;
            }
            clearViewMasterViewer();
            // Each busy row starts at a random icon from 2 to 9 (the upper bound of Next is
            // exclusive), so the busy icons are out of step.
            Random rnd = new Random();
            DateTime dateFrom = getDateTime(_dateFrom, _timeFrom);
            DateTime dateTo = getDateTime(_dateTo, _timeTo);
            // All messages are built first on the UI thread, since building them reads the
            // controls; only the sending moves to the thread pool.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (ListViewItem item in _listViewViewer.Items)
            {
                if (item.Checked)
                {
                    var viewer = (PosViewer)item.Tag;
                    updatePosState(_connections[viewer.BaseParams.Id], PosState.Busy, PosStatus.Ok, PosMainForm.Localization.PosStateBusy, PosMainForm.Localization.PosStateConnected, rnd.Next(START_WAIT_INDEX, STOP_WAIT_INDEX));
                    dict[viewer.BaseParams.Id] = GetReceiptMessage(viewer.BaseParams.Id, dateFrom, dateTo);
                }
            }

            foreach (var item in dict)
            {
                // The foreach variable is captured fresh per pass, so each work item sends its own
                // viewer's message.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    _connections[item.Key].SendReact(item.Value);
                });
            }
        }

        protected void sendReact(string viewerId, Msg msg)
        {
            _connections[viewerId].SendReact(msg.ToString());
        }
        #endregion

        #region Event members

        private void listViewMasterTitle_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            AddMasterTitle(e, SelectedViewer);
        }

        /// <summary>
        /// Connects the camera monitor where needed and runs action, either at once or after the
        /// camera list arrives. Live video, or server mode, uses the camera's own address; archive
        /// playback uses the enabled archive holding the camera with the lowest numeric key,
        /// non-numeric keys counting as 0.
        /// </summary>
        private void connectAndExecute(string camera, bool liveVideo, Action action, bool forceReconnect = false)
        {
            if (string.IsNullOrEmpty(camera))
            {
                return;
            }

            string ip = string.Empty;

            Arch arch = null;
            if (!liveVideo && VideoMode == SourceVideoMode.Archive)
            {
                arch = _archs
                    .Where(o => o.Value.Enabled && o.Value.Cameras.Contains(camera))
                    .OrderBy(o =>
                    {
                        int id;
                        return int.TryParse(o.Key, out id) ? id : 0;
                    })
                    .FirstOrDefault().Value;

                if (arch != null)
                {
                    ip = arch.IpAddress;
                }
            }

            if (string.IsNullOrEmpty(ip))
            {
                // The camera must be in _camerasToIp, since the indexer has no fallback.
                ip = _camerasToIp[camera].IpAddress;
            }

            bool reconnect = false;
            // Any pending retry from an earlier connect is dropped, so it cannot fire for a
            // different camera.
            stopConnectWatchdog();
            if (!forceReconnect)
            {
                // A user-started connect resets the retry budget; retries pass forceReconnect and
                // keep counting.
                _reconnectCount = 0;
            }

            // The current connection is reused only if it goes to the same address, is connected,
            // and has delivered its camera list.
            if (_camMonitor.GetCurIp() == ip && _camMonitor.IsConnected() > 0)
            {
                if (forceReconnect || !_camListReceived)
                {
                    _camMonitor.Disconnect();
                    _camMonitor.Tag = null;
                    reconnect = true;
                    _camMonitorBroken = true;
                }
                else
                {
                    if (VideoMode == SourceVideoMode.Archive)
                    {
                        // In archive mode, the first request, or a switch between live and
                        // archive, reconnects even to the same address.
                        if (_lastLiveVideoMode == null || _lastLiveVideoMode != liveVideo)
                        {
                            _camMonitor.Disconnect();
                            _camMonitor.Tag = null;
                            reconnect = true;
                        }
                    }

                    if (reconnect == false)
                    {
                        action();
                    }
                }
            }
            else
            {
                _camMonitor.Disconnect();
                _camMonitor.Tag = null;
                reconnect = true;
            }

            // Remembered for the next call's live or archive comparison.
            _lastLiveVideoMode = liveVideo;

            if (reconnect)
            {//основным потоком выполняем соединение
                // The deferred action always hides the progress panel afterwards, even if it
                // throws.
                _actionAfterConnect = () =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        _panelProgress.Visible = false;
                    }
                };

                _panelProgress.Visible = true;

                // The last Connect argument is the SERVER path for live video, server mode or no
                // archive, and the ARCH path only for archive playback from a found archive.
                var archPassword = arch == null || VideoMode == SourceVideoMode.VideoServer || liveVideo
                ? "/register/videoserver/SERVER/POSVIEWER"
                : "/register/videoserver/ARCH/POSVIEWER";

                // A forced reconnect or a monitor marked broken recreates the native monitor
                // before connecting.
                if (forceReconnect || _camMonitorBroken)
                {
                    recreateCamMonitor();
                }

                // Cleared just before Connect so that only this connection's camera-list
                // notification can set it.
                _camListReceived = false;
                _camMonitor.Connect(ip, Login, Pwd, ArchPwd, archPassword);
                // The retry repeats this call with forceReconnect and is consumed by the watchdog
                // tick if no camera list arrives in time.
                _connectRetry = () =>
                {
                    connectAndExecute(camera, liveVideo, action, true);
                };
                _connectWatchdog.Start();
            }
        }
        /// <summary>
        /// Per-user settings file in a subfolder of local application data, created on first
        /// access; the name joins the executable name and this form's Id, so each client panel
        /// keeps its own file.
        /// </summary>
        public string ConfigName
        {
            get
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\NorviVio";
                Directory.CreateDirectory(folder);
                string fileName = string.Format("{0}\\{1}_{2}.json", folder, Path.GetFileNameWithoutExtension(Application.ExecutablePath), Id);
                return fileName;
            }
        }

        /// <summary>
        /// Empty text is rejected; char.IsDigit also accepts digits from other Unicode scripts.
        /// </summary>
        private static bool IsDigitsOnly(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            return text.All(char.IsDigit);
        }

        /// <summary>
        /// Predicts the combo text after a paste replaces the selection. Start and length are
        /// clamped to the text; for "12.5" with the dot selected (start 2, length 1) and clipboard
        /// "34", the result is "12345".
        /// </summary>
        private static string GetComboBoxTextAfterPaste(ComboBox comboBox, string clipboardText)
        {
            string current = comboBox.Text ?? string.Empty;
            int start = Math.Max(0, Math.Min(comboBox.SelectionStart, current.Length));
            int length = Math.Max(0, Math.Min(comboBox.SelectionLength, current.Length - start));

            return current.Substring(0, start) + clipboardText + current.Substring(start + length);
        }

        // Простая проверка на "целочисленное/десятичное" значение для вставки
        private bool IsValidDouble(string text)
        {
            // Valid means, after trimming, only digits with at most one dot; "5.", "." and "12.5"
            // pass, while "-1", "1e3" and "1.2.3" fail.
            if (string.IsNullOrEmpty(text))
                return false;

            // допускаем только цифры и одну точку
            text = text.Trim();

            bool hasDot = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '.')
                {
                    if (hasDot) return false;
                    hasDot = true;
                }
                else if (!char.IsDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        private void ClientForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close request is canceled, so this panel form is never closed this way.
            e.Cancel = true;
        }

        /// <summary>
        /// With AllowMove on, a mouse down on the borderless form or on the panels and labels wired
        /// to this handler releases capture and passes a WM_SYSCOMMAND carrying
        /// UnsafeNativeMethods.MOUSE_MOVE to the default window procedure.
        /// </summary>
        private void ClientForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (AllowMove == true)
            {
                Control c = sender as Control;
                c.Capture = false;
                Message m = Message.Create(Handle, UnsafeNativeMethods.WM_SYSCOMMAND, (IntPtr)UnsafeNativeMethods.MOUSE_MOVE, IntPtr.Zero);
                DefWndProc(ref m);
            }
        }

        private void contextMenuStripLitsViewTitles_Opening(object sender, CancelEventArgs e)
        {
            // Each menu item is enabled only if at least one row would change.
            _checkAllToolStripMenuItem.Enabled = _listViewViewer.Items.OfType<ListViewItem>().Any(o => o.Checked == false);
            _uncheckAllToolStripMenuItem.Enabled = _listViewViewer.Items.OfType<ListViewItem>().Any(o => o.Checked == true);
        }
        public bool AllowMove { get; set; }

        /// <summary>
        /// Full screen hides the whole split layout and moves the camera monitor onto the form
        /// itself, fitted to the form's client area; leaving it moves the monitor back into the
        /// camera panel.
        /// </summary>
        private bool FullScreen
        {
            get { return _fullScreen; }
            set
            {
                _fullScreen = value;
                _splitContainer1.Visible = !_fullScreen;
                if (_fullScreen)
                {
                    _camMonitor.Parent = this;
                    alignCamMonitor(ClientRectangle, Padding);
                }
                else
                {
                    _camMonitor.Parent = _cameraPanel;
                    alignCamMonitor(_cameraPanel.ClientRectangle, _cameraPanel.Padding);
                }
                Refresh();
            }
        }

        /// <summary>
        /// Double-clicking the video toggles full screen when a camera is set. When the monitor
        /// reports processing flag 0x10 as 1, only clicks inside an inner rectangle count.
        /// </summary>
        private void camMonitor_DblClick(object sender, CamMonitorNativeLibrary._DCamMonitorEvents_DblClickEvent e)
        {
            if (!string.IsNullOrEmpty(CurrentCamera))
            {
                var cameraId = Convert.ToInt32(CurrentCamera);
                int proceessing = _camMonitor.GetCamProcessing(cameraId, 0x10, 0);
                if (proceessing == 1)
                {
                    //игнорируем двойной щелчок по области PosViewer в полноэкранном режиме
                    Point leftBottom = new Point(0, 0x1B);
                    Point rightButton = new Point(74, 54);

                    // For a 640x480 monitor the rectangle starts at (0, 27) and is 566 wide and
                    // 426 high; clicks outside it are ignored.
                    Rectangle rect = new Rectangle(leftBottom.X, leftBottom.Y, _camMonitor.Width - rightButton.X, _camMonitor.Height - rightButton.Y);

                    if (rect.Contains(new Point(e.x, e.y)))
                    {
                        FullScreen = !FullScreen;
                    }
                }
                else
                {
                    FullScreen = !FullScreen;
                }
            }
        }

        private bool _fullScreen;

        public bool PrintButtonVisible
        {
            get
            {
                return _buttonPrint.Visible;
            }
            set
            {
                _buttonPrint.Visible = value;
            }
        }
        /// <summary>
        /// Opens the print dialog modally, centered, with this form passed in, and disposes it
        /// afterwards.
        /// </summary>
        private void buttonPrint_Click(object sender, EventArgs e)
        {
            using (PrintForm printForm = new PrintForm(this))
            {
                printForm.StartPosition = FormStartPosition.CenterScreen;
                printForm.ShowDialog();
            }
        }

        /// <summary>
        /// Stops the watchdog and drops any pending action before disconnecting, so a late camera
        /// list cannot start playback afterwards.
        /// </summary>
        public void CammonitorDisconnect()
        {
            stopConnectWatchdog();
            _actionAfterConnect = null;
            _panelProgress.Visible = false;
            if (_camMonitor.IsConnected() > 0)
            {
                _camMonitor.Disconnect();
                _camMonitor.Tag = null;
            }
        }

        private void listViewAll_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                listViewAll_DoubleClick(sender, EventArgs.Empty);
            }
        }

        private void listViewAll_DoubleClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enter on the master list does the same as a double click.
        /// </summary>
        private void listViewMasterTitle_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                listViewMasterTitle_DoubleClick(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Changing the ratio refits the monitor at once through the camera panel's resize handler.
        /// </summary>
        public double AspectRatio
        {
            get { return _aspectRatio; }
            set
            {
                _aspectRatio = value;
                cameraPanel_Resize(_cameraPanel, EventArgs.Empty);
            }
        }
        /// <summary>
        /// In full screen the monitor is fitted to the form instead, so panel resizes are ignored.
        /// </summary>
        private void cameraPanel_Resize(object sender, EventArgs e)
        {
            if (!FullScreen)
            {
                Panel panel = (Panel)sender;
                alignCamMonitor(panel.ClientRectangle, panel.Padding);
            }
        }
        /// <summary>
        /// Fits the monitor to the largest area of the given ratio, centered. For a 600x419 area
        /// with padding 1 and ratio 4/3, 598 &gt; 556, so it gets height 417, width 556, x 22 and y
        /// 1. The progress panel is centered in the same area, at (142, 183) for a 315x52 panel.
        /// </summary>
        private void alignCamMonitor(Rectangle rectangle, Padding padding)
        {
            Rectangle result = rectangle;
            int width = rectangle.Width - padding.Left * 2;
            int height = rectangle.Height - padding.Top * 2;
            if (width > AspectRatio * height)
            {
                result.Y = padding.Top;
                result.Height = height;
                result.Width = (int)Math.Round(AspectRatio * height);
                result.X = (int)Math.Round((rectangle.Width - result.Width) / 2d);
            }
            else
            {
                result.X = padding.Left;
                result.Width = width;
                result.Height = (int)Math.Round(width / AspectRatio);
                result.Y = (int)Math.Round((rectangle.Height - result.Height) / 2d);
            }
            _camMonitor.Bounds = result;

            Rectangle progRect = new Rectangle(
                new Point((rectangle.Width - _panelProgress.Width) / 2, (rectangle.Height - _panelProgress.Height) / 2),
                _panelProgress.Size);
            _panelProgress.Bounds = progRect;
        }

        /// <summary>
        /// Only the notification with camId -1 counts: it marks the camera list as received, stops
        /// the watchdog, and on the UI thread takes and clears the pending action before running
        /// it, so the action runs at most once.
        /// </summary>
        private void camMonitor_OnCamListChange(object sender, CamMonitorNativeLibrary._DCamMonitorEvents_OnCamListChangeEvent e)
        {
            if (e.camId == -1)  
            {
                _camListReceived = true;
                stopConnectWatchdog();

                BeginInvoke((MethodInvoker)delegate
                {
                    Action action = _actionAfterConnect;
                    _actionAfterConnect = null;
                    if (action != null)
                    {
                        action();
                    }

                });
            }
        }

        /// <summary>
        /// Enter runs the search button's click.
        /// </summary>
        private void comboBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                _buttonSearch.PerformClick();
            }
        }


        public void SaveSettings()
        {

        }

        #endregion

        #region
        private void listViewViewer_MouseMove(object sender, MouseEventArgs e)
        {
            Cursor cursor = Cursors.Default;
            var info = _listViewViewer.HitTest(e.Location);
            if (info.Item != null && info.SubItem != null)
            {
                int index = info.Item.SubItems.IndexOf(info.SubItem);
                if (index == 2 && info.Item.SubItems[index].Tag != null)
                {
                    var tag = (PosStatus)info.Item.SubItems[index].Tag;
                    if (tag == PosStatus.Error)
                    {
                        cursor = Cursors.Hand;
                    }
                }
            }
            _listViewViewer.Cursor = cursor;
        }
        /// <summary>
        /// Returns how many rows have been downloaded so far, not the total, or 0 for a viewer
        /// without a master result; selectViewer uses this as the virtual list size.
        /// </summary>
        public int GetCountAnswerSelectedViewer(string viewer)
        {
            lock (_countReceipts)
            {
                if (_countReceipts.ContainsKey(viewer))
                {
                    return _countReceipts[viewer].CurrentDonwload;
                }
                return 0;
            }
        }
        /// <summary>
        /// Asks the viewer for all result rows; both bounds are inclusive, so 250 records request
        /// rows 0 to 249.
        /// </summary>
        private void getRows(string key, int count)
        {
            Msg msg = new Msg("POSVIEWER", int.Parse(key), "GET_ROWS");
            msg.SetParamInt("from", 0);
            msg.SetParamInt("to", count - 1);
            SetSenderParamMsg(msg, key);
            sendReact(key, msg);
        }
        /// <summary>
        /// Rebuilds the master columns from the fields of the stored result; the fraction field
        /// gets no column because processingGetRowsResult merges it into the timestamp. Each
        /// column's Tag holds the field type as an int for the FieldType checks.
        /// </summary>
        private void setFieldListViewMaster(string id)
        {
            Msg msg = _resultSqlQuery[id];
            var countParam = msg.GetParamAsInt32("fields_types.count");
            lock (_listViewLock)
            {
                _listViewMasterViewer.Columns.Clear();
                for (int i = 0; i < countParam; i++)
                {
                    var field = msg.GetParam(string.Format("fields.{0}", i));
                    if (field != "fraction")
                    {
                        _listViewMasterViewer.Columns.Add(new ColumnHeader
                        {
                            Text = msg.GetParam(string.Format("fields.{0}", i)),
                            Tag = msg.GetParamAsInt32(string.Format("fields_types.{0}", i))
                        });
                    }
                }
            }
        }
        private string GetIsoFormat()
        {
            // Quoted literal separators keep culture-specific date and time separators out of the
            // result.
            var isoFormat = "dd'-'MM'-'yyyy' 'HH':'mm':'ss'.'fff";
            return isoFormat;
        }
        /// <summary>
        /// Replaces each placeholder everywhere, in array order; a placeholder that is a prefix of
        /// another also matches inside the longer one.
        /// </summary>
        private string ReplaceSqlParam(string sql, ReplaceData[] replaces)
        {
            foreach (var item in replaces)
            {
                sql = sql.Replace(item.param, item.value);
            }
            return sql;
        }
        /// <summary>
        /// Marks the message as coming from this client; sender_query with the viewer's UsedGuid is
        /// added only when the viewer is known.
        /// </summary>
        private void SetSenderParamMsg(Msg msg, string viewerId)
        {
            msg.SetParam("sender_type", "POSVIEWER");
            msg.SetParam("sender_id", Id);
            PosViewer pos;
            if (!string.IsNullOrEmpty(viewerId) && _viewers.TryGetValue(viewerId, out pos))
            {
                msg.SetParam("sender_query", pos.UsedGuid.ToString());
            }
        }

        /// <summary>
        /// Sorts the array in place by title name before binding it to the combo, so callers see
        /// their array reordered.
        /// </summary>
        private void setCurrentPosTitle(Title[] items, Title item)
        {
            Array.Sort(items, (Title x, Title y) => string.Compare(x.Name, y.Name));
            _comboBoxPosTitle.DataSource = items;
            _comboBoxPosTitle.SelectedItem = item;
            _comboBoxPosTitle.DisplayMember = "Name";
            _comboBoxPosTitle.ValueMember = "Id";
        }

        public Title GetSelectedTitle()
        {
            return (Title)_comboBoxPosTitle.SelectedItem;
        }

        /// <summary>
        /// Changing the title while a master row is selected plays that receipt's time on the new
        /// title's camera; with no row selected, it shows the new camera live.
        /// </summary>
        private void ComboBoxPosTitle_SelectionChangeCommitted(object sender, EventArgs e)
        {
            var selectedTitle = GetSelectedTitle();
            if (selectedTitle != null)
            {
                this.BeginInvoke((MethodInvoker)(() =>
                {
                    if (_listViewMasterViewer.SelectedIndices.Count > 0)
                    {
                        var index = _listViewMasterViewer.SelectedIndices[0];
                        lock (_answerPos)
                        {
                            var item = _answerPos[SelectedViewer][index];
                            var data = item.Tag as TagData;
                            if (data != null)
                            {
                                goVideo(selectedTitle.CamId, data.checkDate.ToLocalTime());
                            }
                        }
                        // STOP is sent right away, while goVideo's own action may run later after
                        // a reconnect.
                        _camMonitor.DoReactMonitor("MONITOR||KEY_PRESSED|key<STOP>");
                    }
                    else
                    {
                        connectAndExecute(selectedTitle.CamId, true, () => { showCam(selectedTitle.CamId); });
                    }
                }));
            }
        }

        /// <summary>
        /// True when the title selected in the combo does not belong to the given viewer; the combo
        /// must hold a selection.
        /// </summary>
        private bool needChangeCurrentPosTitle(string posId)
        {
            var titleId = ((Title)_comboBoxPosTitle.SelectedItem).Id;
            bool needChange = !_viewers[posId].Titles.Any(a => a.Id == titleId);
            return needChange;
        }

        #endregion

        #region FillResult
        /// <summary>
        /// Resets report definitions, master counts, downloaded rows and the detail grid.
        /// </summary>
        private void clear()
        {
            _posQuerys.Clear();
            _posChildQuery.Clear();
            _countReceipts.Clear();
            clearViewMasterViewer();

            lock (_dataGridViewDetail)
            {
                _dataGridViewDetail.Columns.Clear();
                _dataGridViewDetail.Rows.Clear();
            }
        }

        //извлечение информации о отчетах во время получения настройки
        private void additionalProcessSetup(Msg msg)
        {
            // Rebuilds the report lists from the QR.* parameters of a setup message. Entries with
            // disabled 1 are skipped; child queries are stored by name; other reports are keyed by
            // a running count, so with entry 0 disabled, entries 1 and 2 become keys "0" and "1",
            // matching their combo indexes.
            _posQuerys.Clear();
            _posChildQuery.Clear();
            int count = msg.GetParamAsInt32("QR.name.count");
            int validCount = 0;
            for (int qrIndex = 0; qrIndex < count; qrIndex++)
            {
                string index = qrIndex.ToString();
                string disabled = $"QR.disabled.{index}";
                if (msg.GetParamAsInt32(disabled) != 1)
                {
                    var isChild = msg.GetParamAsBool($"QR.is_child.{index}");
                    var name = msg.GetParam($"QR.name.{index}");
                    var query = getValidQuery(msg.GetParam($"QR.query.{index}"));
                    if (isChild)
                    {
                        _posChildQuery[name] = query;
                    }
                    else
                    {
                        string childKeyValue = $"QR.child.{index}";
                        string key = validCount.ToString();
                        _posQuerys[key] = new PosQuery
                        {
                            QrName = msg.GetParam($"QR.name.{index}"),
                            QrQuery = query,
                            HasChild = msg.IsExists(childKeyValue),
                            ChildQueryName = msg.GetParam(childKeyValue)
                        };

                        string paramField = $"QR.params.{index}";
                        string hexText = getValidQuery(msg.GetParam(paramField));
                        // The hex-decoded parameter text is parsed into its own Msg, where
                        // "params" and param{i}_title, _def, _type and _name are read later.
                        Msg parameters = new Msg(_posQuerys[key].QrName, "1", "SET_QUERY", hexText);
                        _posQuerys[key].QrParams = parameters;
                        validCount++;
                    }
                }
            }
            UpdateQueryCombo();
            UpdatePosTitleCombo();
            // The control layout is recorded after the first setup, before any swap can happen.
            remeberControls();
        }

        /// <summary>
        /// Decodes hex text. Parameter definitions, recognized by "params&lt;", lose their newlines
        /// and every control character; SQL text has each newline turned into a space, so "SELECT
        /// a" and "FROM t" on separate lines become "SELECT a FROM t".
        /// </summary>
        private string getValidQuery(string query)
        {
            var result = hexToStr(query);
            if (result.Contains("params<"))
            {
                result = result.Replace(Environment.NewLine, "");
                return new string(result.Where(c => !Char.IsControl(c)).ToArray());
            }
            return result.Replace(Environment.NewLine, " ");
        }

        /// <summary>
        /// Reports without a child query get the sum icon and reports with one get the cheque icon;
        /// index must be a key of _posQuerys.
        /// </summary>
        public System.Drawing.Image GetImageByIndex(int index)
        {
            var query = _posQuerys[index.ToString()];
            if (string.IsNullOrEmpty(query.ChildQueryName))
            {
                return Resources.sum;
            }
            return Resources.cheque;
        }

        /// <summary>
        /// Binds the report combo to the report definitions and shows QrName; the combo is disabled
        /// when there are none.
        /// </summary>
        private void UpdateQueryCombo()
        {
            var el = _posQuerys.Select(s => s.Value).ToArray();
            _comboQueryReports.DataSource = el;
            _comboQueryReports.DisplayMember = "QrName";
            _comboQueryReports.Enabled = _comboQueryReports.Items.Count > 0;
        }

        private void UpdatePosTitleCombo()
        {
            _comboBoxPosTitle.Enabled = _comboBoxPosTitle.Items.Count > 0;
        }

        /// <summary>
        /// For the value column, lets the user type free text in the combo editor and shows the
        /// cell's current value even when it is not among the items, then checks the text on
        /// validation.
        /// </summary>
        private void dataGridViewQueryParam_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            DataGridViewRow currentRow = _dataGridViewQueryParam.CurrentRow;
            DataGridViewCell currentCell = _dataGridViewQueryParam.CurrentCell;
            if (e.Control.GetType() == typeof(DataGridViewComboBoxEditingControl) && currentCell == currentRow.Cells["ColumnCombo"])
            {
                var cmb = e.Control as DataGridViewComboBoxEditingControl;
                cmb.DropDownStyle = ComboBoxStyle.DropDown;
                // The cell's own value, also one that is not in the list.
                cmb.Text = Convert.ToString(currentCell.Value);
                cmb.Validating += new CancelEventHandler(cbo_Validating);
            }
        }

        /// <summary>
        /// DataGridViewComboBoxCell only accepts values that are among its items, so an unknown
        /// typed value is added to both the editor's list and the column's items before it is
        /// stored in the cell.
        /// </summary>
        private void cbo_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var cbo = sender as DataGridViewComboBoxEditingControl;
            DataGridView dataGridView = cbo.EditingControlDataGridView;
            object txt = cbo.Text;
            if (ColumnCombo.Items.IndexOf(txt) == -1)
            {
                // Selected first: Mono refills the open list from the column and looks up its selection.
                cbo.SelectedIndex = cbo.Items.Add(txt);
                ColumnCombo.Items.Add(txt);
                dataGridView.CurrentCell.Value = txt;
            }
        }

        /// <summary>
        /// Formatting and size errors from a combo cell whose value is not among the items are
        /// swallowed instead of thrown.
        /// </summary>
        private void dataGridViewQueryParam_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.Context.HasFlag(DataGridViewDataErrorContexts.Formatting) ||
            e.Context.HasFlag(DataGridViewDataErrorContexts.PreferredSize))
            {
                if (_dataGridViewQueryParam.CurrentCell is DataGridViewComboBoxCell)
                {
                    e.ThrowException = false;
                    e.Cancel = false;
                }
            }
        }
        private void comboQueryReports_SelectedIndexChanged(object sender, EventArgs e)
        {
            comboQueryReports_SelectedIndexChangedProcess();
        }

        /// <summary>
        /// Rebuilds the parameter grid for the selected report: one row per parameter with its
        /// title and default, and its type in the row Tag for the key filters. The grid is shown
        /// only when the report has parameters, and the layout is shifted to match.
        /// </summary>
        private void comboQueryReports_SelectedIndexChangedProcess()
        {
            int index = _comboQueryReports.SelectedIndex;
            Msg parameters = _posQuerys[index.ToString()].QrParams;
            int countParams = parameters.GetParamAsInt32("params");
            bool show = countParams > 0 ? true : false;
            _dataGridViewQueryParam.Rows.Clear();
            if (show)
            {
                for (int i = 0; i < countParams; i++)
                {
                    string title = parameters.GetParam(string.Format("param{0}_title", i.ToString()));
                    var def = parameters.GetParam(string.Format("param{0}_def", i.ToString()));
                    var type = parameters.GetParam(string.Format("param{0}_type", i.ToString())).ToLower();

                    // Defaults are added to the column's items so the combo cell can display them.
                    if (!string.IsNullOrEmpty(def) && !ColumnCombo.Items.Contains(def))
                    {
                        ColumnCombo.Items.Add(def);
                    }

                    var rowIndex = _dataGridViewQueryParam.Rows.Add(new object[] { title, def });
                    _dataGridViewQueryParam.Rows[rowIndex].Tag = type;
                }

                if (_dataGridViewQueryParam.Rows.Count > 0 && _dataGridViewQueryParam.Columns.Count >= 2)
                {
                    // Puts the caret on the first value cell, so typing starts there.
                    _dataGridViewQueryParam.CurrentCell = _dataGridViewQueryParam.Rows[0].Cells[1];
                }
            }
            ResizeElements(show);
        }

        /// <summary>
        /// Подключает обработчики клавиатурного ввода для ячейки-комбобокса.
        /// </summary>
        private void dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Filters are removed before adding, so a reused editing control never gets them
            // twice. The context menu is replaced by an empty one, so pastes come only from the
            // keyboard; "int" and "double" rows get their filters, and other types take any text.
            if (_dataGridViewQueryParam.CurrentCell.ColumnIndex == ColumnCombo.Index)
            {
                if (e.Control is ComboBox cb)
                {
                    // Снимаем старые и вешаем нужные
                    cb.KeyPress -= ComboBox_KeyPress_OnlyInt;
                    cb.KeyPress -= ComboBox_KeyPress_OnlyDouble;
                    cb.KeyDown -= ComboBox_KeyDown_PasteBlockInt;
                    cb.KeyDown -= ComboBox_KeyDown_PasteBlockDouble;

                    // Блокируем контекстное меню (мышиный paste)
                    cb.ContextMenuStrip = new ContextMenuStrip();

                    // Тип значения берётся из метки строки параметра
                    string valType = _dataGridViewQueryParam.CurrentRow.Tag as string;

                    if (valType == "int")
                    {
                        cb.KeyPress += ComboBox_KeyPress_OnlyInt;
                        cb.KeyDown += ComboBox_KeyDown_PasteBlockInt;
                    }
                    else if (valType == "double")
                    {
                        cb.KeyPress += ComboBox_KeyPress_OnlyDouble;
                        cb.KeyDown += ComboBox_KeyDown_PasteBlockDouble;
                    }
                }
            }
        }

        /// <summary>Разрешает только цифры.</summary>
        private void ComboBox_KeyPress_OnlyInt(object sender, KeyPressEventArgs e)
        {
            // Control characters pass so that Backspace and shortcuts still work.
            if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>Разрешает цифры и только одну точку.</summary>
        private void ComboBox_KeyPress_OnlyDouble(object sender, KeyPressEventArgs e)
        {
            if (Char.IsControl(e.KeyChar) || Char.IsDigit(e.KeyChar))
                return;

            var comboBox = sender as ComboBox;
            // A dot or comma passes only if the text has neither; a comma is turned into a dot, so
            // "31" plus ',' becomes "31.".
            if (e.KeyChar == '.' || e.KeyChar == ',')
            {
                // Разрешаем точку/запятую, только если их нет в текущем значении
                if (!comboBox.Text.Contains(".") && !comboBox.Text.Contains(","))
                {
                    // Заменяем запятую на точку
                    if (e.KeyChar == ',')
                    {
                        e.KeyChar = '.';
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>Блокирует вставку не-цифр для целого числа.</summary>
        private void ComboBox_KeyDown_PasteBlockInt(object sender, KeyEventArgs e)
        {
            // ctrl+v или shift+insert
            if ((e.Control && e.KeyCode == Keys.V) || (e.Shift && e.KeyCode == Keys.Insert))
            {
                // Вставляемое содержимое clipboard
                string clipboardText = Clipboard.GetText();
                // The clipboard alone must be digits; it is not merged with the existing text, and
                // an empty clipboard is blocked too.
                if (!IsDigitsOnly(clipboardText))
                {
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>Блокирует вставку некорректных данных для дробного числа.</summary>
        private void ComboBox_KeyDown_PasteBlockDouble(object sender, KeyEventArgs e)
        {
            // Checks the whole text after the paste, with commas read as dots; pasting "4" over
            // the dot of "12.5" gives "1245" and is allowed.
            if ((e.Control && e.KeyCode == Keys.V) || (e.Shift && e.KeyCode == Keys.Insert))
            {
                ComboBox cb = sender as ComboBox;
                if (cb == null) return;

                string clipboardText = Clipboard.GetText() ?? string.Empty;
                // Считаем "будущий" текст, учитывая, что выделение будет заменено на clipboard.
                string textAfterPaste = GetComboBoxTextAfterPaste(cb, clipboardText);

                // Заменяем запятую на точку
                textAfterPaste = textAfterPaste.Replace(',', '.');

                // Проверяем корректность формата: допустима одна точка
                if (!IsValidDouble(textAfterPaste))
                {
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Opening the parameter grid moves it down 20 pixels and pushes the caption and lists down
        /// by its height plus 20; closing undoes the same amounts. With a grid 98 pixels high the
        /// shift is 118, and _openQueryParamPanel makes it happen only once.
        /// </summary>
        private void ResizeElements(bool show)
        {
            var heigthPanel = _dataGridViewQueryParam.ClientSize.Height + 20;
            if (!_openQueryParamPanel && show)
            {
                var pos = _dataGridViewQueryParam.Location;
                _dataGridViewQueryParam.Location = new Point(pos.X, pos.Y + 20);

                _panelSearch.Height = _panelSearch.Height + heigthPanel;

                _panelSearchResultCaption.Location = new Point(_panelSearchResultCaption.Location.X, _panelSearchResultCaption.Location.Y + heigthPanel);

                _splitContainer3.Height = _splitContainer3.Height - heigthPanel;
                _splitContainer3.Location = new Point(_splitContainer3.Location.X, _splitContainer3.Location.Y + heigthPanel);
            }
            if (_openQueryParamPanel && !show)
            {
                var pos = _dataGridViewQueryParam.Location;
                _dataGridViewQueryParam.Location = new Point(pos.X, pos.Y - 20);

                _panelSearch.Height = _panelSearch.Height - heigthPanel;

                _panelSearchResultCaption.Location = new Point(_panelSearchResultCaption.Location.X, _panelSearchResultCaption.Location.Y - heigthPanel);

                _splitContainer3.Height = _splitContainer3.Height + heigthPanel;
                _splitContainer3.Location = new Point(_splitContainer3.Location.X, _splitContainer3.Location.Y - heigthPanel);
            }
            _dataGridViewQueryParam.Visible = show;
            _openQueryParamPanel = show;
        }

        /// <summary>
        /// Starts editing on a single click; the cell is white only while BeginEdit runs and then
        /// gets its old color back.
        /// </summary>
        private void dataGridViewQueryParam_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            var old = getCellColor(e.RowIndex, e.ColumnIndex);
            setCellColor(e.RowIndex, e.ColumnIndex, Color.White);

            _dataGridViewQueryParam.BeginEdit(false);

            setCellColor(e.RowIndex, e.ColumnIndex, old);
        }

        private void setCellColor(int row, int cell, System.Drawing.Color color)
        {
            _dataGridViewQueryParam.Rows[row].Cells[cell].Style.BackColor = color;
        }

        private System.Drawing.Color getCellColor(int row, int cell)
        {
            return _dataGridViewQueryParam.Rows[row].Cells[cell].Style.BackColor;
        }
        /// <summary>
        /// Encodes the text in Encoding.Default and writes two uppercase hex digits per byte, so
        /// "AB" becomes "4142"; the reader must decode with the same code page.
        /// </summary>
        public static string strToHex(string str)
        {
            var sb = new StringBuilder();
            var stringBytes = Encoding.Default.GetBytes(str);
            foreach (var stringByte in stringBytes)
            {
                sb.Append(stringByte.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverses strToHex: "4142" gives "AB". A trailing odd character is ignored, and non-hex
        /// pairs make Convert.ToByte throw.
        /// </summary>
        public static string hexToStr(string hexString)
        {
            var result = new byte[hexString.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return Encoding.Default.GetString(result);
        }

        /// <summary>
        /// Enter on the detail grid does the same as a double click.
        /// </summary>
        private void _dataGridViewDetail_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                _dataGridViewDetail_DoubleClick(_dataGridViewDetail, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A right click on a row selects it and makes it current before the context menu opens, so
        /// the Copy submenu lists that row; a click outside any column uses column 0.
        /// </summary>
        private void _dataGridViewDetail_MouseDown(object sender, MouseEventArgs e)
        {
            // Проверяем, что нажата правая кнопка мыши
            if (e.Button == MouseButtons.Right)
            {
                DataGridView.HitTestInfo hitTestInfo = _dataGridViewDetail.HitTest(e.X, e.Y);

                if (hitTestInfo.RowIndex >= 0)
                {
                    // Выделяем строку, в которой нажата ПКМ
                    _dataGridViewDetail.ClearSelection();
                    _dataGridViewDetail.Rows[hitTestInfo.RowIndex].Selected = true;

                    // Устанавливаем текущую ячейку CurrentCell
                    _dataGridViewDetail.CurrentCell =
                        _dataGridViewDetail.Rows[hitTestInfo.RowIndex].Cells[hitTestInfo.ColumnIndex >= 0 ? hitTestInfo.ColumnIndex : 0];
                }
            }
        }

        /// <summary>
        /// Highlights detail rows with a string cell that contains any non-empty parameter value,
        /// ignoring case; "cola" matches "Coca-Cola 0.5". Field types are read back from the column
        /// Tag through Enum.Parse of its text.
        /// </summary>
        private void _dataGridViewDetail_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            // Защита от выхода за пределы
            if (e.RowIndex >= 0 && e.RowIndex < _dataGridViewDetail.Rows.Count)
            {
                // Собираем список уникальных значений из комбобоксов (вторая колонка DataGridViewQueryParam)
                List<string> searchValues = new List<string>();
                foreach (DataGridViewRow row in _dataGridViewQueryParam.Rows)
                {
                    if (row.Cells[1].Value != null && !string.IsNullOrWhiteSpace(row.Cells[1].Value.ToString()))
                    {
                        string val = row.Cells[1].Value.ToString().Trim();
                        if (!searchValues.Contains(val))
                            searchValues.Add(val);
                    }
                }

                // Если ни одного значения нет — не подсвечиваем
                if (searchValues.Count == 0)
                    return;

                // Текущая строка в dataGridViewDetail
                DataGridViewRow rowD = _dataGridViewDetail.Rows[e.RowIndex];

                // Флаг, отвечающий за подсветку
                bool isFound = false;

                // Перебираем все ячейки строки
                foreach (DataGridViewCell cellD in rowD.Cells)
                {
                    // Ищем только колонки типа adString
                    object tagObj = _dataGridViewDetail.Columns[cellD.ColumnIndex].Tag;
                    FieldType fieldType = (FieldType)Enum.Parse(typeof(FieldType), tagObj.ToString());

                    if (fieldType == FieldType.adString && cellD.Value != null)
                    {
                        string cellStr = cellD.Value.ToString();
                        // Проверяем каждое искомое слово
                        foreach (string sv in searchValues)
                        {
                            // Регистронезависимый поиск
                            if (cellStr.IndexOf(sv, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                isFound = true;
                                break;
                            }
                        }
                        if (isFound)
                            break; // строка уже нашли совпадение, нет смысла проверять другие ячейки
                    }
                }

                // Если найдено - красим
                if (isFound)
                {
                    rowD.DefaultCellStyle.BackColor = WordColor;
                    rowD.DefaultCellStyle.ForeColor = Color.White;
                }
            }
        }

        /// <summary>
        /// Background color for highlighted detail rows, set by the owner.
        /// </summary>
        public Color WordColor { get; set; }

        /// <summary>
        /// Plays the current camera at the selected row's receipt time, then sends STOP; rows
        /// without a time in Tag only send STOP.
        /// </summary>
        private void _dataGridViewDetail_DoubleClick(object sender, EventArgs e)
        {
            this.BeginInvoke((MethodInvoker)delegate
            {
                if (_dataGridViewDetail.SelectedCells.Count > 0)
                {
                    var row = _dataGridViewDetail.SelectedRows[0];
                    TagData data = row.Tag as TagData;
                    if (data != null)
                    {
                        goVideo(CurrentCamera, data.checkDate.ToLocalTime());
                    }
                    _camMonitor.DoReactMonitor("MONITOR||KEY_PRESSED|key<STOP>");
                }
            });
        }

        public void DoReactMonitor(string react)
        {
            _camMonitor.DoReactMonitor(react);
        }

        #endregion

        /// <summary>
        /// Same self-detaching resize as the viewer list, with the master ratios.
        /// </summary>
        private void listViewMasterViewer_Resize(object sender, EventArgs e)
        {
            _listViewMasterViewer.Resize -= listViewMasterViewer_Resize;
            setListViewColumnsSize(_listViewMasterViewer, _listViewMasterColumnsRatio);
            _listViewMasterViewer.Resize += listViewMasterViewer_Resize;
        }

        /// <summary>
        /// For each checked viewer, sends CANCEL and marks the row canceled from a pool thread;
        /// updatePosState marshals the row update back to the UI thread.
        /// </summary>
        private void _cancelButton_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _listViewViewer.Items)
            {
                if (item.Checked)
                {
                    var viewer = item.Tag as PosViewer;
                    if (viewer != null)
                    {
                        var key = viewer.BaseParams.Id;

                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            Msg msg = new Msg("POSVIEWER", key, "CANCEL");
                            SetSenderParamMsg(msg, key);
                            _connections[key].SendReact(msg.ToString());
                            updatePosState(_connections[key], PosState.Connected, PosStatus.Canceled, PosMainForm.Localization.PosStatusCancelled, PosMainForm.Localization.PosStateConnected);
                        });
                    }
                    else
                    {
                        PosMainForm.Logging.Debug("Can't execute operation 'Cancel'");
                    }
                }
            }
        }

        #region video
        /// <summary>
        /// Camera last shown or played; camMonitor_OnCameraSetup allows setup only for this camera.
        /// </summary>
        private int _lastActiveCamera = 0;
        /// <summary>
        /// Switches the monitor to live video mode for a camera. Camera info is refreshed only if
        /// the camera differs from the one recorded in the monitor's Tag, stored title messages are
        /// always replayed, and Tag is updated last.
        /// </summary>
        private void showCam(string cameraId)
        {
            var lastCamera = _camMonitor.Tag as string;
            this._camMonitor.DoReactMonitor("MONITOR||KEY_PRESSED|key<MODE_VIDEO>");
            _lastActiveCamera = Convert.ToInt32(cameraId);
            if (lastCamera != cameraId)
            {
                _camMonitor.NeedChangeCamInfo();

            }
            lock (_titleParams)
            {
                foreach (var item in _titleParams.Values)
                {
                    this._camMonitor.DoReactMonitor(item);
                }
            }
            _camMonitor.Tag = cameraId;
        }
        /// <summary>
        /// Plays archive video of a camera at a local time. The date goes out as dd-MM-yy and the
        /// time as HH:mm:ss.fff, first to OnMessage through CSU.Call and then as ARCH_FRAME_TIME to
        /// the monitor, once a non-live connection is ready.
        /// </summary>
        private void goVideo(string cameraId, DateTime dateTime)
        {
            if (!String.IsNullOrEmpty(cameraId))
            {
                var date = dateTime.ToString("dd-MM-yy");
                var time = dateTime.ToString("HH:mm:ss.fff");

                int camId = Convert.ToInt32(cameraId);
                Msg msg = new Msg("POSVIEWER", Id, "GO_VIDEO");
                msg.SetParamInt("cam", camId);
                msg.SetParam("date", date);
                msg.SetParam("time", time);
                CSU.Call<MsgArgs>(this, OnMessage, new MsgArgs() { Message = msg });

                var strEvent = string.Format(@"MONITOR||ARCH_FRAME_TIME|cam<{0}>,date<{1}>,time<{2}>,password_crc<{3}>", camId, date, time, ArchPwd);

                connectAndExecute(cameraId, false, new Action(() =>
                {
                    // Inside the action, playback stops, camera info and titles are refreshed only
                    // on a camera change, and the frame-time command seeks to the receipt.
                    this._camMonitor.DoReactMonitor("MONITOR||KEY_PRESSED|key<STOP>");

                    var lastCamera = _camMonitor.Tag as string;
                    if (lastCamera != cameraId)
                    {
                        // A non-numeric camera id sets the last active camera to 0.
                        if (!Int32.TryParse(cameraId, out _lastActiveCamera))
                        {
                            _lastActiveCamera = 0;
                        }
                        _camMonitor.NeedChangeCamInfo();

                        lock (_titleParams)
                        {
                            foreach (var item in _titleParams.Values)
                            {
                                this._camMonitor.DoReactMonitor(item);
                            }
                        }
                    }
                    this._camMonitor.DoReactMonitor(strEvent);
                    PosMainForm.Logging.Debug(strEvent);
                    _camMonitor.Tag = cameraId;
                }));
            }
        }
        #endregion
        /// <summary>
        /// One-shot retry after a connection timed out. It does nothing if no retry is pending, the
        /// camera list came in, or the form or monitor is disposed; after MAX_RECONNECTS retries it
        /// hides the progress panel. With 5000 ms and 2 retries, three attempts run and the wait
        /// gives up after about 15 seconds.
        /// </summary>
        private void connectWatchdog_Tick(object sender, EventArgs e)
        {
            _connectWatchdog.Stop();

            Action retry = _connectRetry;
            _connectRetry = null;
            if (retry == null || _camListReceived || IsDisposed || _camMonitor.IsDisposed)
            {
                return;
            }

            if (_reconnectCount >= MAX_RECONNECTS)
            {
                _panelProgress.Visible = false;
                return;
            }

            _reconnectCount++;

            try
            {
                retry();
            }
            catch (Exception ex)
            {
                PosMainForm.Logging.Error(ex.ToString());
                _panelProgress.Visible = false;
            }
        }

        /// <summary>
        /// Recreates the native monitor; a failure is logged and leaves _camMonitorBroken set, so
        /// the next reconnect tries again.
        /// </summary>
        private void recreateCamMonitor()
        {
            try
            {
                _camMonitor.PreDispose(false);
                _camMonitor.ReloadCamMonitorNative();
                _camMonitorBroken = false;
            }
            catch (Exception ex)
            {
                PosMainForm.Logging.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Stops the timer and drops the retry, so a tick already queued finds nothing to run.
        /// </summary>
        private void stopConnectWatchdog()
        {
            _connectWatchdog.Stop();
            _connectRetry = null;
        }

        /// <summary>
        /// States 3 and 2 both mark the monitor broken and the camera list missing; state 3 sets
        /// the flags on the calling thread, state 2 marshals them to the UI thread when needed, and
        /// other states are ignored.
        /// </summary>
        private void camMonitor_OnConnectStateChanged(object sender, CamMonitorNativeLibrary._DCamMonitorEvents_OnConnectStateChangedEvent e)
        {
            if (e.state == 3)
            {
                _camMonitorBroken = true;
                _camListReceived = false;
                return;
            }

            if (e.state == 2)
            {
                Action markBroken = delegate
                {
                    _camMonitorBroken = true;
                    _camListReceived = false;
                };

                if (!InvokeRequired)
                {
                    markBroken();
                }
                else if (!IsDisposed && IsHandleCreated)
                {
                    BeginInvoke(markBroken);
                }
            }
        }

        /// <summary>
        /// On a master row, sends the report's child query with %objid% set to the viewer and
        /// %value% to the receipt ID as GET_DETAIL_CHECK. It then takes the viewer's first title
        /// camera and plays the receipt time; playback starts after the lock is released, and
        /// exceptions are only logged.
        /// </summary>
        private void listViewMasterTitle_DoubleClick(object sender, EventArgs e)
        {
            if (_listViewMasterViewer.SelectedIndices.Count > 0)
            {
                var index = _listViewMasterViewer.SelectedIndices[0];
                DateTime? res = null;
                lock (_answerPos)
                {
                    try
                    {
                        var item = _answerPos[SelectedViewer][index];
                        var data = item.Tag as TagData;
                        if (item != null)
                        {
                            var queryIndex = _comboQueryReports.SelectedIndex;
                            var query = _posQuerys[queryIndex.ToString()];
                            if (query.HasChild)
                            {
                                var key = query.ChildQueryName;
                                var sql = _posChildQuery[key];

                                List<ReplaceData> replaces = new List<ReplaceData>() {
                                        new ReplaceData { param = "%objid%", value = SelectedViewer },
                                        new ReplaceData { param = "%value%", value = data.check_id }
                                    };

                                sql = ReplaceSqlParam(sql, replaces.ToArray());
                                Msg msg = new Msg("POSVIEWER", int.Parse(SelectedViewer), "GET_DETAIL_CHECK");
                                msg.SetParam("sql", strToHex(sql));
                                SetSenderParamMsg(msg, SelectedViewer);

                                _connections[SelectedViewer].SendReact(msg.ToString());
                            }
                            else
                            {
                                PosMainForm.Logging.Error("ERROR.MainQuery has not child query");
                            }
                            CurrentCamera = GetCurrentCameraId(SelectedViewer);
                            res = data.checkDate;
                        }
                    }
                    catch (Exception ex)
                    {
                        PosMainForm.Logging.Error(ex.Message);
                    }
                }
                if (res != null)
                {
                    goVideo(CurrentCamera, res.Value.ToLocalTime());
                }
            }
        }

        /// <summary>
        /// A check change caused by a double click is undone here, so double-clicking a viewer
        /// selects it without toggling its check box.
        /// </summary>
        private void listViewViewer_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_ByDoubleClick == true)
            {
                e.NewValue = e.CurrentValue;	// Forbid the ItemCheck event
                m_ByDoubleClick = false;		// Reset the status
                // Mono changes the check whatever NewValue says, so it is set back after that.
                BeginInvoke((MethodInvoker)(() => _listViewViewer.Items[e.Index].Checked = e.CurrentValue == CheckState.Checked));
            }
        }

        /// <summary>
        /// A second click arms the double-click flag. A click on the status cell of an errored row
        /// shows the viewer name, address, a blank line and the error text; every click clears the
        /// master selection.
        /// </summary>
        private void listViewViewer_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Clicks == 2)
            {
                m_ByDoubleClick = true;			// Used in the ItemCheck event handler
            }
            var info = _listViewViewer.HitTest(e.Location);
            if (info.Item != null && info.SubItem != null)
            {
                int index = info.Item.SubItems.IndexOf(info.SubItem);
                if (index == 2 && info.Item.SubItems[index].Tag != null)
                {
                    var viewer = (PosViewer)info.Item.Tag;
                    var tag = (PosStatus)info.Item.SubItems[index].Tag;
                    if (tag == PosStatus.Error)
                    {
                        var errorText = string.Format("{0} [{1}]:{2}{2}{3}", viewer.BaseParams.Name, viewer.BaseParams.IpAddress, Environment.NewLine, info.Item.SubItems[index].Text);
                        MessageBox.Show(errorText, PosMainForm.Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            _listViewMasterViewer.SelectedIndices.Clear();
        }

        private void listViewViewer_MouseUp(object sender, MouseEventArgs e)
        {
            // The flag only covers the double click itself, so a later single click toggles the
            // check as usual.
            m_ByDoubleClick = false;
        }

        private void listViewViewer_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Checking or unchecking a viewer re-evaluates the search button and busy animation.
            setControlState();
        }

        private void checkAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _listViewViewer.Items)
            {
                item.Checked = true;
            }
        }

        private void uncheckAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _listViewViewer.Items)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// Makes a viewer the current one. In master mode the virtual list shows its downloaded
        /// rows and its first title's camera goes live; in detail-only mode its detail grid is
        /// rebuilt. The results tab gets its name and count in both cases.
        /// </summary>
        private void selectViewer(PosViewer viewer)
        {
            if (viewer != null)
            {
                SelectedViewer = viewer.BaseParams.Id;
                int count = 0;

                if (!_resultOnlyDetail)
                {
                    _listViewMasterViewer.VirtualListSize = GetCountAnswerSelectedViewer(SelectedViewer);
                    _listViewMasterViewer.VirtualMode = true;
                    _listViewMasterViewer.Refresh();
                    
                    if (_viewers.ContainsKey(SelectedViewer))
                    {
                        CurrentCamera = GetCurrentCameraId(SelectedViewer);
                        connectAndExecute(CurrentCamera, true, new Action(() =>
                        {
                            showCam(CurrentCamera);
                        }));
                    }

                    count = _listViewMasterViewer.VirtualListSize;
                }
                else
                {
                    processingDetailResult(viewer);
                    lock (_countReceiptsDetail)
                    {
                        count = _countReceiptsDetail.ContainsKey(SelectedViewer) ? _countReceiptsDetail[SelectedViewer].AllCount : 0;
                    }
                }
                showPrivateTab(true);
                _tabControl.SelectedTab = _tabPageTitlePrivate;
                // The viewer must be in _viewers, since the caption reads its name by key.
                _tabControl.SelectedTab.Text = string.Format("{0} [{1}]", _viewers[SelectedViewer].BaseParams.Name, count);

            }
        }

        private void listViewViewer_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var info = _listViewViewer.HitTest(e.Location);
            if (info.Item != null && info.SubItem != null && _listViewViewer.SelectedIndices.Count > 0)
            {
                var index = _listViewViewer.SelectedIndices[0];
                // The list row index is used directly as an index into _usedViewers, which relies
                // on Connect adding rows in that same order.
                selectViewer(_usedViewers[index]);
            }
        }

        private void camMonitor_OnVideoFrame(object sender, CamMonitorNativeLibrary._DCamMonitorEvents_OnVideoFrameEvent e)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                // The frame date is an OLE Automation date number, converted and stored on the UI
                // thread.
                _currentVideoFrameDate = DateTime.FromOADate(e.date);
            });
        }

        public void ReloadCamMonitorNative()
        {
            _camMonitor.ReloadCamMonitorNative();
        }

        private void timerAnimation_Tick(object sender, EventArgs e)
        {
            // The index wraps before use, so frames 0 to count-1 repeat every 70 ms tick.
            if (_currentAnimationStep == _imageListWait.Images.Count)
            {
                _currentAnimationStep = 0;
            }

            _pictureBoxProgress.Image = _imageListWait.Images[_currentAnimationStep];

            _currentAnimationStep++;
        }

        /// <summary>
        /// The Copy submenu is rebuilt on every opening, with one entry per non-empty cell of the
        /// current row; each entry copies only its own captured text.
        /// </summary>
        private void contextMenuStripDetail_Opening(object sender, CancelEventArgs e)
        {
            // Устанавливаем текст основного пункта
            _copyToolStripMenuItem.Text = PosMainForm.Localization.Copy;

            // Очищаем старые подменю (если контекст открывается повторно)
            _copyToolStripMenuItem.DropDownItems.Clear();

            if (_dataGridViewDetail.CurrentRow != null)
            {
                // Берём выбранную строку
                DataGridViewRow row = _dataGridViewDetail.CurrentRow;

                // Проходим по всем ячейкам
                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (cell.Value != null)
                    {
                        string cellText = cell.Value.ToString();

                        // Создаём под-пункт
                        ToolStripMenuItem subMenuItem = new ToolStripMenuItem(cellText);

                        // Подписываемся на клик, чтобы скопировать только это значение
                        subMenuItem.Click += (s, args) =>
                        {
                            Clipboard.SetText(cellText);
                        };

                        // Добавляем под-пункт в "Сopy"
                        _copyToolStripMenuItem.DropDownItems.Add(subMenuItem);
                    }
                }

            }
        }

        private void camMonitor_OnCameraSetup(object sender, CamMonitorNativeLibrary._DCamMonitorEvents_OnCameraSetupEvent e)
        {
            // Camera setup is allowed only for the camera last shown or played.
            e.canSetup = e.camId == _lastActiveCamera ? 1 : 0;
        }

        private int camMonitor_OnChangeCamInfo(object sender, CamMonitorNativeLibrary._DCamMonitorEvents_OnGotCamInfo e)
        {
            // Returns 1 for every camera info change.
            return 1;
        }
    }
}
