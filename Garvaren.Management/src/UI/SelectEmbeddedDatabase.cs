/*
 * Lets the user pick one embedded database that still has free records and returns the path of its
 * definition file. Load scans the databases folder, lists only definitions whose MaxRecords exceed
 * LastRecordUsed, stores each full path in the item's Tag and preselects the first entry.
 * Selection changes refill the detail fields and enable OK only while the selected file exists.
 * Callers read the choice through GetSelectedDatabasePath after the dialog closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Garvaren.Management.UI
{
    public class SelectEmbeddedDatabase : Garvaren.Management.UI.GARVARENBaseDialog
    {
        private System.ComponentModel.IContainer components;
        private Garvaren.Management.UI.Controls.GARVARENButton u_cancel;
        private Garvaren.Management.UI.Controls.GARVARENButton u_ok;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label u_description;
        private System.Windows.Forms.ListView u_databaseList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private TextBox u_availableRecords;
        private TextBox u_totalRecords;
        private Label label3;
        private Label label4;

        /// <summary>
        /// Hides the inherited DesignMode and decides by process name instead: true only when the
        /// running process is named devenv.
        /// </summary>
        public bool DesignMode
        {
            get { return System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("devenv"); }
        }

        public SelectEmbeddedDatabase()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Returns the full path held in the selected item's Tag, or an empty string when nothing
        /// is selected. MultiSelect is off, so index 0 is the only possible selection.
        /// </summary>
        public string GetSelectedDatabasePath()
        {
            string path = "";
            if (u_databaseList.SelectedItems.Count > 0)
            {
                path = (string)u_databaseList.SelectedItems[0].Tag;
            }
            return path;
        }

        private void SelectEmbeddedDatabase_Load(object sender, EventArgs e)
        {
            u_databaseList.Items.Clear();
            // OK starts disabled; only FillDatabaseInfo enables it, once the selected file is
            // found.
            u_ok.Enabled = false;

            if (!DesignMode)
            {
                // Fill Database List.
                string[] digitalFiles = Directory.GetFiles(GarvarenEnvironment.Current.DatabasesPath, "*.ijdb.xml");
                foreach (string file in digitalFiles)
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    EmbeddedDbDefinition def = new EmbeddedDbDefinition();
                    def.Load(file);
                    // Full databases are hidden: MaxRecords 500 with LastRecordUsed 500 gives 0,
                    // so the file is not listed.
                    int availableRecords = def.MaxRecords - def.LastRecordUsed;
                    if (availableRecords > 0)
                    {
                        System.Windows.Forms.ListViewItem item = u_databaseList.Items.Add(name);
                        item.Tag = file;
                    }
                }

                // Makes the single column as wide as the list.
                u_databaseList.Columns[0].Width = u_databaseList.Width;

                if (u_databaseList.Items.Count > 0)
                {
                    // Selecting the first entry raises SelectedIndexChanged, which fills in the
                    // details and enables OK.
                    u_databaseList.Items[0].Selected = true;
                }
            }
        }

        private void u_ok_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void u_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// This also fires when the selection is cleared. The path is then empty, File.Exists
        /// returns false and OK is disabled.
        /// </summary>
        private void u_list_SelectedIndexChanged(object sender, EventArgs e)
        {
            string dbName = GetSelectedDatabasePath();
            FillDatabaseInfo(dbName);
        }

        /// <summary>
        /// Loads the definition and shows its description, capacity and free records. When the file
        /// is missing, only the description is blanked and OK is disabled.
        /// </summary>
        private void FillDatabaseInfo(string databasePath)
        {
            if(File.Exists(databasePath))
            {
                EmbeddedDbDefinition def = new EmbeddedDbDefinition();
                def.Load(databasePath);
                u_description.Text = def.Description;
                u_totalRecords.Text = def.MaxRecords.ToString();
                int availableRecords = def.MaxRecords - def.LastRecordUsed;
                u_availableRecords.Text = availableRecords.ToString();
                u_ok.Enabled = true;
                return;
            }
            u_description.Text = "";
            u_ok.Enabled = false;
        }


        #region Code that was generated by the Windows Forms Designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectEmbeddedDatabase));
            this.u_cancel = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.u_description = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.u_databaseList = new System.Windows.Forms.ListView();
            this.columnHeader1 = (new System.Windows.Forms.ColumnHeader());
            this.u_availableRecords = new System.Windows.Forms.TextBox();
            this.u_totalRecords = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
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
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.u_availableRecords);
            this.groupBox1.Controls.Add(this.u_totalRecords);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.u_description);
            this.groupBox1.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // u_description
            // 
            this.u_description.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.u_description, "u_description");
            this.u_description.Name = "u_description";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // u_databaseList
            // 
            this.u_databaseList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            resources.ApplyResources(this.u_databaseList, "u_databaseList");
            this.u_databaseList.FullRowSelect = true;
            this.u_databaseList.HideSelection = false;
            this.u_databaseList.MultiSelect = false;
            this.u_databaseList.Name = "u_databaseList";
            this.u_databaseList.UseCompatibleStateImageBehavior = false;
            this.u_databaseList.View = System.Windows.Forms.View.List;
            this.u_databaseList.SelectedIndexChanged += new System.EventHandler(this.u_list_SelectedIndexChanged);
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
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // SelectEmbeddedDatabase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.u_databaseList);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.u_cancel);
            this.Controls.Add(this.u_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SelectEmbeddedDatabase";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.SelectEmbeddedDatabase_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
