using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Garvaren.Management.Properties;
using SplashScreen;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// GARVAREN Message Box form
    /// </summary>
    public class GARVARENMessageBox : System.Windows.Forms.Form
    {
        private Garvaren.Management.UI.Controls.GARVARENButton u_cancel;
        private Garvaren.Management.UI.Controls.GARVARENButton u_yes;
        private Garvaren.Management.UI.Controls.GARVARENButton u_ok;
        private System.Windows.Forms.Panel u_choicePanel;
        private System.Windows.Forms.Label u_messageText;
        private MessageBoxButtons m_buttonStyle;
        private Garvaren.Management.UI.Controls.GARVARENButton u_noToAll;
        private Garvaren.Management.UI.Controls.GARVARENButton u_yesToAll;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="title">Title for the message box.</param>
        /// <param name="message">Message to be displayed in message box.</param>
        /// <param name="buttonStyle">Determines the buttons to be display for the message box.</param>
        public GARVARENMessageBox(string title, string message, MessageBoxButtons buttonStyle)
        {
            InitializeComponent();

            // The title must not be null. An empty title keeps the caption set from the form's
            // resources.
            if (title.Length > 0)
            {
                Text = title;
            }
            
            u_messageText.Text = message;
            m_buttonStyle = buttonStyle;
        }

        #region Private Methods
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GARVARENMessageBox));
            this.u_cancel = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_yes = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_choicePanel = new System.Windows.Forms.Panel();
            this.u_noToAll = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_yesToAll = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_messageText = new System.Windows.Forms.Label();
            this.u_choicePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // u_cancel
            // 
            resources.ApplyResources(this.u_cancel, "u_cancel");
            this.u_cancel.Name = "u_cancel";
            this.u_cancel.Click += new System.EventHandler(this.u_cancel_Click);
            // 
            // u_yes
            // 
            resources.ApplyResources(this.u_yes, "u_yes");
            this.u_yes.Name = "u_yes";
            this.u_yes.Click += new System.EventHandler(this.u_yes_Click);
            // 
            // u_ok
            // 
            resources.ApplyResources(this.u_ok, "u_ok");
            this.u_ok.Name = "u_ok";
            this.u_ok.Click += new System.EventHandler(this.u_ok_Click);
            // 
            // u_choicePanel
            // 
            resources.ApplyResources(this.u_choicePanel, "u_choicePanel");
            this.u_choicePanel.Controls.Add(this.u_noToAll);
            this.u_choicePanel.Controls.Add(this.u_yesToAll);
            this.u_choicePanel.Controls.Add(this.u_yes);
            this.u_choicePanel.Controls.Add(this.u_cancel);
            this.u_choicePanel.Name = "u_choicePanel";
            // 
            // u_noToAll
            // 
            resources.ApplyResources(this.u_noToAll, "u_noToAll");
            this.u_noToAll.Name = "u_noToAll";
            this.u_noToAll.Click += new System.EventHandler(this.u_noToAll_Click);
            // 
            // u_yesToAll
            // 
            resources.ApplyResources(this.u_yesToAll, "u_yesToAll");
            this.u_yesToAll.Name = "u_yesToAll";
            this.u_yesToAll.Click += new System.EventHandler(this.u_yesToAll_Click);
            // 
            // u_messageText
            // 
            resources.ApplyResources(this.u_messageText, "u_messageText");
            this.u_messageText.Name = "u_messageText";
            this.u_messageText.Resize += new System.EventHandler(this.u_messageText_Resize);
            // 
            // GARVARENMessageBox
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.u_messageText);
            this.Controls.Add(this.u_ok);
            this.Controls.Add(this.u_choicePanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GARVARENMessageBox";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.GARVARENMessageBox_Load);
            this.Resize += new System.EventHandler(this.GARVARENMessageBox_Resize);
            this.u_choicePanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Actions to perform for clicking cancel button
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void u_cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        
        /// <summary>
        /// Actions to perform on loading the dialog.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void GARVARENMessageBox_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                // YesNo shows the choice panel without the two "All" buttons. YesNoCancel shows
                // all four panel buttons. Every other style shows OK alone.
                if (m_buttonStyle == MessageBoxButtons.YesNo)
                {
                    u_ok.Hide();
                    u_choicePanel.Show();
                    u_yesToAll.Hide();
                    u_noToAll.Hide();
                }
                else if (m_buttonStyle == MessageBoxButtons.YesNoCancel)
                {
                    u_ok.Hide();
                    u_choicePanel.Show();
                }
                else
                {
                    u_ok.Show();
                    u_choicePanel.Hide();
                }
            }
        }
        
        /// <summary>
        /// Actions to perform on resizing message box.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void GARVARENMessageBox_Resize(object sender, EventArgs e)
        {
            // Each control is centred on the form's width, then the form is centred on the primary
            // screen. For example, a form 400 wide and a label 200 wide give the label Left = 100.
            u_messageText.Left = Width / 2 - u_messageText.Width / 2;
            u_choicePanel.Left = Width / 2 - u_choicePanel.Width / 2;
            u_ok.Left = Width / 2 - u_ok.Width / 2;
            Left = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 2 - Width / 2;
            Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 2 - Height / 2;
        }
        
        /// <summary>
        /// Actions to perform on resizing message text.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void u_messageText_Resize(object sender, EventArgs e)
        {
            int buttonWidth = 0;
            int leftRightSpace = 100;
            int textWidth = u_messageText.Width;
            
            // Only the OK style sizes against the single OK button. All other styles size against
            // the whole choice panel.
            if (m_buttonStyle == MessageBoxButtons.OK)
            {
                buttonWidth = u_ok.Width;
            }
            else
            {
                buttonWidth = u_choicePanel.Width;
            }

            // This adds 100 pixels of margin to the wider of the text and the buttons. For
            // example, text 250 and panel 300 give a width of 400. Setting Width raises the form's
            // Resize handler, which recentres everything.
            Width = Math.Max(textWidth, buttonWidth) + leftRightSpace;
        }

        /// <summary>
        /// Actions have to perform for clicking yes button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void u_yes_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }

        /// <summary>
        /// Actions have to perform for clicking ok button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Argument list.</param>
        private void u_ok_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion

        /// <summary>
        /// Show message box.
        /// </summary>
        /// <param name="message">Message to be displayed in message box.</param>
        /// <param name="title">Title for the message box.</param>
        /// <param name="buttonStyle">Determines the buttons to be display for the message box.</param>
        /// <returns>Result from displaying the message box.</returns>
        public static DialogResult ShowGARVARENMessageBox(string message, string title, MessageBoxButtons buttonStyle)
        {
            // Every static entry point closes the splash form before showing a box.
            SplashScreen.SplashScreen.CloseForm();

            // Only YesNoCancel goes to this form (Yes, No, Yes to all, No to all). Every other
            // style uses the standard MessageBox.
            if (buttonStyle == MessageBoxButtons.YesNoCancel)
            {
                return new GARVARENMessageBox(title, message, buttonStyle).ShowDialog();
            }
            else
            {
                return System.Windows.Forms.MessageBox.Show(message, title, buttonStyle);
            }
        }

        /// <summary>
        /// Show message box.
        /// </summary>
        /// <param name="message">Message to be displayed in message box.</param>
        /// <returns>Result from displaying the message box.</returns>
        public static DialogResult ShowGARVARENMessageBox(string message)
        {
            SplashScreen.SplashScreen.CloseForm();
            return System.Windows.Forms.MessageBox.Show(message, GarvarenEnvironment.Current.ProductName);
        }

        /// <summary>
        /// Actions to perform for Yes to all button click events
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Events.</param>
        private void u_yesToAll_Click(object sender, EventArgs e)
        {
            // There is no "Yes to all" result, so Retry stands for it. Callers must test for
            // Retry.
            DialogResult = DialogResult.Retry;
            Close();
        }

        /// <summary>
        /// Actions to perform for No To All button click events
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Events.</param>
        private void u_noToAll_Click(object sender, EventArgs e)
        {
            // Ignore stands for "No to all". Callers must test for Ignore.
            DialogResult = DialogResult.Ignore;
            Close();
        }

        /// <summary>
        /// Show Message box by passing additional exception info
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Exception.</param>
        /// <returns>Result.</returns>
        public static DialogResult ShowExceptionMessageBox(string message, Exception ex)
        {
            SplashScreen.SplashScreen.CloseForm();

            StringBuilder builder = new StringBuilder();

            // The blank line separates the caller's message from the exception text. Only
            // ex.Message is shown, so ex must not be null.
            builder.AppendLine(message);
            builder.AppendLine("");
            builder.AppendLine(string.Format(Resources.AdditionalInformation, ex.Message));

            return System.Windows.Forms.MessageBox.Show(builder.ToString(), GarvarenEnvironment.Current.ProductName);
        }
    }
}
