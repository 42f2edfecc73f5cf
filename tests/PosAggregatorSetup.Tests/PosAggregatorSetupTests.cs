/*
 * Tests of the PosAggregatorSetup panel through its Plugin as the host drives it: the plug-in is
 * created, OnPanelLoad gets a message with slaves C, B, A and a stored server row for A, the
 * control is shown in a form (under Xvfb), edited through its grid and side fields, and
 * OnPanelSave's text is read back with Msg.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DRAREREX.Misc;
using MdlContracts;
using PosAggregatorSetup;
using Xunit;

namespace PosAggregatorSetup.Tests
{
    public class PosAggregatorSetupTests
    {
        /// <summary>
        /// A stored connection string for slave A, compared verbatim after load and after save.
        /// </summary>
        private const string StoredConnection = @"Provider=SQLOLEDB.1;Data Source=127.0.0.1\SQLEXPRESS;Initial Catalog=pos;User ID=pos;Password=secret";
        /// <summary>
        /// A fixed guid lets the saved text be compared with the stored row.
        /// </summary>
        private static readonly Guid StoredGuid = new Guid("6f1c2d3e-4b5a-4c6d-8e7f-0a1b2c3d4e5f");

        /// <summary>
        /// Builds the load message with slaves in the order C, B, A and a stored server row only
        /// for A, so B and C must come from defaults.
        /// </summary>
        private static string panelText()
        {
            var server = new Msg("SERVER", "0", "SETUP");
            server.SetParam("slave", "A");
            server.SetParam("connectionstring", StoredConnection);
            server.SetParam("user", "pos");
            server.SetParam("password", "secret");
            // The timeout is set as an int; the grid is expected to show it as a uint 500.
            server.SetParam("timeout", 500);
            server.SetParam("active", true);
            server.SetParam("guid", StoredGuid);
            server.SetParam("flags", 4);
            var panel = new Msg("POS_AGGREGATOR", "1", "SETUP");
            panel.SetParam("days", 30);
            panel.SetUnion("SLAVE", new[] { "C", "B", "A" }.Select(id => { var s = new Msg("SLAVE", id, "SETUP"); s.SetParam("id", id); return s; }));
            panel.SetUnion("SERVER", new[] { server });
            return panel.ToString();
        }

        /// <summary>
        /// Runs body on its own STA thread with the plug-in loaded from text and its control shown in
        /// a form, as the host does; everything is disposed afterwards and the wait is bounded.
        /// </summary>
        private static void withPanel(string text, Action<IMdlPlugin, Control, DataGridView> body)
        {
            // An exception on the panel's thread would not fail the test, so it is kept here and
            // rethrown on the test thread.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (IMdlPlugin plugin = new Plugin())
                    using (var form = new Form())
                    {
                        // The control is taken only after OnPanelLoad, so it is built from the
                        // loaded message.
                        plugin.OnPanelLoad(text);
                        Control control = plugin.GetControl();
                        form.Controls.Add(control);
                        form.Show();
                        // Lets the form handle its pending layout and binding messages before the
                        // test touches the grid.
                        Application.DoEvents();
                        body(plugin, control, find<DataGridView>(control, "slavesGridView"));
                        // Removing the control means disposing the form does not also dispose the
                        // plug-in's control.
                        form.Controls.Remove(control);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The sixty-second limit stops a blocked panel from hanging the test run.
            Assert.True(thread.Join(60000), "the panel did not finish in time");
            if (error != null)
                throw new Exception("in the panel: " + error, error);
        }

        private static T find<T>(Control root, string name) where T : Control
        {
            // The search goes through all nested controls; Single fails when the name matches no
            // control or more than one.
            return (T)root.Controls.Find(name, true).Single();
        }

        private static object cell(DataGridView grid, int row, string column)
        {
            // Returns the bound value, not the text shown in the cell, so masked columns read back
            // unmasked.
            return grid.Rows[row].Cells[column].Value;
        }

        private static string key(object connectionString, string name)
        {
            // The builder parses the string, with keys matched regardless of case, so the tests
            // check single keys and not the whole text.
            var builder = new DbConnectionStringBuilder { ConnectionString = (string)connectionString };
            // Gives null when the key is absent, which an equality check with a real value turns
            // into a failure.
            return builder.ContainsKey(name) ? (string)builder[name] : null;
        }

        [Fact]
        public void Load_GivesOneRowPerSlave_WithStoredOrDefaultSettings()
        {
            withPanel(panelText(), (plugin, control, grid) =>
            {
                // The rows come out sorted by slave, A, B, C, although the message listed them C,
                // B, A.
                Assert.Equal(new[] { "A", "B", "C" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["_slave"].Value));
                Assert.Equal(StoredConnection, cell(grid, 0, "_connectionString"));
                Assert.Equal(new object[] { "pos", "secret", 500u, true }, new[] { "_user", "_password", "_timeout", "_active" }.Select(c => cell(grid, 0, c)));
                // B has no stored row, so its connection string is the default built from the
                // slave name.
                Assert.Equal(@"Provider=SQLOLEDB.1;Password=;Persist Security Info=True;User ID=;Initial Catalog=pos;Data Source=B\sqlexpress;Extended Properties='Server=B\SQLEXPRESS;Database=pos\'", cell(grid, 1, "_connectionString"));
                // Defaults for a slave with no stored row: empty user and password, timeout 300
                // and inactive.
                Assert.Equal(new object[] { "", "", 300u, false }, new[] { "_user", "_password", "_timeout", "_active" }.Select(c => cell(grid, 1, c)));
                // The shown string and password are masked; the bound values are not.
                Assert.Equal("******", key(grid.Rows[0].Cells["_connectionString"].FormattedValue, "Password"));
                Assert.Equal("******", grid.Rows[0].Cells["_password"].FormattedValue);
                Assert.Equal(30, find<NumericUpDown>(control, "numericUpDownDeepStorage").Value);
            });
        }

        [Theory]
        [InlineData("_user", "User ID")]
        [InlineData("_password", "Password")]
        public void EditingUserOrPassword_UpdatesTheConnectionString(string column, string keyword)
        {
            withPanel(panelText(), (plugin, control, grid) =>
            {
                // Row 1 is slave B, whose connection string is the default one with empty user and
                // password.
                grid.CurrentCell = grid.Rows[1].Cells[column];
                Assert.True(grid.BeginEdit(true));
                grid.EditingControl.Text = "bob";
                // EndEdit commits the text to the bound row, which in turn updates the connection
                // string.
                Assert.True(grid.EndEdit());

                Assert.Equal("bob", cell(grid, 1, column));
                Assert.Equal("bob", key(cell(grid, 1, "_connectionString"), keyword));
                // The other keys of the string stay as they were, and row 0 is left alone.
                Assert.Equal("pos", key(cell(grid, 1, "_connectionString"), "Initial Catalog"));
                Assert.Equal(StoredConnection, cell(grid, 0, "_connectionString"));
            });
        }

        [Theory]
        [InlineData("700", 700u)]
        [InlineData("0", 300u)]
        [InlineData("abc", 300u)]
        public void Apply_WritesTheFilledSideFieldsToTheSelectedRowsOnly(string timeout, uint expected)
        {
            withPanel(panelText(), (plugin, control, grid) =>
            {
                // Only A and B are selected; C must keep its values.
                grid.ClearSelection();
                grid.Rows[0].Selected = true;
                grid.Rows[1].Selected = true;
                // Lets the selection handlers fill the side fields before they are read.
                Application.DoEvents();
                // A and B differ in every field, so the side fields show nothing in common.
                Assert.Equal("", find<TextBox>(control, "userTextBox").Text);
                // The check box is indeterminate because A is active and B is not.
                Assert.Equal(CheckState.Indeterminate, find<CheckBox>(control, "activeCheckBox").CheckState);

                find<TextBox>(control, "userTextBox").Text = "op";
                find<TextBox>(control, "timeoutTextBox").Text = timeout;
                // Side fields left empty or indeterminate (password, active) leave each row's own
                // value in place.
                find<Button>(control, "applySettingsButton").PerformClick();

                // An invalid or zero timeout writes 300 to both rows, replacing A's stored 500.
                Assert.Equal(new object[] { "op", "secret", expected, true }, new[] { "_user", "_password", "_timeout", "_active" }.Select(c => cell(grid, 0, c)));
                Assert.Equal(new object[] { "op", "", expected, false }, new[] { "_user", "_password", "_timeout", "_active" }.Select(c => cell(grid, 1, c)));
                Assert.Equal(new[] { "op", "secret" }, new[] { "User ID", "Password" }.Select(k => key(cell(grid, 0, "_connectionString"), k)));
                Assert.Equal("op", key(cell(grid, 1, "_connectionString"), "User ID"));
                // Row 2 is C, which was not selected and keeps its default user and timeout.
                Assert.Equal(new object[] { "", 300u }, new[] { "_user", "_timeout" }.Select(c => cell(grid, 2, c)));
            });
        }

        [Theory]
        [InlineData("0", "Значение таймаута должно быть числом больше 0")]
        [InlineData("250", "")]
        public void TimeoutCell_Of0_IsRejectedWithTheResourceText(string text, string error)
        {
            withPanel(panelText(), (plugin, control, grid) =>
            {
                // Edits the timeout of row 0 and then moves to another cell, which makes the grid
                // validate the edit.
                grid.CurrentCell = grid.Rows[0].Cells["_timeout"];
                Assert.True(grid.BeginEdit(true));
                grid.EditingControl.Text = text;
                grid.CurrentCell = grid.Rows[0].Cells["_user"];

                // A rejected value leaves the resource text as the row's error; an accepted one
                // leaves it empty.
                Assert.Equal(error, grid.Rows[0].ErrorText);
                // A rejected value keeps the current cell on the timeout column; an accepted one
                // lets it move to _user.
                Assert.Equal(error == "" ? "_user" : "_timeout", grid.CurrentCell.OwningColumn.Name);
            });
        }

        [Fact]
        public void Save_GivesServerRowsAndDays_ThatLoadBackUnchanged()
        {
            string saved = null;
            // OnPanelSave is called inside the panel's thread, and its text is checked after the
            // form is gone.
            withPanel(panelText(), (plugin, control, grid) =>
            {
                find<NumericUpDown>(control, "numericUpDownDeepStorage").Value = 90;
                saved = plugin.OnPanelSave();
            });

            var msg = new Msg(saved);
            Assert.Equal(90, msg.GetParamAsInt32("days"));
            Assert.Equal(3, msg.GetUnion("SLAVE").Count);
            var servers = msg.GetUnion("SERVER");
            // Server rows are numbered 0, 1, 2 in slave order A, B, C, whatever order the slaves
            // came in.
            Assert.Equal(new[] { "0|A", "1|B", "2|C" }, servers.Select(s => s.SourceId + "|" + s.GetParam("slave")));
            Assert.All(servers, s => Assert.Equal("SERVER|SETUP", s.SourceType + "|" + s.Action));
            // A's stored row comes back unchanged, with active written as 1.
            Assert.Equal(new[] { StoredConnection, "pos", "secret", "500", "1", StoredGuid.ToString(), "4" },
                new[] { "connectionstring", "user", "password", "timeout", "active", "guid", "flags" }.Select(p => servers[0].GetParam(p)));
            // C gets default values on save: timeout 300, inactive, flags 0.
            Assert.Equal(new[] { "300", "0", "0" }, new[] { "timeout", "active", "flags" }.Select(p => servers[2].GetParam(p)));
            // A slave with no stored row gets a new, non-empty guid.
            Assert.NotEqual(Guid.Empty, servers[2].GetParamAsGuid("guid"));

            // Loading the saved text gives the same rows, new slaves' guids included.
            withPanel(saved, (plugin, control, grid) => Assert.Equal(saved, plugin.OnPanelSave()));
        }
    }
}
