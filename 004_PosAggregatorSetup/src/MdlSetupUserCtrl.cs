/*
 * Presents one grid row per slave server, built in Initialize by joining the slave list with any
 * stored server settings, and turns the rows back into server messages in GetServers. Rows are
 * DBConnection objects bound to the grid, and the handlers keep each row's User and Password in
 * step with the User ID and Password keys of its connection string, whether the change comes from
 * a cell edit, the connection dialog or the side fields. Selecting rows fills the side fields with
 * the values the selection shares, and Apply writes the non-empty ones to every selected row.
 * Passwords are masked both in their column and inside the shown connection string.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using DRAREREX.LocalizationForm;
using DRAREREX.Misc;
using OemInfoNativeLibrary;

namespace PosAggregatorSetup
{
    public partial class MdlSetupUserCtrl : UserControl
    {
        private static readonly string DEFAULT_SQL_INSTANCE = "SQLEXPRESS";
        private static readonly string DEFAULT_DATABASE = "pos";
        private static readonly string DEFAULT_CONNECTION_STRING = @"{0}\{1}";
        private static readonly string DEFAULT_USER = string.Empty;
        private static readonly string DEFAULT_PASSWORD = string.Empty;

        private const int MAX_PORTS = 255;
        /// <summary>
        /// Timeout given to slaves with no stored settings, and used when Apply gets a zero or
        /// unparsable timeout.
        /// </summary>
        private const uint DEFAULT_TIMEOUT_MILLISECONDS = 300;

        private const char PASSWORD_CHAR = '*';

        public MdlSetupUserCtrl()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so it replaces the background color set in the
            // designer.
            BackColor = OemInfo.Get_Oem_Product_Color();

            UILocalizer.Get().Localize(this);
        }

        /// <summary>
        /// The NumericUpDown is ranged 1 to 36500 in the designer, so setting a value outside that
        /// range throws ArgumentOutOfRangeException, and the getter truncates the decimal to int.
        /// </summary>
        public int Days
        {
            get
            {
                return (int) numericUpDownDeepStorage.Value;
            }
            set
            {
                numericUpDownDeepStorage.Value = value;
            }
        }

        private string MakeDefaultConnectionString(string server)
        {
            return string.Format(DEFAULT_CONNECTION_STRING, server, DEFAULT_SQL_INSTANCE);
        }

        /// <summary>
        /// Builds a SQLOLEDB string aimed at the SQLEXPRESS instance on the given server, catalog
        /// pos, with the empty default user and password; Initialize uses it only for slaves that
        /// have no stored settings.
        /// </summary>
        private string MakeConnectionString(string server)
        {
            return string.Format(
                @"Provider=SQLOLEDB.1;Password={4};Persist Security Info=True;User ID={3};Initial Catalog={2};Data Source={0}\sqlexpress;Extended Properties='Server={0}\SQLEXPRESS;Database={2}\'",
                server, DEFAULT_SQL_INSTANCE, DEFAULT_DATABASE, DEFAULT_USER, DEFAULT_PASSWORD);
        }

        /// <summary>
        /// Each slave id is matched to the server message whose slave parameter equals it, and
        /// SingleOrDefault throws if two servers name the same slave. Unmatched slaves get a new
        /// Guid, flags 0, the default connection string and timeout, and Active false, while
        /// servers naming no listed slave are dropped. Example: slaves B and A with stored settings
        /// only for A give rows A (stored values) and B (defaults), sorted by Slave.
        /// </summary>
        public void Initialize(IEnumerable<Msg> servers, IEnumerable<Msg> slaves)
        {
            var slavesGridSource =
                slaves.Select(s => s.GetParam("id"))
                    .ToList()
                    .Select(name => new {name, server = servers.Where(s => name == s.GetParam("slave")).SingleOrDefault()})
                    .Select(
                        e =>
                            new DBConnection(e.server != null ? e.server.GetParamAsGuid("guid") : Guid.NewGuid(),
                                e.server != null ? e.server.GetParamAsInt32("flags") : 0)
                            {
                                Slave = e.name,
                                ConnectionString = e.server != null ? e.server.GetParam("connectionstring") : MakeConnectionString(e.name),
                                User = e.server != null ? e.server.GetParam("user") : DEFAULT_USER,
                                Password = e.server != null ? e.server.GetParam("password") : DEFAULT_PASSWORD,
                                Timeout = (uint) (e.server != null ? e.server.GetParamAsInt32("timeout") : (int) DEFAULT_TIMEOUT_MILLISECONDS),
                                Active = e.server != null ? e.server.GetParamAsInt32("active") != 0 : false
                            }).ToList();


            slavesGridView.DataSource = (from o in slavesGridSource
                orderby o.Slave
                select o).ToList();
            // Recomputes which side inputs are enabled for whatever selection the new binding
            // leaves.
            invalidateControlsState();
        }

        /// <summary>
        /// Packs one row into a SERVER/SETUP message whose id is the grid row index; guid and flags
        /// carry over unchanged from Initialize, so a saved server keeps its identity.
        /// </summary>
        private Msg createMsg(int index, DBConnection connection)
        {
            var msg = new Msg("SERVER", index.ToString(), "SETUP");
            msg.SetParam("slave", connection.Slave);
            msg.SetParam("connectionstring", connection.ConnectionString);
            msg.SetParam("user", connection.User);
            msg.SetParam("password", connection.Password);
            msg.SetParam("timeout", connection.Timeout);
            msg.SetParam("active", connection.Active);
            msg.SetParam("guid", connection.GetGuid());
            msg.SetParam("flags", connection.GetFlags());

            return msg;
        }

        public IEnumerable<Msg> GetServers()
        {
            // Rows are read in grid order, so message ids run 0, 1, 2 in the sorted Slave order,
            // not in any stored order.
            return (from DataGridViewRow r in slavesGridView.Rows select createMsg(r.Index, r.DataBoundItem as DBConnection)).ToList();
        }

        private void slavesGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only the browse button column opens the connection dialog, and header clicks, which
            // have RowIndex -1, are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex != slavesGridView.Columns["_browse"].Index)
                return;

            var row = slavesGridView.Rows[e.RowIndex].DataBoundItem as DBConnection;

            var connectionString = DRAREREXPromptConnectionString.Prompt(row.ConnectionString,this);
            // An empty result leaves the row unchanged.
            if (!string.IsNullOrEmpty(connectionString))
            {
                row.ConnectionString = connectionString;

                // User and Password are read back from the chosen string, so the grid columns show
                // what the new string holds.
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = row.ConnectionString };
                row.Password = builder.ContainsKey("Password") ? builder["Password"] as string : string.Empty;
                row.User = builder.ContainsKey("User ID") ? builder["User ID"] as string : string.Empty;
            }

            slavesGridView.Refresh();
        }

        /// <summary>
        /// An empty text box or an indeterminate check box leaves that value as each row has it, so
        /// mixed values that SelectionChanged shows as blank are not overwritten.
        /// </summary>
        private void ApplySettingsButton_Click(object sender, EventArgs e)
        {
            foreach (var o in slavesGridView.SelectedRows.Cast<DataGridViewRow>())
            {
                var row = o.DataBoundItem as DBConnection;
                var builder = new DbConnectionStringBuilder { ConnectionString = row.ConnectionString };

                if (!string.IsNullOrEmpty(userTextBox.Text))
                {
                    row.User = userTextBox.Text;
                    builder["User ID"] = userTextBox.Text;
                }

                if (!string.IsNullOrEmpty(passwordTextBox.Text))
                {
                    row.Password = passwordTextBox.Text;
                    builder["Password"] = passwordTextBox.Text;
                }

                // A timeout of 0, or text that is not a whole non-negative number, becomes the
                // default: "abc" or "0" gives 300, and "500" gives 500.
                if (!string.IsNullOrEmpty(timeoutTextBox.Text))
                {
                    uint t;

                    if (uint.TryParse(timeoutTextBox.Text, out t))
                    {
                        row.Timeout = t > 0 ? t : DEFAULT_TIMEOUT_MILLISECONDS;
                    }
                    else
                    {
                        row.Timeout = DEFAULT_TIMEOUT_MILLISECONDS;
                    }
                }

                if (activeCheckBox.CheckState != CheckState.Indeterminate)
                {
                    row.Active = activeCheckBox.CheckState == CheckState.Checked;
                }

                // Written back last, so the string carries any new User ID and Password.
                row.ConnectionString = builder.ConnectionString;
            }


            slavesGridView.Refresh();
        }

        private void slavesGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            Trace.WriteLine("slavesGridView_CellBeginEdit");
        }

        private void slavesGridView_SelectionChanged(object sender, EventArgs e)
        {
            // Each side field shows a value only when all selected rows share it; otherwise the
            // text box is cleared or the check box goes indeterminate. For example, two rows with
            // timeouts 300 and 500 leave the timeout box empty.
            var selectedRows = (from DataGridViewRow row in slavesGridView.SelectedRows select row.DataBoundItem as DBConnection).ToList();
            var first = selectedRows.FirstOrDefault();

            userTextBox.Text = first == null || selectedRows.Any(v => v.User != first.User) ? string.Empty : first.User;
            passwordTextBox.Text = first == null || selectedRows.Any(v => v.Password != first.Password) ? string.Empty : first.Password;
            timeoutTextBox.Text = first == null || selectedRows.Any(v => v.Timeout != first.Timeout) ? string.Empty : first.Timeout.ToString();

            activeCheckBox.CheckState = first == null || selectedRows.Any(v => v.Active != first.Active) ? CheckState.Indeterminate : (first.Active ? CheckState.Checked : CheckState.Unchecked);

            invalidateControlsState();
        }

        private void invalidateControlsState()
        {
            // Every side input and the Apply button are enabled only while at least one row is
            // selected.
            userLabel.Enabled = slavesGridView.SelectedRows.Count > 0;
            passwordLabel.Enabled = slavesGridView.SelectedRows.Count > 0;
            timeoutLabel.Enabled = slavesGridView.SelectedRows.Count > 0;
            activeLabel.Enabled = slavesGridView.SelectedRows.Count > 0;

            userTextBox.Enabled = slavesGridView.SelectedRows.Count > 0;
            passwordTextBox.Enabled = slavesGridView.SelectedRows.Count > 0;
            timeoutTextBox.Enabled = slavesGridView.SelectedRows.Count > 0;
            activeCheckBox.Enabled = slavesGridView.SelectedRows.Count > 0;

            applySettingsButton.Enabled = slavesGridView.SelectedRows.Count > 0;
        }

        private void slavesGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            slavesGridView.Rows[e.RowIndex].ErrorText = string.Empty;
            if (e.RowIndex < 0 || (e.ColumnIndex != slavesGridView.Columns["_user"].Index && e.ColumnIndex != slavesGridView.Columns["_password"].Index))
                return;

            // After a User or Password cell edit the row already holds the new value, so it is
            // copied into the matching connection string keys.
            var row = slavesGridView.Rows[e.RowIndex].DataBoundItem as DBConnection;

            var strBuilder = new DbConnectionStringBuilder { ConnectionString = row.ConnectionString };
            strBuilder["User ID"] = row.User;
            strBuilder["Password"] = row.Password;
            row.ConnectionString = strBuilder.ConnectionString;

            // The redraw is needed so the connection string column shows the rewritten string.
            slavesGridView.Refresh();

        }

        private void slavesGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != slavesGridView.Columns["_active"].Index)
                return;

            var row = slavesGridView.Rows[e.RowIndex].DataBoundItem as DBConnection;
            // A check box cell commits only when its edit ends, so the pending
            // EditedFormattedValue is copied to Active at once; a non-bool value counts as false.
            row.Active = slavesGridView[e.ColumnIndex, e.RowIndex].EditedFormattedValue as bool? ?? false;
        }

        private void slavesGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Rejects a timeout cell that is not a whole number above 0, and cancelling keeps the
            // cell in edit mode until it is corrected.
            if (e.ColumnIndex == slavesGridView.Columns["_timeout"].Index)
            {
                uint t;
                if (!uint.TryParse(e.FormattedValue.ToString(), out t) || t == 0)
                {
                    slavesGridView.Rows[e.RowIndex].ErrorText = global::PosAggregatorSetup.Properties.Resources.TimeoutMustBeGreaterThan0;
                    e.Cancel = true;
                }
            }
        }

        private void slavesGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Only what is drawn changes, not the bound values: a password becomes one asterisk
            // per character (abc shows as ***), and the connection string is shown with its
            // Password key replaced the same way.
            if (e.RowIndex >= 0 && e.Value != null && e.Value is string)
            {
                if (e.ColumnIndex == slavesGridView.Columns["_password"].Index)
                {
                    e.Value = new string(PASSWORD_CHAR, e.Value.ToString().Length);
                }

                if (e.ColumnIndex == slavesGridView.Columns["_connectionString"].Index)
                {
                    var row = slavesGridView.Rows[e.RowIndex].DataBoundItem as DBConnection;

                    var strBuilder = new DbConnectionStringBuilder { ConnectionString = row.ConnectionString };

                    strBuilder["Password"] = new string(PASSWORD_CHAR, row.Password.Length);


                    e.Value = strBuilder.ConnectionString;
                }
            }
        }

        /// <summary>
        /// The grid reuses one TextBox editor across text columns, so the mask is set on every
        /// edit: '*' for the password column and '\0', meaning no mask, for all others.
        /// </summary>
        private void slavesGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            var control = e.Control as TextBox;

            if (control != null)
            {
                if (((DataGridView)sender).CurrentCell.ColumnIndex != slavesGridView.Columns["_password"].Index)
                {
                    control.PasswordChar = new char();
                }
                else
                {
                    control.PasswordChar = PASSWORD_CHAR;
                }
            }
        }
    }
}
