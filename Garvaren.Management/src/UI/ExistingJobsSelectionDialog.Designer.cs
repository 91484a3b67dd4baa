namespace Garvaren.Management.UI
{
    partial class ExistingJobsSelectionDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExistingJobsSelectionDialog));
            this.u_jobSelectionList = new System.Windows.Forms.CheckedListBox();
            this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_cancel = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_processDatabaseStatus = new System.Windows.Forms.CheckBox();
            this.u_destinationCombo = new System.Windows.Forms.ComboBox();
            this.u_fileBox = new System.Windows.Forms.GroupBox();
            this.u_warning = new System.Windows.Forms.Label();
            this.u_jobLocation = new System.Windows.Forms.GroupBox();
            this.u_jobInfo = new Garvaren.Management.UI.Controls.JobInfo();
            this.u_databaseSettings = new System.Windows.Forms.GroupBox();
            this.u_recordsToExport = new System.Windows.Forms.NumericUpDown();
            this.u_availableRecords = new System.Windows.Forms.TextBox();
            this.u_totalRecords = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.u_fileBox.SuspendLayout();
            this.u_jobLocation.SuspendLayout();
            this.u_databaseSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.u_recordsToExport)).BeginInit();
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
            // u_processDatabaseStatus
            // 
            resources.ApplyResources(this.u_processDatabaseStatus, "u_processDatabaseStatus");
            this.u_processDatabaseStatus.Name = "u_processDatabaseStatus";
            this.u_processDatabaseStatus.UseVisualStyleBackColor = true;
            this.u_processDatabaseStatus.CheckedChanged += new System.EventHandler(this.u_exportAlphaCodes_CheckedChanged);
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
            this.u_fileBox.Controls.Add(this.u_warning);
            this.u_fileBox.Controls.Add(this.u_jobSelectionList);
            this.u_fileBox.Controls.Add(this.u_processDatabaseStatus);
            resources.ApplyResources(this.u_fileBox, "u_fileBox");
            this.u_fileBox.Name = "u_fileBox";
            this.u_fileBox.TabStop = false;
            // 
            // u_warning
            // 
            resources.ApplyResources(this.u_warning, "u_warning");
            this.u_warning.Name = "u_warning";
            // 
            // u_jobLocation
            // 
            this.u_jobLocation.Controls.Add(this.u_destinationCombo);
            resources.ApplyResources(this.u_jobLocation, "u_jobLocation");
            this.u_jobLocation.Name = "u_jobLocation";
            this.u_jobLocation.TabStop = false;
            // 
            // u_jobInfo
            // 
            resources.ApplyResources(this.u_jobInfo, "u_jobInfo");
            this.u_jobInfo.Name = "u_jobInfo";
            // 
            // u_databaseSettings
            // 
            this.u_databaseSettings.Controls.Add(this.u_recordsToExport);
            this.u_databaseSettings.Controls.Add(this.u_availableRecords);
            this.u_databaseSettings.Controls.Add(this.u_totalRecords);
            this.u_databaseSettings.Controls.Add(this.label3);
            this.u_databaseSettings.Controls.Add(this.label2);
            this.u_databaseSettings.Controls.Add(this.label1);
            resources.ApplyResources(this.u_databaseSettings, "u_databaseSettings");
            this.u_databaseSettings.Name = "u_databaseSettings";
            this.u_databaseSettings.TabStop = false;
            // 
            // u_recordsToExport
            // 
            resources.ApplyResources(this.u_recordsToExport, "u_recordsToExport");
            this.u_recordsToExport.Name = "u_recordsToExport";
            this.u_recordsToExport.ValueChanged += new System.EventHandler(this.u_recordsToExport_ValueChanged);
            // 
            // u_availableRecords
            // 
            resources.ApplyResources(this.u_availableRecords, "u_availableRecords");
            this.u_availableRecords.Name = "u_availableRecords";
            this.u_availableRecords.ReadOnly = true;
            // 
            // u_totalRecords
            // 
            resources.ApplyResources(this.u_totalRecords, "u_totalRecords");
            this.u_totalRecords.Name = "u_totalRecords";
            this.u_totalRecords.ReadOnly = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ExistingJobsSelectionDialog
            // 
            this.AcceptButton = this.u_ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.u_cancel;
            this.Controls.Add(this.u_databaseSettings);
            this.Controls.Add(this.u_jobInfo);
            this.Controls.Add(this.u_jobLocation);
            this.Controls.Add(this.u_cancel);
            this.Controls.Add(this.u_ok);
            this.Controls.Add(this.u_fileBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ExistingJobsSelectionDialog";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ExistingJobsSelectionDialog_Load);
            this.u_fileBox.ResumeLayout(false);
            this.u_fileBox.PerformLayout();
            this.u_jobLocation.ResumeLayout(false);
            this.u_databaseSettings.ResumeLayout(false);
            this.u_databaseSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.u_recordsToExport)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.CheckedListBox u_jobSelectionList;
        private Garvaren.Management.UI.Controls.GARVARENButton u_ok;
        private Garvaren.Management.UI.Controls.GARVARENButton u_cancel;
        private System.Windows.Forms.CheckBox u_processDatabaseStatus;
        private System.Windows.Forms.ComboBox u_destinationCombo;
        private System.Windows.Forms.GroupBox u_fileBox;
        private System.Windows.Forms.GroupBox u_jobLocation;
        private System.Windows.Forms.Label u_warning;
        private Garvaren.Management.UI.Controls.JobInfo u_jobInfo;
        private System.Windows.Forms.GroupBox u_databaseSettings;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox u_availableRecords;
        private System.Windows.Forms.TextBox u_totalRecords;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown u_recordsToExport;
    }
}
