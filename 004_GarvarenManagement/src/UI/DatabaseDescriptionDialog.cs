using System;
using System.Drawing;
using System.Windows.Forms;
using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Asks for the free-text description stored with a new embedded database.
    /// </summary>
    public class DatabaseDescriptionDialog : GARVARENBaseDialog
    {
        private TextBox u_description;
        private GARVARENButton u_ok;
        private GARVARENButton u_cancel;

        public string DatabaseDescription
        {
            get { return u_description.Text; }
        }

        public DatabaseDescriptionDialog()
        {
            Label label = new Label();
            label.Text = "Database description:";
            label.Location = new Point(12, 12);
            label.AutoSize = true;
            u_description = new TextBox();
            u_description.Name = "u_description";
            u_description.Multiline = true;
            u_description.Location = new Point(12, 32);
            u_description.Size = new Size(320, 80);
            u_ok = new GARVARENButton();
            u_ok.Name = "u_ok";
            u_ok.Text = "OK";
            u_ok.DialogResult = DialogResult.OK;
            u_ok.Location = new Point(176, 124);
            u_cancel = new GARVARENButton();
            u_cancel.Name = "u_cancel";
            u_cancel.Text = "Cancel";
            u_cancel.DialogResult = DialogResult.Cancel;
            u_cancel.Location = new Point(257, 124);

            Text = "Database Description";
            ClientSize = new Size(344, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = u_ok;
            CancelButton = u_cancel;
            Controls.AddRange(new Control[] { label, u_description, u_ok, u_cancel });
        }
    }
}
