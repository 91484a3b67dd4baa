/*
 * Shows a modal text dialog with one or two buttons through static Show overloads, each of which
 * builds a private instance, runs ShowDialog and then closes and disposes it. The constructor
 * stores the caller's values in fields, and InitializeComponent builds the controls from
 * resources. On Load the form resizes and places its controls, applies localization, fills in the
 * title and message, adds a scrollbar for long text, and maps the requested buttons onto the two
 * buttons. The static AlwaysInCenter setting is shared by every later call and replaces the
 * default placement.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brarimex.Resources;

namespace FenleZo.UI.CE
{
    public class CustomMessageBox : System.Windows.Forms.Form
    {
        #region Constants

        /// <summary>
        /// Edit-control message that returns the number of lines in the text box; Load sends it to
        /// decide whether a scrollbar is needed.
        /// </summary>
        private const uint EM_GETLINECOUNT = 0xBA;

        #endregion Constants

        #region Data members

        string m_message;
        string m_title;
        MessageBoxButtons m_buttons;
        MessageBoxIcon m_icon;
        MessageBoxDefaultButton m_defaultButton;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button u_ok;
        private System.Windows.Forms.Button u_cancel;
        private System.Windows.Forms.TextBox u_message;

        #endregion Data members

        #region P-Invocations

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        #endregion P-Invocations

        #region Static members

        /// <summary>
        /// Static, so it holds for every box shown afterwards; when true, Show positions the form
        /// from the primary screen's working area.
        /// </summary>
        public static bool AlwaysInCenter { get; set; }

        #endregion Static members

        #region Construction and Destruction

        private CustomMessageBox()
        {
            InitializeComponent();
        }

        private CustomMessageBox(
                        string message,
                        string title,
                        MessageBoxButtons buttons,
                        MessageBoxIcon icon,
                        MessageBoxDefaultButton defaultButton
        )
        {
            m_message = message;
            m_title = title;
            m_buttons = buttons;
            m_icon = icon;
            m_defaultButton = defaultButton;
            // Fields are filled before the controls are built; they are only read later, in the
            // Load handler.
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void CustomMessageBox_Load(object sender, EventArgs e)
        {
            // The fixed 400x200 size replaces the designer size, and all the positions below are
            // computed from ClientSize after this change.
            this.Size = new System.Drawing.Size(400, 200);

            // The text box stretches from its top edge down to 65 pixels above the bottom, which
            // leaves a band for the buttons placed 60 pixels up.
            this.u_message.Size = new System.Drawing.Size(u_message.Width, this.ClientSize.Height - u_message.Top - 65);
            this.u_message.Font = new System.Drawing.Font(FontFamily.GenericSansSerif, 9.75F);
            // Each button is 90 wide, OK ends 10 left of center and Cancel starts 10 right of it;
            // with client width 384, center 192 puts OK at 92 and Cancel at 202.
            this.u_ok.Location = new System.Drawing.Point(this.ClientSize.Width / 2 - 100, this.ClientSize.Height - 60);
            this.u_ok.Font = new System.Drawing.Font("Arial", 12, FontStyle.Regular);
            this.u_ok.Size = new System.Drawing.Size(90, 52);
            this.u_cancel.Location = new System.Drawing.Point(this.ClientSize.Width / 2 + 10, this.ClientSize.Height - 60);
            this.u_cancel.Font = new System.Drawing.Font("Arial", 12, FontStyle.Regular);
            this.u_cancel.Size = new System.Drawing.Size(90, 52);
            this.AcceptButton = this.u_ok;
            this.CancelButton = this.u_cancel;

            // Localization runs before the title and message are assigned, so those assignments
            // overwrite anything it sets on them.
            if (Localizer.Current != null)
                Localizer.Current.Localize(this);

            // An empty or null title becomes a single space, which is what the one- and
            // two-argument Show overloads produce.
            if (String.IsNullOrEmpty(m_title))
                m_title = " ";

            this.Text = m_title;
            this.u_message.Text = m_message;
            // Reading Handle creates the native control if needed; more than four lines switches
            // on the vertical scrollbar.
            int numberOfLines = SendMessage(this.u_message.Handle, EM_GETLINECOUNT, IntPtr.Zero, IntPtr.Zero);
            if (numberOfLines > 4)
                u_message.ScrollBars = ScrollBars.Vertical;

            // OK hides Cancel, and YesNo relabels both buttons and changes what they return;
            // RetryCancel and all other values keep the designer's OK and Cancel.
            switch (m_buttons)
            {
                case MessageBoxButtons.OK:
                    u_cancel.Hide();
                    break;
                case MessageBoxButtons.YesNo:
                    u_ok.Text = "Yes";
                    u_ok.DialogResult = DialogResult.Yes;
                    u_cancel.Text = "No";
                    u_cancel.DialogResult = DialogResult.No;
                    break;
                case MessageBoxButtons.RetryCancel:
                    break;
                default:
                    break;
            };

            this.Activate();
        }

        #endregion Event Handlers

        #region Static methods

        public static DialogResult Show(string message)
        {
            return Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            var messageBox = new CustomMessageBox(message, title, buttons, icon, defaultButton);
            // The centering uses the designer size, because Load, which sets 400x200, has not run
            // yet.
            messageBox.StartPosition = FormStartPosition.CenterParent;
            if (AlwaysInCenter)
                messageBox.Location = new System.Drawing.Point((System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - messageBox.Width) / 2,
                                                            (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - messageBox.Height) / 2);

            // Blocks until a button sets DialogResult; the result is read before the form is
            // closed and disposed.
            DialogResult result = messageBox.ShowDialog();
            // close the messagebox instance immediately after the user has pressed any of the buttons instead of waiting for the GC to collect it
            messageBox.Close();
            messageBox.Dispose();
            messageBox = null;
            return result;
        }

        #endregion

        #region Overridden methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            
            base.Dispose(disposing);
        }

        #endregion Overridden methods

        #region Windows Form Designer generated code

        /// <summary>
        /// Layout comes from resources keyed by control name; with no control box the user closes
        /// the dialog through its buttons, Enter or Esc.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomMessageBox));
            this.u_ok = new System.Windows.Forms.Button();
            this.u_cancel = new System.Windows.Forms.Button();
            this.u_message = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // u_ok
            // 
            resources.ApplyResources(this.u_ok, "u_ok");
            this.u_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.u_ok.Name = "u_ok";
            // 
            // u_cancel
            // 
            resources.ApplyResources(this.u_cancel, "u_cancel");
            this.u_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.u_cancel.Name = "u_cancel";
            // 
            // u_message
            // 
            resources.ApplyResources(this.u_message, "u_message");
            this.u_message.BackColor = System.Drawing.SystemColors.Info;
            this.u_message.Name = "u_message";
            this.u_message.ReadOnly = true;
            // 
            // CustomMessageBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ControlBox = false;
            this.Controls.Add(this.u_message);
            this.Controls.Add(this.u_cancel);
            this.Controls.Add(this.u_ok);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomMessageBox";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.CustomMessageBox_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
