namespace Garvaren.Management.UI
{
    partial class ExistingJobsDeleteDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExistingJobsDeleteDialog));
            this.u_jobSelectionList = new System.Windows.Forms.CheckedListBox();
            this.u_cancel = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_destinationCombo = new System.Windows.Forms.ComboBox();
            this.u_fileBox = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.u_jobLocation = new System.Windows.Forms.GroupBox();
            this.u_delete = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_jobInfo = new Garvaren.Management.UI.Controls.JobInfo();
            this.u_fileBox.SuspendLayout();
            this.u_jobLocation.SuspendLayout();
            this.SuspendLayout();
            // 
            // u_jobSelectionList
            // 
            this.u_jobSelectionList.CheckOnClick = true;
            this.u_jobSelectionList.FormattingEnabled = true;
            resources.ApplyResources(this.u_jobSelectionList, "u_jobSelectionList");
            this.u_jobSelectionList.Name = "u_jobSelectionList";
            this.u_jobSelectionList.SelectedIndexChanged += new System.EventHandler(this.u_jobSelectionList_SelectedIndexChanged);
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
            this.u_destinationCombo.SelectedValueChanged += new System.EventHandler(this.u_destinationCombo_SelectedValueChanged);
            // 
            // u_fileBox
            // 
            this.u_fileBox.Controls.Add(this.label1);
            this.u_fileBox.Controls.Add(this.u_jobSelectionList);
            resources.ApplyResources(this.u_fileBox, "u_fileBox");
            this.u_fileBox.Name = "u_fileBox";
            this.u_fileBox.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // u_jobLocation
            // 
            this.u_jobLocation.Controls.Add(this.u_destinationCombo);
            resources.ApplyResources(this.u_jobLocation, "u_jobLocation");
            this.u_jobLocation.Name = "u_jobLocation";
            this.u_jobLocation.TabStop = false;
            // 
            // u_delete
            // 
            resources.ApplyResources(this.u_delete, "u_delete");
            this.u_delete.Name = "u_delete";
            this.u_delete.UseVisualStyleBackColor = true;
            this.u_delete.Click += new System.EventHandler(this.u_delete_Click);
            // 
            // u_jobInfo
            // 
            resources.ApplyResources(this.u_jobInfo, "u_jobInfo");
            this.u_jobInfo.Name = "u_jobInfo";
            // 
            // ExistingJobsDeleteDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.u_cancel;
            this.Controls.Add(this.u_jobInfo);
            this.Controls.Add(this.u_delete);
            this.Controls.Add(this.u_jobLocation);
            this.Controls.Add(this.u_cancel);
            this.Controls.Add(this.u_fileBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ExistingJobsDeleteDialog";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ExistingJobsDeleteDialog_Load);
            this.u_fileBox.ResumeLayout(false);
            this.u_fileBox.PerformLayout();
            this.u_jobLocation.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.CheckedListBox u_jobSelectionList;
        private Garvaren.Management.UI.Controls.GARVARENButton u_cancel;
        private System.Windows.Forms.ComboBox u_destinationCombo;
        private System.Windows.Forms.GroupBox u_fileBox;
        private System.Windows.Forms.GroupBox u_jobLocation;
        private Garvaren.Management.UI.Controls.GARVARENButton u_delete;
        private System.Windows.Forms.Label label1;
        private Garvaren.Management.UI.Controls.JobInfo u_jobInfo;
    }
}
