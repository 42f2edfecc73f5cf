/*
 * DRAREREXPromptConnectionString: a small modal dialog for editing a connection string. Prompt shows
 * the string in a text box and gives back the edited text on OK, or the empty text on Cancel or
 * when the dialog is closed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DRAREREX.Misc
{
    public static class DRAREREXPromptConnectionString
    {
        public static string Prompt(string connectionString, IWin32Window owner)
        {
            using (Form form = new Form())
            {
                TextBox textBox = new TextBox { Text = connectionString, Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
                Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Button cancelButton = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };

                form.Text = "Строка подключения";
                form.ClientSize = new Size(500, 160);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.Controls.Add(textBox);
                form.Controls.Add(okButton);
                form.Controls.Add(cancelButton);

                return form.ShowDialog(owner) == DialogResult.OK ? textBox.Text : string.Empty;
            }
        }
    }
}
