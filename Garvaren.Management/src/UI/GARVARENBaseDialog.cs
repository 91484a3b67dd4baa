using System.Drawing;
using System.Windows.Forms;
using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Common base of the management dialogs.
    /// </summary>
    public class GARVARENBaseDialog : Form
    {
        /// <summary>
        /// Makes this a fixed dialog of the given title and client size, centred on its parent,
        /// with its OK (u_ok) and Cancel (u_cancel) buttons in the bottom right corner. An OK
        /// button with DialogResult.None leaves closing to its Click handler.
        /// </summary>
        protected GARVARENButton LayOutDialog(string text, Size clientSize, string okText, DialogResult okResult)
        {
            GARVARENButton ok = new GARVARENButton();
            ok.Name = "u_ok";
            ok.Text = okText;
            ok.DialogResult = okResult;
            ok.Location = new Point(clientSize.Width - 168, clientSize.Height - 36);
            GARVARENButton cancel = new GARVARENButton();
            cancel.Name = "u_cancel";
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(clientSize.Width - 87, clientSize.Height - 36);
            Controls.Add(ok);
            Controls.Add(cancel);

            Text = text;
            ClientSize = clientSize;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = ok;
            CancelButton = cancel;
            return ok;
        }
    }
}
