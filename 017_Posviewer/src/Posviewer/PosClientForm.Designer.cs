namespace Posviewer
{
    partial class PosClientForm
    {
        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.SplitContainer _splitContainer1;
        protected System.Windows.Forms.SplitContainer _splitContainer2;
        protected System.Windows.Forms.ListView _listViewViewer;
        protected System.Windows.Forms.Button _buttonSearch;
        protected System.Windows.Forms.ListView _listViewMasterViewer;
        protected System.Windows.Forms.ImageList _imageList1;
        protected System.Windows.Forms.TabControl _tabControl;
        protected System.Windows.Forms.TabPage _tabPageTitlePrivate;
        private System.Windows.Forms.ContextMenuStrip _contextMenuStripLitsViewTitles;
        private System.Windows.Forms.ToolStripMenuItem _checkAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _uncheckAllToolStripMenuItem;
        protected System.Windows.Forms.Panel _panel1;
        private System.Windows.Forms.Panel _cameraPanel;
        private CamMonitorNativeLibrary.CamMonitorControl _camMonitor;
        protected System.Windows.Forms.SplitContainer _splitContainer3;
        protected System.Windows.Forms.Panel _panelSearch;
        private System.Windows.Forms.DateTimePicker _timeTo;
        private System.Windows.Forms.DateTimePicker _timeFrom;
        private System.Windows.Forms.DateTimePicker _dateTo;
        private System.Windows.Forms.DateTimePicker _dateFrom;
        private System.Windows.Forms.Label _labelDateTimeTo;
        private System.Windows.Forms.Label _labelDateTimeFrom;
        protected System.Windows.Forms.Panel _panelSearchResultCaption;
        private System.Windows.Forms.Label _labelSearchResultCaption;
        private System.Windows.Forms.ImageList _imageListTabControls;
        private System.Windows.Forms.Button _buttonPrint;
        private System.Windows.Forms.Label _labelCaptionPos;
        private System.Windows.Forms.ProgressBar _progressBar1;
        private System.Windows.Forms.Panel _panelProgress;
        private System.Windows.Forms.Label _labelConnecting;
        private System.Windows.Forms.ImageList _imageListWait;
        private System.Windows.Forms.PictureBox _pictureBoxProgress;
        private System.Windows.Forms.Timer _timerAnimation;
        private System.Windows.Forms.ContextMenuStrip _contextMenuStripDetail;
        private System.Windows.Forms.ToolStripMenuItem _copyToolStripMenuItem;
        protected System.Windows.Forms.DataGridView _dataGridViewDetail;
        private System.Windows.Forms.ComboBox _comboBoxPosTitle;
        private System.Windows.Forms.PictureBox _pictureBox1;
        private System.Windows.Forms.Label _labelStringReportsList;
        private Posviewer.Common.ImageComboBox _comboQueryReports;
        private System.Windows.Forms.DataGridView _dataGridViewQueryParam;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewComboBoxColumn ColumnCombo;
        protected System.Windows.Forms.Button _cancelButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle column1CellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle columnComboCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosClientForm));
            this._splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._panelSearchResultCaption = new System.Windows.Forms.Panel();
            this._pictureBoxProgress = new System.Windows.Forms.PictureBox();
            this._labelSearchResultCaption = new System.Windows.Forms.Label();
            this._panelSearch = new System.Windows.Forms.Panel();
            this._cancelButton = new System.Windows.Forms.Button();
            this._dataGridViewQueryParam = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnCombo = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this._buttonSearch = new System.Windows.Forms.Button();
            this._labelStringReportsList = new System.Windows.Forms.Label();
            this._comboQueryReports = new Posviewer.Common.ImageComboBox();
            this._timeTo = new System.Windows.Forms.DateTimePicker();
            this._timeFrom = new System.Windows.Forms.DateTimePicker();
            this._dateTo = new System.Windows.Forms.DateTimePicker();
            this._dateFrom = new System.Windows.Forms.DateTimePicker();
            this._labelDateTimeTo = new System.Windows.Forms.Label();
            this._labelDateTimeFrom = new System.Windows.Forms.Label();
            this._splitContainer3 = new System.Windows.Forms.SplitContainer();
            this._tabControl = new System.Windows.Forms.TabControl();
            this._tabPageTitlePrivate = new System.Windows.Forms.TabPage();
            this._listViewMasterViewer = new System.Windows.Forms.ListView();
            this._imageListTabControls = new System.Windows.Forms.ImageList(this.components);
            this._listViewViewer = new System.Windows.Forms.ListView();
            this._contextMenuStripLitsViewTitles = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._checkAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._uncheckAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._imageList1 = new System.Windows.Forms.ImageList(this.components);
            this._splitContainer2 = new System.Windows.Forms.SplitContainer();
            this._cameraPanel = new System.Windows.Forms.Panel();
            this._panelProgress = new System.Windows.Forms.Panel();
            this._labelConnecting = new System.Windows.Forms.Label();
            this._progressBar1 = new System.Windows.Forms.ProgressBar();
            this._camMonitor = new CamMonitorNativeLibrary.CamMonitorControl(AccessToken);
            this._dataGridViewDetail = new System.Windows.Forms.DataGridView();
            this._contextMenuStripDetail = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._panel1 = new System.Windows.Forms.Panel();
            this._pictureBox1 = new System.Windows.Forms.PictureBox();
            this._comboBoxPosTitle = new System.Windows.Forms.ComboBox();
            this._buttonPrint = new System.Windows.Forms.Button();
            this._labelCaptionPos = new System.Windows.Forms.Label();
            this._imageListWait = new System.Windows.Forms.ImageList(this.components);
            this._timerAnimation = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer1)).BeginInit();
            this._splitContainer1.Panel1.SuspendLayout();
            this._splitContainer1.Panel2.SuspendLayout();
            this._splitContainer1.SuspendLayout();
            this._panelSearchResultCaption.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBoxProgress)).BeginInit();
            this._panelSearch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewQueryParam)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer3)).BeginInit();
            this._splitContainer3.Panel1.SuspendLayout();
            this._splitContainer3.Panel2.SuspendLayout();
            this._splitContainer3.SuspendLayout();
            this._tabControl.SuspendLayout();
            this._tabPageTitlePrivate.SuspendLayout();
            this._contextMenuStripLitsViewTitles.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer2)).BeginInit();
            this._splitContainer2.Panel1.SuspendLayout();
            this._splitContainer2.Panel2.SuspendLayout();
            this._splitContainer2.SuspendLayout();
            this._cameraPanel.SuspendLayout();
            this._panelProgress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewDetail)).BeginInit();
            this._contextMenuStripDetail.SuspendLayout();
            this._panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // _splitContainer1
            // 
            this._splitContainer1.BackColor = System.Drawing.Color.Silver;
            this._splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._splitContainer1.Location = new System.Drawing.Point(0, 0);
            this._splitContainer1.Name = "_splitContainer1";
            this._splitContainer1.Panel1.BackColor = System.Drawing.Color.Silver;
            this._splitContainer1.Panel1.Controls.Add(this._panelSearchResultCaption);
            this._splitContainer1.Panel1.Controls.Add(this._panelSearch);
            this._splitContainer1.Panel1.Controls.Add(this._splitContainer3);
            this._splitContainer1.Panel1MinSize = 370;
            this._splitContainer1.Panel2.BackColor = System.Drawing.Color.White;
            this._splitContainer1.Panel2.Controls.Add(this._splitContainer2);
            this._splitContainer1.Panel2.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this._splitContainer1.Size = new System.Drawing.Size(980, 560);
            this._splitContainer1.SplitterDistance = 370;
            this._splitContainer1.TabIndex = 0;
            // 
            // _panelSearchResultCaption
            // 
            this._panelSearchResultCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._panelSearchResultCaption.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._panelSearchResultCaption.Controls.Add(this._pictureBoxProgress);
            this._panelSearchResultCaption.Controls.Add(this._labelSearchResultCaption);
            this._panelSearchResultCaption.Location = new System.Drawing.Point(5, 127);
            this._panelSearchResultCaption.Name = "_panelSearchResultCaption";
            this._panelSearchResultCaption.Size = new System.Drawing.Size(363, 34);
            this._panelSearchResultCaption.TabIndex = 8;
            // 
            // _pictureBoxProgress
            // 
            this._pictureBoxProgress.Location = new System.Drawing.Point(51, 4);
            this._pictureBoxProgress.Name = "_pictureBoxProgress";
            this._pictureBoxProgress.Size = new System.Drawing.Size(24, 24);
            this._pictureBoxProgress.TabIndex = 15;
            this._pictureBoxProgress.TabStop = false;
            this._pictureBoxProgress.Visible = false;
            // 
            // _labelSearchResultCaption
            // 
            this._labelSearchResultCaption.Dock = System.Windows.Forms.DockStyle.Fill;
            this._labelSearchResultCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._labelSearchResultCaption.ForeColor = System.Drawing.Color.White;
            this._labelSearchResultCaption.Location = new System.Drawing.Point(0, 0);
            this._labelSearchResultCaption.Name = "_labelSearchResultCaption";
            this._labelSearchResultCaption.Size = new System.Drawing.Size(361, 32);
            this._labelSearchResultCaption.TabIndex = 0;
            this._labelSearchResultCaption.Text = "[Search result]";
            this._labelSearchResultCaption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._labelSearchResultCaption.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClientForm_MouseDown);
            // 
            // _panelSearch
            // 
            this._panelSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._panelSearch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._panelSearch.Controls.Add(this._cancelButton);
            this._panelSearch.Controls.Add(this._dataGridViewQueryParam);
            this._panelSearch.Controls.Add(this._buttonSearch);
            this._panelSearch.Controls.Add(this._labelStringReportsList);
            this._panelSearch.Controls.Add(this._comboQueryReports);
            this._panelSearch.Controls.Add(this._timeTo);
            this._panelSearch.Controls.Add(this._timeFrom);
            this._panelSearch.Controls.Add(this._dateTo);
            this._panelSearch.Controls.Add(this._dateFrom);
            this._panelSearch.Controls.Add(this._labelDateTimeTo);
            this._panelSearch.Controls.Add(this._labelDateTimeFrom);
            this._panelSearch.Location = new System.Drawing.Point(5, 6);
            this._panelSearch.Name = "_panelSearch";
            this._panelSearch.Size = new System.Drawing.Size(362, 117);
            this._panelSearch.TabIndex = 7;
            this._panelSearch.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClientForm_MouseDown);
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.Enabled = false;
            this._cancelButton.Location = new System.Drawing.Point(272, 78);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 4;
            this._cancelButton.Text = "[Cancel]";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _dataGridViewQueryParam
            // 
            this._dataGridViewQueryParam.AllowUserToAddRows = false;
            this._dataGridViewQueryParam.AllowUserToDeleteRows = false;
            this._dataGridViewQueryParam.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this._dataGridViewQueryParam.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._dataGridViewQueryParam.BackgroundColor = System.Drawing.Color.Silver;
            this._dataGridViewQueryParam.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dataGridViewQueryParam.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.ColumnCombo});
            this._dataGridViewQueryParam.GridColor = System.Drawing.SystemColors.WindowFrame;
            this._dataGridViewQueryParam.Location = new System.Drawing.Point(11, 99);
            this._dataGridViewQueryParam.Name = "_dataGridViewQueryParam";
            this._dataGridViewQueryParam.RowHeadersVisible = false;
            this._dataGridViewQueryParam.Size = new System.Drawing.Size(336, 100);
            this._dataGridViewQueryParam.TabIndex = 15;
            this._dataGridViewQueryParam.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewQueryParam_CellClick);
            this._dataGridViewQueryParam.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dataGridViewQueryParam_EditingControlShowing);
            this._dataGridViewQueryParam.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridViewQueryParam_DataError);
            this._dataGridViewQueryParam.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dataGridView1_EditingControlShowing);
            // 
            // Column1
            // 
            column1CellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            column1CellStyle.BackColor = System.Drawing.Color.Silver;
            column1CellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            column1CellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            column1CellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            column1CellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            column1CellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.Column1.DefaultCellStyle = column1CellStyle;
            this.Column1.HeaderText = "[Parameter]";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnCombo
            // 
            this.ColumnCombo.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnCombo.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.ColumnCombo.ReadOnly = false;
            columnComboCellStyle.BackColor = System.Drawing.Color.Silver;
            this.ColumnCombo.DefaultCellStyle = columnComboCellStyle;
            this.ColumnCombo.HeaderText = "[Value]";
            this.ColumnCombo.Name = "ColumnCombo";
            this.ColumnCombo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // _buttonSearch
            // 
            this._buttonSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._buttonSearch.Enabled = false;
            this._buttonSearch.Location = new System.Drawing.Point(272, 55);
            this._buttonSearch.Name = "_buttonSearch";
            this._buttonSearch.Size = new System.Drawing.Size(75, 23);
            this._buttonSearch.TabIndex = 0;
            this._buttonSearch.Text = "[Search]";
            this._buttonSearch.UseVisualStyleBackColor = true;
            this._buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // _labelStringReportsList
            // 
            this._labelStringReportsList.AutoSize = true;
            this._labelStringReportsList.ForeColor = System.Drawing.Color.White;
            this._labelStringReportsList.Location = new System.Drawing.Point(8, 12);
            this._labelStringReportsList.Name = "_labelStringReportsList";
            this._labelStringReportsList.Size = new System.Drawing.Size(67, 13);
            this._labelStringReportsList.TabIndex = 14;
            this._labelStringReportsList.Text = "[List_reports]";
            // 
            // _comboQueryReports
            // 
            this._comboQueryReports.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._comboQueryReports.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this._comboQueryReports.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this._comboQueryReports.BackColor = System.Drawing.SystemColors.Window;
            this._comboQueryReports.DropDownWidth = 220;
            this._comboQueryReports.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._comboQueryReports.FormattingEnabled = true;
            this._comboQueryReports.Location = new System.Drawing.Point(11, 28);
            this._comboQueryReports.Name = "_comboQueryReports";
            this._comboQueryReports.Size = new System.Drawing.Size(336, 21);
            this._comboQueryReports.TabIndex = 13;
            this._comboQueryReports.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboQueryReports.SelectedIndexChanged += new System.EventHandler(this.comboQueryReports_SelectedIndexChanged);
            // 
            // _timeTo
            // 
            this._timeTo.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this._timeTo.Location = new System.Drawing.Point(194, 81);
            this._timeTo.Name = "_timeTo";
            this._timeTo.ShowUpDown = true;
            this._timeTo.Size = new System.Drawing.Size(75, 20);
            this._timeTo.TabIndex = 12;
            // 
            // _timeFrom
            // 
            this._timeFrom.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this._timeFrom.Location = new System.Drawing.Point(194, 55);
            this._timeFrom.Name = "_timeFrom";
            this._timeFrom.ShowUpDown = true;
            this._timeFrom.Size = new System.Drawing.Size(75, 20);
            this._timeFrom.TabIndex = 11;
            // 
            // _dateTo
            // 
            this._dateTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this._dateTo.Location = new System.Drawing.Point(93, 81);
            this._dateTo.Name = "_dateTo";
            this._dateTo.Size = new System.Drawing.Size(94, 20);
            this._dateTo.TabIndex = 10;
            // 
            // _dateFrom
            // 
            this._dateFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this._dateFrom.Location = new System.Drawing.Point(93, 55);
            this._dateFrom.Name = "_dateFrom";
            this._dateFrom.Size = new System.Drawing.Size(95, 20);
            this._dateFrom.TabIndex = 9;
            // 
            // _labelDateTimeTo
            // 
            this._labelDateTimeTo.ForeColor = System.Drawing.Color.White;
            this._labelDateTimeTo.Location = new System.Drawing.Point(10, 81);
            this._labelDateTimeTo.Name = "_labelDateTimeTo";
            this._labelDateTimeTo.Size = new System.Drawing.Size(80, 13);
            this._labelDateTimeTo.TabIndex = 8;
            this._labelDateTimeTo.Text = "[to :]";
            this._labelDateTimeTo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._labelDateTimeTo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClientForm_MouseDown);
            // 
            // _labelDateTimeFrom
            // 
            this._labelDateTimeFrom.ForeColor = System.Drawing.Color.White;
            this._labelDateTimeFrom.Location = new System.Drawing.Point(10, 57);
            this._labelDateTimeFrom.Name = "_labelDateTimeFrom";
            this._labelDateTimeFrom.Size = new System.Drawing.Size(80, 13);
            this._labelDateTimeFrom.TabIndex = 7;
            this._labelDateTimeFrom.Text = "[From :]";
            this._labelDateTimeFrom.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._labelDateTimeFrom.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClientForm_MouseDown);
            // 
            // _splitContainer3
            // 
            this._splitContainer3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._splitContainer3.BackColor = System.Drawing.Color.Silver;
            this._splitContainer3.Location = new System.Drawing.Point(0, 167);
            this._splitContainer3.Name = "_splitContainer3";
            this._splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this._splitContainer3.Panel1.BackColor = System.Drawing.Color.Silver;
            this._splitContainer3.Panel1.Controls.Add(this._tabControl);
            this._splitContainer3.Panel1.Padding = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this._splitContainer3.Panel2.Controls.Add(this._listViewViewer);
            this._splitContainer3.Panel2.Padding = new System.Windows.Forms.Padding(3, 3, 0, 7);
            this._splitContainer3.Size = new System.Drawing.Size(367, 396);
            this._splitContainer3.SplitterDistance = 213;
            this._splitContainer3.SplitterWidth = 2;
            this._splitContainer3.TabIndex = 6;
            // 
            // _tabControl
            // 
            this._tabControl.Controls.Add(this._tabPageTitlePrivate);
            this._tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tabControl.ImageList = this._imageListTabControls;
            this._tabControl.Location = new System.Drawing.Point(3, 3);
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.Size = new System.Drawing.Size(364, 207);
            this._tabControl.TabIndex = 5;
            this._tabControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClientForm_MouseDown);
            // 
            // _tabPageTitlePrivate
            // 
            this._tabPageTitlePrivate.Controls.Add(this._listViewMasterViewer);
            this._tabPageTitlePrivate.ImageIndex = 0;
            this._tabPageTitlePrivate.Location = new System.Drawing.Point(4, 23);
            this._tabPageTitlePrivate.Name = "_tabPageTitlePrivate";
            this._tabPageTitlePrivate.Size = new System.Drawing.Size(356, 180);
            this._tabPageTitlePrivate.TabIndex = 0;
            this._tabPageTitlePrivate.Text = "tabPage1";
            this._tabPageTitlePrivate.UseVisualStyleBackColor = true;
            // 
            // _listViewMasterViewer
            // 
            this._listViewMasterViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._listViewMasterViewer.FullRowSelect = true;
            this._listViewMasterViewer.GridLines = true;
            this._listViewMasterViewer.HideSelection = false;
            this._listViewMasterViewer.Location = new System.Drawing.Point(0, 0);
            this._listViewMasterViewer.MultiSelect = false;
            this._listViewMasterViewer.Name = "_listViewMasterViewer";
            this._listViewMasterViewer.Size = new System.Drawing.Size(356, 180);
            this._listViewMasterViewer.TabIndex = 3;
            this._listViewMasterViewer.UseCompatibleStateImageBehavior = false;
            this._listViewMasterViewer.View = System.Windows.Forms.View.Details;
            this._listViewMasterViewer.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listViewMasterTitle_RetrieveVirtualItem);
            this._listViewMasterViewer.DoubleClick += new System.EventHandler(this.listViewMasterTitle_DoubleClick);
            this._listViewMasterViewer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewMasterTitle_KeyDown);
            this._listViewMasterViewer.Resize += new System.EventHandler(this.listViewMasterViewer_Resize);
            // 
            // _imageListTabControls
            // 
            this._imageListTabControls.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this._imageListTabControls.ImageSize = new System.Drawing.Size(16, 16);
            this._imageListTabControls.TransparentColor = System.Drawing.Color.White;
            // 
            // _listViewViewer
            // 
            this._listViewViewer.CheckBoxes = true;
            this._listViewViewer.ContextMenuStrip = this._contextMenuStripLitsViewTitles;
            this._listViewViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._listViewViewer.FullRowSelect = true;
            this._listViewViewer.GridLines = true;
            this._listViewViewer.HideSelection = false;
            this._listViewViewer.Location = new System.Drawing.Point(3, 3);
            this._listViewViewer.MultiSelect = false;
            this._listViewViewer.Name = "_listViewViewer";
            this._listViewViewer.ShowGroups = false;
            this._listViewViewer.Size = new System.Drawing.Size(364, 171);
            this._listViewViewer.SmallImageList = this._imageList1;
            this._listViewViewer.TabIndex = 2;
            this._listViewViewer.UseCompatibleStateImageBehavior = false;
            this._listViewViewer.View = System.Windows.Forms.View.Details;
            this._listViewViewer.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewViewer_ItemCheck);
            this._listViewViewer.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewViewer_ItemChecked);
            this._listViewViewer.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewViewer_MouseDoubleClick);
            this._listViewViewer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listViewViewer_MouseDown);
            this._listViewViewer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listViewViewer_MouseMove);
            this._listViewViewer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewViewer_MouseUp);
            this._listViewViewer.Resize += new System.EventHandler(this.listViewViewer_Resize);
            // 
            // _contextMenuStripLitsViewTitles
            // 
            this._contextMenuStripLitsViewTitles.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._checkAllToolStripMenuItem,
            this._uncheckAllToolStripMenuItem});
            this._contextMenuStripLitsViewTitles.Name = "contextMenuStripLitsViewTitles";
            this._contextMenuStripLitsViewTitles.Size = new System.Drawing.Size(136, 48);
            this._contextMenuStripLitsViewTitles.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripLitsViewTitles_Opening);
            // 
            // _checkAllToolStripMenuItem
            // 
            this._checkAllToolStripMenuItem.Name = "_checkAllToolStripMenuItem";
            this._checkAllToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this._checkAllToolStripMenuItem.Text = "Check all";
            this._checkAllToolStripMenuItem.Click += new System.EventHandler(this.checkAllToolStripMenuItem_Click);
            // 
            // _uncheckAllToolStripMenuItem
            // 
            this._uncheckAllToolStripMenuItem.Name = "_uncheckAllToolStripMenuItem";
            this._uncheckAllToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
            this._uncheckAllToolStripMenuItem.Text = "Uncheck all";
            this._uncheckAllToolStripMenuItem.Click += new System.EventHandler(this.uncheckAllToolStripMenuItem_Click);
            // 
            // _imageList1
            // 
            this._imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this._imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this._imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_imageList1.ImageStream")));
            this._imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this._imageList1.Images.SetKeyName(0, "disconnected.png");
            this._imageList1.Images.SetKeyName(1, "connected.png");
            this._imageList1.Images.SetKeyName(2, "9.png");
            this._imageList1.Images.SetKeyName(3, "10.png");
            this._imageList1.Images.SetKeyName(4, "11.png");
            this._imageList1.Images.SetKeyName(5, "12.png");
            this._imageList1.Images.SetKeyName(6, "13.png");
            this._imageList1.Images.SetKeyName(7, "14.png");
            this._imageList1.Images.SetKeyName(8, "15.png");
            this._imageList1.Images.SetKeyName(9, "16.png");
            this._imageList1.Images.SetKeyName(10, "17.png");
            this._imageList1.Images.SetKeyName(11, "18.png");
            // 
            // _splitContainer2
            // 
            this._splitContainer2.BackColor = System.Drawing.Color.Silver;
            this._splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this._splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this._splitContainer2.Location = new System.Drawing.Point(3, 0);
            this._splitContainer2.Name = "_splitContainer2";
            this._splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this._splitContainer2.Panel1.Controls.Add(this._cameraPanel);
            this._splitContainer2.Panel1MinSize = 80;
            this._splitContainer2.Panel2.AutoScroll = true;
            this._splitContainer2.Panel2.AutoScrollMargin = new System.Drawing.Size(0, 10);
            this._splitContainer2.Panel2.Controls.Add(this._dataGridViewDetail);
            this._splitContainer2.Panel2.Controls.Add(this._panel1);
            this._splitContainer2.Panel2.Padding = new System.Windows.Forms.Padding(0, 3, 3, 5);
            this._splitContainer2.Panel2MinSize = 5;
            this._splitContainer2.Size = new System.Drawing.Size(603, 560);
            this._splitContainer2.SplitterDistance = 438;
            this._splitContainer2.SplitterWidth = 2;
            this._splitContainer2.TabIndex = 0;
            // 
            // _cameraPanel
            // 
            this._cameraPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._cameraPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._cameraPanel.Controls.Add(this._panelProgress);
            this._cameraPanel.Controls.Add(this._camMonitor);
            this._cameraPanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this._cameraPanel.Location = new System.Drawing.Point(0, 3);
            this._cameraPanel.Name = "cameraPanel";
            this._cameraPanel.Padding = new System.Windows.Forms.Padding(1);
            this._cameraPanel.Size = new System.Drawing.Size(600, 419);
            this._cameraPanel.TabIndex = 1;
            this._cameraPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClientForm_MouseDown);
            this._cameraPanel.Resize += new System.EventHandler(this.cameraPanel_Resize);
            // 
            // _panelProgress
            // 
            this._panelProgress.BackColor = System.Drawing.SystemColors.Control;
            this._panelProgress.Controls.Add(this._labelConnecting);
            this._panelProgress.Controls.Add(this._progressBar1);
            this._panelProgress.Location = new System.Drawing.Point(32, 38);
            this._panelProgress.Name = "_panelProgress";
            this._panelProgress.Size = new System.Drawing.Size(315, 52);
            this._panelProgress.TabIndex = 3;
            this._panelProgress.Visible = false;
            // 
            // _labelConnecting
            // 
            this._labelConnecting.AutoSize = true;
            this._labelConnecting.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._labelConnecting.Location = new System.Drawing.Point(112, 6);
            this._labelConnecting.Name = "_labelConnecting";
            this._labelConnecting.Size = new System.Drawing.Size(84, 15);
            this._labelConnecting.TabIndex = 3;
            this._labelConnecting.Text = "[Connecting...]";
            // 
            // _progressBar1
            // 
            this._progressBar1.Location = new System.Drawing.Point(6, 30);
            this._progressBar1.MarqueeAnimationSpeed = 30;
            this._progressBar1.Name = "_progressBar1";
            this._progressBar1.Size = new System.Drawing.Size(303, 13);
            this._progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this._progressBar1.TabIndex = 2;
            // 
            // _camMonitor
            // 
            this._camMonitor.BackColor = System.Drawing.Color.LightSteelBlue;
            this._camMonitor.Location = new System.Drawing.Point(185, 58);
            this._camMonitor.Name = "camMonitor";
            this._camMonitor.RestoreModeTimeout = 0U;
            this._camMonitor.Size = new System.Drawing.Size(273, 145);
            this._camMonitor.TabIndex = 1;
            this._camMonitor.OnCamListChange += new CamMonitorNativeLibrary._DCamMonitorEvents_OnCamListChangeEventHandler(this.camMonitor_OnCamListChange);
            this._camMonitor.DblClick += new CamMonitorNativeLibrary._DCamMonitorEvents_DblClickEventHandler(this.camMonitor_DblClick);
            this._camMonitor.OnVideoFrame += new CamMonitorNativeLibrary._DCamMonitorEvents_OnVideoFrameEventHandler(this.camMonitor_OnVideoFrame);
            // 
            // _dataGridViewDetail
            // 
            this._dataGridViewDetail.AllowUserToAddRows = false;
            this._dataGridViewDetail.AllowUserToDeleteRows = false;
            this._dataGridViewDetail.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this._dataGridViewDetail.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this._dataGridViewDetail.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._dataGridViewDetail.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dataGridViewDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this._dataGridViewDetail.ContextMenuStrip = this._contextMenuStripDetail;
            this._dataGridViewDetail.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this._dataGridViewDetail.GridColor = System.Drawing.SystemColors.ButtonHighlight;
            this._dataGridViewDetail.Location = new System.Drawing.Point(4, 39);
            this._dataGridViewDetail.Margin = new System.Windows.Forms.Padding(0);
            this._dataGridViewDetail.MultiSelect = false;
            this._dataGridViewDetail.Name = "_dataGridViewDetail";
            this._dataGridViewDetail.RowHeadersVisible = false;
            this._dataGridViewDetail.RowTemplate.ReadOnly = true;
            this._dataGridViewDetail.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._dataGridViewDetail.Size = new System.Drawing.Size(593, 74);
            this._dataGridViewDetail.TabIndex = 4;
            this._dataGridViewDetail.DoubleClick += new System.EventHandler(this._dataGridViewDetail_DoubleClick);
            this._dataGridViewDetail.KeyDown += new System.Windows.Forms.KeyEventHandler(this._dataGridViewDetail_KeyDown);
            this._dataGridViewDetail.MouseDown += new System.Windows.Forms.MouseEventHandler(this._dataGridViewDetail_MouseDown);
            this._dataGridViewDetail.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this._dataGridViewDetail_RowPrePaint);
            // 
            // _contextMenuStripDetail
            // 
            this._contextMenuStripDetail.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._copyToolStripMenuItem});
            this._contextMenuStripDetail.Name = "contextMenuStripDetail";
            this._contextMenuStripDetail.Size = new System.Drawing.Size(103, 26);
            this._contextMenuStripDetail.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripDetail_Opening);
            // 
            // _copyToolStripMenuItem
            // 
            this._copyToolStripMenuItem.Name = "_copyToolStripMenuItem";
            this._copyToolStripMenuItem.Size = new System.Drawing.Size(102, 22);
            this._copyToolStripMenuItem.Text = "Copy";
            // 
            // _panel1
            // 
            this._panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._panel1.Controls.Add(this._pictureBox1);
            this._panel1.Controls.Add(this._comboBoxPosTitle);
            this._panel1.Controls.Add(this._buttonPrint);
            this._panel1.Controls.Add(this._labelCaptionPos);
            this._panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this._panel1.Location = new System.Drawing.Point(0, 0);
            this._panel1.Name = "_panel1";
            this._panel1.Size = new System.Drawing.Size(603, 32);
            this._panel1.TabIndex = 4;
            this._panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClientForm_MouseDown);
            // 
            // _pictureBox1
            // 
            this._pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("_pictureBox1.Image")));
            this._pictureBox1.Location = new System.Drawing.Point(60, 6);
            this._pictureBox1.Name = "_pictureBox1";
            this._pictureBox1.Size = new System.Drawing.Size(21, 21);
            this._pictureBox1.TabIndex = 4;
            this._pictureBox1.TabStop = false;
            // 
            // _comboBoxPosTitle
            // 
            this._comboBoxPosTitle.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this._comboBoxPosTitle.BackColor = System.Drawing.SystemColors.Window;
            this._comboBoxPosTitle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._comboBoxPosTitle.FormattingEnabled = true;
            this._comboBoxPosTitle.Location = new System.Drawing.Point(85, 6);
            this._comboBoxPosTitle.Name = "_comboBoxPosTitle";
            this._comboBoxPosTitle.Size = new System.Drawing.Size(182, 21);
            this._comboBoxPosTitle.Sorted = false;
            this._comboBoxPosTitle.TabIndex = 3;
            this._comboBoxPosTitle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxPosTitle.SelectionChangeCommitted += new System.EventHandler(this.ComboBoxPosTitle_SelectionChangeCommitted);
            // 
            // _buttonPrint
            // 
            this._buttonPrint.Location = new System.Drawing.Point(3, 4);
            this._buttonPrint.Name = "_buttonPrint";
            this._buttonPrint.Size = new System.Drawing.Size(35, 23);
            this._buttonPrint.TabIndex = 0;
            this._buttonPrint.UseVisualStyleBackColor = true;
            this._buttonPrint.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this._buttonPrint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this._buttonPrint.Click += new System.EventHandler(this.buttonPrint_Click);
            // 
            // _labelCaptionPos
            // 
            this._labelCaptionPos.Dock = System.Windows.Forms.DockStyle.Fill;
            this._labelCaptionPos.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._labelCaptionPos.ForeColor = System.Drawing.Color.White;
            this._labelCaptionPos.Location = new System.Drawing.Point(0, 0);
            this._labelCaptionPos.Name = "_labelCaptionPos";
            this._labelCaptionPos.Size = new System.Drawing.Size(601, 30);
            this._labelCaptionPos.TabIndex = 1;
            this._labelCaptionPos.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._labelCaptionPos.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClientForm_MouseDown);
            // 
            // _imageListWait
            // 
            this._imageListWait.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_imageListWait.ImageStream")));
            this._imageListWait.TransparentColor = System.Drawing.Color.Transparent;
            this._imageListWait.Images.SetKeyName(0, "Loading line_00000.png");
            this._imageListWait.Images.SetKeyName(1, "Loading line_00001.png");
            this._imageListWait.Images.SetKeyName(2, "Loading line_00002.png");
            this._imageListWait.Images.SetKeyName(3, "Loading line_00003.png");
            this._imageListWait.Images.SetKeyName(4, "Loading line_00004.png");
            this._imageListWait.Images.SetKeyName(5, "Loading line_00005.png");
            this._imageListWait.Images.SetKeyName(6, "Loading line_00006.png");
            this._imageListWait.Images.SetKeyName(7, "Loading line_00007.png");
            this._imageListWait.Images.SetKeyName(8, "Loading line_00008.png");
            this._imageListWait.Images.SetKeyName(9, "Loading line_00009.png");
            this._imageListWait.Images.SetKeyName(10, "Loading line_00010.png");
            // 
            // _timerAnimation
            // 
            this._timerAnimation.Interval = 70;
            this._timerAnimation.Tick += new System.EventHandler(this.timerAnimation_Tick);
            // 
            // PosClientForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(980, 560);
            this.Controls.Add(this._splitContainer1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PosClientForm";
            this.Text = "PosClientForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ClientForm_FormClosing);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ClientForm_MouseDown);
            this._splitContainer1.Panel1.ResumeLayout(false);
            this._splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer1)).EndInit();
            this._splitContainer1.ResumeLayout(false);
            this._panelSearchResultCaption.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pictureBoxProgress)).EndInit();
            this._panelSearch.ResumeLayout(false);
            this._panelSearch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewQueryParam)).EndInit();
            this._splitContainer3.Panel1.ResumeLayout(false);
            this._splitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer3)).EndInit();
            this._splitContainer3.ResumeLayout(false);
            this._tabControl.ResumeLayout(false);
            this._tabPageTitlePrivate.ResumeLayout(false);
            this._contextMenuStripLitsViewTitles.ResumeLayout(false);
            this._splitContainer2.Panel1.ResumeLayout(false);
            this._splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._splitContainer2)).EndInit();
            this._splitContainer2.ResumeLayout(false);
            this._cameraPanel.ResumeLayout(false);
            this._panelProgress.ResumeLayout(false);
            this._panelProgress.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridViewDetail)).EndInit();
            this._contextMenuStripDetail.ResumeLayout(false);
            this._panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
