namespace Garvaren.Management.UI
{
    partial class RestoreDialog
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestoreDialog));
            this.u_cancel = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_restoreList = new System.Windows.Forms.ListView();
            this.u_columnMachineName = new System.Windows.Forms.ColumnHeader();
            this.u_columnBackupDate = new System.Windows.Forms.ColumnHeader();
            this.u_columnBackupTime = new System.Windows.Forms.ColumnHeader();
            this.u_restoreConfiguration = new System.Windows.Forms.CheckBox();
            this.u_restoreJobs = new System.Windows.Forms.CheckBox();
            this.u_restoreLicense = new System.Windows.Forms.CheckBox();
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
            // u_restoreList
            // 
            resources.ApplyResources(this.u_restoreList, "u_restoreList");
            this.u_restoreList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.u_columnMachineName,
            this.u_columnBackupDate,
            this.u_columnBackupTime});
            this.u_restoreList.FullRowSelect = true;
            this.u_restoreList.GridLines = true;
            this.u_restoreList.MultiSelect = false;
            this.u_restoreList.Name = "u_restoreList";
            this.u_restoreList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.u_restoreList.UseCompatibleStateImageBehavior = false;
            this.u_restoreList.View = System.Windows.Forms.View.Details;
            // 
            // u_columnMachineName
            // 
            resources.ApplyResources(this.u_columnMachineName, "u_columnMachineName");
            // 
            // u_columnBackupDate
            // 
            resources.ApplyResources(this.u_columnBackupDate, "u_columnBackupDate");
            // 
            // u_columnBackupTime
            // 
            resources.ApplyResources(this.u_columnBackupTime, "u_columnBackupTime");
            // 
            // u_restoreConfiguration
            // 
            resources.ApplyResources(this.u_restoreConfiguration, "u_restoreConfiguration");
            this.u_restoreConfiguration.Checked = true;
            this.u_restoreConfiguration.CheckState = System.Windows.Forms.CheckState.Checked;
            this.u_restoreConfiguration.Name = "u_restoreConfiguration";
            this.u_restoreConfiguration.UseVisualStyleBackColor = true;
            // 
            // u_restoreJobs
            // 
            resources.ApplyResources(this.u_restoreJobs, "u_restoreJobs");
            this.u_restoreJobs.Checked = true;
            this.u_restoreJobs.CheckState = System.Windows.Forms.CheckState.Checked;
            this.u_restoreJobs.Name = "u_restoreJobs";
            this.u_restoreJobs.UseVisualStyleBackColor = true;
            // 
            // u_restoreLicense
            // 
            resources.ApplyResources(this.u_restoreLicense, "u_restoreLicense");
            this.u_restoreLicense.Checked = true;
            this.u_restoreLicense.CheckState = System.Windows.Forms.CheckState.Checked;
            this.u_restoreLicense.Name = "u_restoreLicense";
            this.u_restoreLicense.UseVisualStyleBackColor = true;
            // 
            // RestoreDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.u_restoreLicense);
            this.Controls.Add(this.u_restoreJobs);
            this.Controls.Add(this.u_restoreConfiguration);
            this.Controls.Add(this.u_restoreList);
            this.Controls.Add(this.u_cancel);
            this.Controls.Add(this.u_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "RestoreDialog";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.RestoreDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Garvaren.Management.UI.Controls.GARVARENButton u_cancel;
        private Garvaren.Management.UI.Controls.GARVARENButton u_ok;
        private System.Windows.Forms.ListView u_restoreList;
        private System.Windows.Forms.ColumnHeader u_columnMachineName;
        private System.Windows.Forms.ColumnHeader u_columnBackupDate;
        private System.Windows.Forms.ColumnHeader u_columnBackupTime;
        private System.Windows.Forms.CheckBox u_restoreConfiguration;
        private System.Windows.Forms.CheckBox u_restoreJobs;
        private System.Windows.Forms.CheckBox u_restoreLicense;
    }
}
