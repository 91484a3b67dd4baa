namespace Garvaren.Management.UI
{
    partial class SetupForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.u_Director = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_importConfiguration = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_notCommunicating = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.u_OS = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.u_importLogs = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_viewLogs = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_deleteJobs = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_systemUnit = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.u_updateSoftware = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_lineNumber = new System.Windows.Forms.TextBox();
            this.u_restore = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_locate = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.label6 = new System.Windows.Forms.Label();
            this.u_lineName = new System.Windows.Forms.TextBox();
            this.u_backup = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.label5 = new System.Windows.Forms.Label();
            this.u_importJob = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_garvarenSoftwareVersion = new System.Windows.Forms.TextBox();
            this.u_exportJob = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.label4 = new System.Windows.Forms.Label();
            this.u_garvarenIpAddress = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.u_garvarenName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.u_configurationList = new System.Windows.Forms.ComboBox();
            this.u_refresh = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_linePicture = new Garvaren.Management.UI.Controls.LineStatus();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.u_Director);
            this.groupBox1.Controls.Add(this.u_importConfiguration);
            this.groupBox1.Controls.Add(this.u_notCommunicating);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.u_configurationList);
            this.groupBox1.Controls.Add(this.u_refresh);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // u_Director
            // 
            resources.ApplyResources(this.u_Director, "u_Director");
            this.u_Director.Name = "u_Director";
            this.u_Director.UseVisualStyleBackColor = true;
            this.u_Director.Click += new System.EventHandler(this.u_Director_Click);
            // 
            // u_importConfiguration
            // 
            resources.ApplyResources(this.u_importConfiguration, "u_importConfiguration");
            this.u_importConfiguration.Name = "u_importConfiguration";
            this.u_importConfiguration.UseVisualStyleBackColor = true;
            this.u_importConfiguration.Click += new System.EventHandler(this.u_importConfiguration_Click);
            // 
            // u_notCommunicating
            // 
            resources.ApplyResources(this.u_notCommunicating, "u_notCommunicating");
            this.u_notCommunicating.Name = "u_notCommunicating";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.u_OS);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.u_importLogs);
            this.groupBox2.Controls.Add(this.u_viewLogs);
            this.groupBox2.Controls.Add(this.u_deleteJobs);
            this.groupBox2.Controls.Add(this.u_systemUnit);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.u_updateSoftware);
            this.groupBox2.Controls.Add(this.u_lineNumber);
            this.groupBox2.Controls.Add(this.u_restore);
            this.groupBox2.Controls.Add(this.u_locate);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.u_lineName);
            this.groupBox2.Controls.Add(this.u_backup);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.u_importJob);
            this.groupBox2.Controls.Add(this.u_garvarenSoftwareVersion);
            this.groupBox2.Controls.Add(this.u_exportJob);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.u_garvarenIpAddress);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.u_garvarenName);
            this.groupBox2.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // u_OS
            // 
            resources.ApplyResources(this.u_OS, "u_OS");
            this.u_OS.Name = "u_OS";
            this.u_OS.ReadOnly = true;
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // u_importLogs
            // 
            resources.ApplyResources(this.u_importLogs, "u_importLogs");
            this.u_importLogs.Name = "u_importLogs";
            this.u_importLogs.UseVisualStyleBackColor = true;
            this.u_importLogs.Click += new System.EventHandler(this.u_importLogs_Click);
            // 
            // u_viewLogs
            // 
            resources.ApplyResources(this.u_viewLogs, "u_viewLogs");
            this.u_viewLogs.Name = "u_viewLogs";
            this.u_viewLogs.UseVisualStyleBackColor = true;
            this.u_viewLogs.Click += new System.EventHandler(this.u_viewLogs_Click);
            // 
            // u_deleteJobs
            // 
            resources.ApplyResources(this.u_deleteJobs, "u_deleteJobs");
            this.u_deleteJobs.Name = "u_deleteJobs";
            this.u_deleteJobs.UseVisualStyleBackColor = true;
            this.u_deleteJobs.Click += new System.EventHandler(this.u_deleteJobs_Click);
            // 
            // u_systemUnit
            // 
            resources.ApplyResources(this.u_systemUnit, "u_systemUnit");
            this.u_systemUnit.Name = "u_systemUnit";
            this.u_systemUnit.ReadOnly = true;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // u_updateSoftware
            // 
            resources.ApplyResources(this.u_updateSoftware, "u_updateSoftware");
            this.u_updateSoftware.Name = "u_updateSoftware";
            this.u_updateSoftware.UseVisualStyleBackColor = true;
            this.u_updateSoftware.Click += new System.EventHandler(this.u_updateSoftware_Click);
            // 
            // u_lineNumber
            // 
            resources.ApplyResources(this.u_lineNumber, "u_lineNumber");
            this.u_lineNumber.Name = "u_lineNumber";
            this.u_lineNumber.ReadOnly = true;
            // 
            // u_restore
            // 
            resources.ApplyResources(this.u_restore, "u_restore");
            this.u_restore.Name = "u_restore";
            this.u_restore.UseVisualStyleBackColor = true;
            this.u_restore.Click += new System.EventHandler(this.u_restore_Click);
            // 
            // u_locate
            // 
            resources.ApplyResources(this.u_locate, "u_locate");
            this.u_locate.Name = "u_locate";
            this.u_locate.UseVisualStyleBackColor = true;
            this.u_locate.Click += new System.EventHandler(this.u_locate_Click);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // u_lineName
            // 
            resources.ApplyResources(this.u_lineName, "u_lineName");
            this.u_lineName.Name = "u_lineName";
            this.u_lineName.ReadOnly = true;
            // 
            // u_backup
            // 
            resources.ApplyResources(this.u_backup, "u_backup");
            this.u_backup.Name = "u_backup";
            this.u_backup.UseVisualStyleBackColor = true;
            this.u_backup.Click += new System.EventHandler(this.u_backup_Click);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // u_importJob
            // 
            resources.ApplyResources(this.u_importJob, "u_importJob");
            this.u_importJob.Name = "u_importJob";
            this.u_importJob.UseVisualStyleBackColor = true;
            this.u_importJob.Click += new System.EventHandler(this.u_importJob_Click);
            // 
            // u_garvarenSoftwareVersion
            // 
            resources.ApplyResources(this.u_garvarenSoftwareVersion, "u_garvarenSoftwareVersion");
            this.u_garvarenSoftwareVersion.Name = "u_garvarenSoftwareVersion";
            this.u_garvarenSoftwareVersion.ReadOnly = true;
            // 
            // u_exportJob
            // 
            resources.ApplyResources(this.u_exportJob, "u_exportJob");
            this.u_exportJob.Name = "u_exportJob";
            this.u_exportJob.UseVisualStyleBackColor = true;
            this.u_exportJob.Click += new System.EventHandler(this.u_exportJob_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // u_garvarenIpAddress
            // 
            resources.ApplyResources(this.u_garvarenIpAddress, "u_garvarenIpAddress");
            this.u_garvarenIpAddress.Name = "u_garvarenIpAddress";
            this.u_garvarenIpAddress.ReadOnly = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // u_garvarenName
            // 
            resources.ApplyResources(this.u_garvarenName, "u_garvarenName");
            this.u_garvarenName.Name = "u_garvarenName";
            this.u_garvarenName.ReadOnly = true;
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
            // u_configurationList
            // 
            this.u_configurationList.ContextMenuStrip = this.contextMenuStrip1;
            this.u_configurationList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.u_configurationList.FormattingEnabled = true;
            resources.ApplyResources(this.u_configurationList, "u_configurationList");
            this.u_configurationList.Name = "u_configurationList";
            this.u_configurationList.SelectedIndexChanged += new System.EventHandler(this.u_configurationList_SelectedIndexChanged);
            // 
            // u_refresh
            // 
            resources.ApplyResources(this.u_refresh, "u_refresh");
            this.u_refresh.Name = "u_refresh";
            this.u_refresh.UseVisualStyleBackColor = true;
            this.u_refresh.Click += new System.EventHandler(this.u_refresh_Click);
            // 
            // u_linePicture
            // 
            this.u_linePicture.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.u_linePicture, "u_linePicture");
            this.u_linePicture.Name = "u_linePicture";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuDelete});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // mnuDelete
            // 
            this.mnuDelete.Name = "mnuDelete";
            resources.ApplyResources(this.mnuDelete, "mnuDelete");
            this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // SetupForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.u_linePicture);
            this.Controls.Add(this.groupBox1);
            this.Name = "SetupForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.SetupForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SetupForm_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBox1;
        private Garvaren.Management.UI.Controls.GARVARENButton u_refresh;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox u_configurationList;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox u_garvarenName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox u_lineNumber;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox u_lineName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox u_garvarenSoftwareVersion;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox u_garvarenIpAddress;
        private System.Windows.Forms.Label label3;
        private Garvaren.Management.UI.Controls.GARVARENButton u_locate;
        private Garvaren.Management.UI.Controls.GARVARENButton u_restore;
        private Garvaren.Management.UI.Controls.GARVARENButton u_backup;
        private Garvaren.Management.UI.Controls.GARVARENButton u_importJob;
        private Garvaren.Management.UI.Controls.GARVARENButton u_exportJob;
        private Garvaren.Management.UI.Controls.GARVARENButton u_updateSoftware;
        private Garvaren.Management.UI.Controls.LineStatus u_linePicture;
        private System.Windows.Forms.TextBox u_systemUnit;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label u_notCommunicating;
        private Garvaren.Management.UI.Controls.GARVARENButton u_deleteJobs;
        private Garvaren.Management.UI.Controls.GARVARENButton u_importConfiguration;
        private Garvaren.Management.UI.Controls.GARVARENButton u_viewLogs;
        private Garvaren.Management.UI.Controls.GARVARENButton u_importLogs;
        private Garvaren.Management.UI.Controls.GARVARENButton u_Director;
        private System.Windows.Forms.TextBox u_OS;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnuDelete;
    }
}
