namespace PosAggregatorSetup
{
    using System.Drawing;

    using System.ComponentModel;
    using System.Windows.Forms;

    partial class MdlSetupUserCtrl
    {
        private IContainer components = null;
        private DataGridView slavesGridView;
        private Label userLabel;
        private TextBox userTextBox;
        private TextBox passwordTextBox;
        private Label passwordLabel;
        private Button applySettingsButton;
        private TextBox timeoutTextBox;
        private Label timeoutLabel;
        private Label activeLabel;
        private CheckBox activeCheckBox;
        private DataGridViewTextBoxColumn _slave;
        private DataGridViewTextBoxColumn _connectionString;
        private DataGridViewTextBoxColumn _user;
        private DataGridViewTextBoxColumn _password;
        private DataGridViewTextBoxColumn _timeout;
        private DataGridViewCheckBoxColumn _active;
        private DataGridViewButtonColumn _browse;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(MdlSetupUserCtrl));
            var dataGridViewCellStyle = new DataGridViewCellStyle();
            this.slavesGridView = new DataGridView();
            this._slave = new DataGridViewTextBoxColumn();
            this._connectionString = new DataGridViewTextBoxColumn();
            this._user = new DataGridViewTextBoxColumn();
            this._password = new DataGridViewTextBoxColumn();
            this._timeout = new DataGridViewTextBoxColumn();
            this._active = new DataGridViewCheckBoxColumn();
            this._browse = new DataGridViewButtonColumn();
            this.userLabel = new Label();
            this.userTextBox = new TextBox();
            this.passwordTextBox = new TextBox();
            this.passwordLabel = new Label();
            this.applySettingsButton = new Button();
            this.timeoutTextBox = new TextBox();
            this.timeoutLabel = new Label();
            this.activeLabel = new Label();
            this.activeCheckBox = new CheckBox();
            this.labelDeepStorage = new System.Windows.Forms.Label();
            this.numericUpDownDeepStorage = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.slavesGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeepStorage)).BeginInit();
            this.SuspendLayout();
            // 
            // slavesGridView
            // 
            this.slavesGridView.AllowUserToAddRows = false;
            this.slavesGridView.AllowUserToDeleteRows = false;
            this.slavesGridView.AllowUserToResizeRows = false;
            this.slavesGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.slavesGridView.Columns.AddRange(
                this._slave,
                this._connectionString,
                this._user,
                this._password,
                this._timeout,
                this._active,
                this._browse
            );
            resources.ApplyResources(this.slavesGridView, "slavesGridView");
            this.slavesGridView.Name = "slavesGridView";
            this.slavesGridView.CellClick += this.slavesGridView_CellClick;
            this.slavesGridView.CellContentClick += this.slavesGridView_CellContentClick;
            this.slavesGridView.CellEndEdit += this.slavesGridView_CellEndEdit;
            this.slavesGridView.CellFormatting += this.slavesGridView_CellFormatting;
            this.slavesGridView.CellValidating += this.slavesGridView_CellValidating;
            this.slavesGridView.EditingControlShowing += this.slavesGridView_EditingControlShowing;
            this.slavesGridView.SelectionChanged += this.slavesGridView_SelectionChanged;
            // 
            // _slave
            // 
            this._slave.DataPropertyName = "Slave";
            resources.ApplyResources(this._slave, "_slave");
            this._slave.Name = "_slave";
            this._slave.ReadOnly = true;
            this._slave.Resizable = DataGridViewTriState.True;
            // 
            // _connectionString
            // 
            this._connectionString.DataPropertyName = "ConnectionString";
            this._connectionString.FillWeight = 120F;
            resources.ApplyResources(this._connectionString, "_connectionString");
            this._connectionString.Name = "_connectionString";
            // 
            // _user
            // 
            this._user.DataPropertyName = "User";
            this._user.FillWeight = 70F;
            resources.ApplyResources(this._user, "_user");
            this._user.Name = "_user";
            // 
            // _password
            // 
            this._password.DataPropertyName = "Password";
            this._password.FillWeight = 70F;
            resources.ApplyResources(this._password, "_password");
            this._password.Name = "_password";
            // 
            // _timeout
            // 
            this._timeout.DataPropertyName = "Timeout";
            dataGridViewCellStyle.Format = "######";
            dataGridViewCellStyle.NullValue = "0";
            this._timeout.DefaultCellStyle = dataGridViewCellStyle;
            this._timeout.FillWeight = 50F;
            resources.ApplyResources(this._timeout, "_timeout");
            this._timeout.Name = "_timeout";
            // 
            // _active
            // 
            this._active.DataPropertyName = "Active";
            this._active.FillWeight = 50F;
            resources.ApplyResources(this._active, "_active");
            this._active.Name = "_active";
            // 
            // _browse
            // 
            this._browse.FillWeight = 50F;
            resources.ApplyResources(this._browse, "_browse");
            this._browse.Name = "_browse";
            // 
            // userLabel
            // 
            resources.ApplyResources(this.userLabel, "userLabel");
            this.userLabel.Name = "userLabel";
            // 
            // userTextBox
            // 
            resources.ApplyResources(this.userTextBox, "userTextBox");
            this.userTextBox.Name = "userTextBox";
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // applySettingsButton
            // 
            resources.ApplyResources(this.applySettingsButton, "applySettingsButton");
            this.applySettingsButton.Name = "applySettingsButton";
            this.applySettingsButton.UseVisualStyleBackColor = true;
            this.applySettingsButton.Click += this.ApplySettingsButton_Click;
            // 
            // timeoutTextBox
            // 
            resources.ApplyResources(this.timeoutTextBox, "timeoutTextBox");
            this.timeoutTextBox.Name = "timeoutTextBox";
            // 
            // timeoutLabel
            // 
            resources.ApplyResources(this.timeoutLabel, "timeoutLabel");
            this.timeoutLabel.Name = "timeoutLabel";
            // 
            // activeLabel
            // 
            resources.ApplyResources(this.activeLabel, "activeLabel");
            this.activeLabel.Name = "activeLabel";
            // 
            // activeCheckBox
            // 
            resources.ApplyResources(this.activeCheckBox, "activeCheckBox");
            this.activeCheckBox.Name = "activeCheckBox";
            this.activeCheckBox.UseVisualStyleBackColor = true;
            // 
            // labelDeepStorage
            // 
            resources.ApplyResources(this.labelDeepStorage, "labelDeepStorage");
            this.labelDeepStorage.Name = "labelDeepStorage";
            // 
            // numericUpDownDeepStorage
            // 
            resources.ApplyResources(this.numericUpDownDeepStorage, "numericUpDownDeepStorage");
            this.numericUpDownDeepStorage.Maximum = new decimal(new int[] {
            36500,
            0,
            0,
            0});
            this.numericUpDownDeepStorage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownDeepStorage.Name = "numericUpDownDeepStorage";
            this.numericUpDownDeepStorage.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(206, 206, 255);
            this.Controls.Add(this.numericUpDownDeepStorage);
            this.Controls.Add(this.labelDeepStorage);
            this.Controls.Add(this.activeCheckBox);
            this.Controls.Add(this.activeLabel);
            this.Controls.Add(this.timeoutTextBox);
            this.Controls.Add(this.timeoutLabel);
            this.Controls.Add(this.applySettingsButton);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.userTextBox);
            this.Controls.Add(this.userLabel);
            this.Controls.Add(this.slavesGridView);
            this.Name = "MdlSetupUserCtrl";
            ((System.ComponentModel.ISupportInitialize)(this.slavesGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeepStorage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private Label labelDeepStorage;
        private NumericUpDown numericUpDownDeepStorage;

        #endregion
    }
}
