namespace Garvaren.Management.UI
{
    partial class ImportComponentDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportComponentDialog));
            this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_cancel = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_destinationCombo = new System.Windows.Forms.ComboBox();
            this.u_jobLocation = new System.Windows.Forms.GroupBox();
            this.u_jobLocation.SuspendLayout();
            this.SuspendLayout();
            // 
            // u_ok
            // 
            resources.ApplyResources(this.u_ok, "u_ok");
            this.u_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.u_ok.Name = "u_ok";
            this.u_ok.UseVisualStyleBackColor = true;
            this.u_ok.Click += new System.EventHandler(this.u_ok_Click);
            // 
            // u_cancel
            // 
            resources.ApplyResources(this.u_cancel, "u_cancel");
            this.u_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.u_cancel.Name = "u_cancel";
            this.u_cancel.UseVisualStyleBackColor = true;
            this.u_cancel.Click += new System.EventHandler(this.u_cancel_Click);
            // 
            // u_destinationCombo
            // 
            this.u_destinationCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.u_destinationCombo.FormattingEnabled = true;
            resources.ApplyResources(this.u_destinationCombo, "u_destinationCombo");
            this.u_destinationCombo.Name = "u_destinationCombo";
            // 
            // u_jobLocation
            // 
            this.u_jobLocation.Controls.Add(this.u_destinationCombo);
            resources.ApplyResources(this.u_jobLocation, "u_jobLocation");
            this.u_jobLocation.Name = "u_jobLocation";
            this.u_jobLocation.TabStop = false;
            // 
            // ImportComponentDialog
            // 
            this.AcceptButton = this.u_ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.u_cancel;
            this.Controls.Add(this.u_jobLocation);
            this.Controls.Add(this.u_cancel);
            this.Controls.Add(this.u_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ImportComponentDialog";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ImportConfigurationDialog_Load);
            this.u_jobLocation.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Garvaren.Management.UI.Controls.GARVARENButton u_ok;
        private Garvaren.Management.UI.Controls.GARVARENButton u_cancel;
        private System.Windows.Forms.ComboBox u_destinationCombo;
        private System.Windows.Forms.GroupBox u_jobLocation;

    }
}
