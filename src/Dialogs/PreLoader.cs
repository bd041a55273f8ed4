using System.Drawing;
using System.Windows.Forms;

namespace GarmeBex.Dialogs
{
    /// <summary>
    /// The "please wait" dialog that LoaderForm shows on its own thread, centred on the parent
    /// when one is given.
    /// </summary>
    public class PreLoader : Form
    {
        public PreLoader() : this(null)
        {
        }

        public PreLoader(Form parent)
        {
            Text = "Please wait";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(260, 60);
            Controls.Add(new Label { Text = "Please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            StartPosition = FormStartPosition.CenterScreen;
            if (parent != null)
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(parent.Left + (parent.Width - Width) / 2, parent.Top + (parent.Height - Height) / 2);
            }
        }

        public void CloseWaitForm()
        {
            Close();
        }
    }
}
