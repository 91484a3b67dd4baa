namespace Garvaren.Management.UI
{
    partial class SaveJobDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveJobDialog));
            this.u_cancel = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_saveAsErrorResults = new System.Windows.Forms.Label();
            this.u_saveAsCombo = new System.Windows.Forms.ComboBox();
            this.u_readOnly = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // u_cancel
            // 
            resources.ApplyResources(this.u_cancel, "u_cancel");
            this.u_cancel.Name = "u_cancel";
            this.u_cancel.UseVisualStyleBackColor = true;
            this.u_cancel.Click += new System.EventHandler(this.u_cancel_Click);
            // 
            // u_ok
            // 
            resources.ApplyResources(this.u_ok, "u_ok");
            this.u_ok.Name = "u_ok";
            this.u_ok.UseVisualStyleBackColor = true;
            this.u_ok.Click += new System.EventHandler(this.u_ok_Click);
            // 
            // u_saveAsErrorResults
            // 
            resources.ApplyResources(this.u_saveAsErrorResults, "u_saveAsErrorResults");
            this.u_saveAsErrorResults.Name = "u_saveAsErrorResults";
            // 
            // u_saveAsCombo
            // 
            resources.ApplyResources(this.u_saveAsCombo, "u_saveAsCombo");
            this.u_saveAsCombo.FormattingEnabled = true;
            this.u_saveAsCombo.Name = "u_saveAsCombo";
            this.u_saveAsCombo.TextChanged += new System.EventHandler(this.u_saveAsCombo_TextChanged);
            // 
            // u_readOnly
            // 
            resources.ApplyResources(this.u_readOnly, "u_readOnly");
            this.u_readOnly.Name = "u_readOnly";
            this.u_readOnly.UseVisualStyleBackColor = true;
            // 
            // SaveJobDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.u_readOnly);
            this.Controls.Add(this.u_saveAsCombo);
            this.Controls.Add(this.u_saveAsErrorResults);
            this.Controls.Add(this.u_ok);
            this.Controls.Add(this.u_cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SaveJobDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.SaveJobDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Garvaren.Management.UI.Controls.GARVARENButton u_cancel;
        private Garvaren.Management.UI.Controls.GARVARENButton u_ok;
        private System.Windows.Forms.Label u_saveAsErrorResults;
        private System.Windows.Forms.ComboBox u_saveAsCombo;
        private System.Windows.Forms.CheckBox u_readOnly;
    }
}
