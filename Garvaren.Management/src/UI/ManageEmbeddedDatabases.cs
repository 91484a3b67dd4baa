/*
 * Lets the user view, archive or delete the embedded database definition files in the
 * environment's databases folder, and pick whether databases are archived, deleted or kept
 * automatically. Loading fills a checked list from the *.ijdb.xml files. Selecting an entry reads
 * its definition to show the description and record counts, and clears its check when that read
 * fails. The archive and delete buttons copy the checked names first, then call the public static
 * ArchiveDatabase or DeleteDatabase once per name; other code can call these helpers with
 * Silently=true to skip prompts and error boxes. The three radio buttons keep
 * VariableManager.AutoArchive and AutoDelete from both being set, and they save the variables when
 * they change.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using Garvaren.Management.Properties;
using Garvaren.Variables;

namespace Garvaren.Management.UI
{
    public class ManageEmbeddedDatabases : Garvaren.Management.UI.GARVARENBaseDialog
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckedListBox u_databaseList;
        private System.Windows.Forms.Button u_deleteButton;
        private System.Windows.Forms.Button u_archiveButton;
        private Garvaren.Management.UI.Controls.GARVARENButton u_ok;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label u_description;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox u_totalRecords;
        private System.Windows.Forms.TextBox u_availableRecords;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RadioButton u_autoArchivalRadioButton;
        private System.Windows.Forms.RadioButton u_autoDeletionRadioButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton u_manualOnlyButton;

        public ManageEmbeddedDatabases()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the selected entry's definition cannot be read, its check mark is cleared so that
        /// entry is left out of CheckedItems for archive and delete.
        /// </summary>
        private void u_databaseList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (u_databaseList.SelectedItem != null)
            {
                string name = u_databaseList.SelectedItem.ToString();
                if(!FillDatabaseInfo(name))
                {
                    u_databaseList.SetItemChecked(u_databaseList.SelectedIndex,false);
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

        private void ManageEmbeddedDatabases_Load(object sender, EventArgs e)
        {
            u_databaseList.Items.Clear();

            if (!this.DesignMode)
            {
                // Fill Database List.
                string[] digitalFiles = Directory.GetFiles(GarvarenEnvironment.Current.DatabasesPath, "*.ijdb.xml");
                Array.Sort(digitalFiles);
                foreach (string file in digitalFiles)
                {
                    // Only the last extension is removed: sales.ijdb.xml becomes sales.ijdb, and
                    // FillDatabaseInfo and the static helpers rebuild the file name by appending
                    // .xml.
                    string name = Path.GetFileNameWithoutExtension(file);
                    u_databaseList.Items.Add(name);
                }
            }

            // Assigning Checked fires the CheckedChanged handlers whenever the value changes, and
            // they rewrite the VariableManager flags and call SaveVariables. The designer starts
            // with auto-archive checked, so a stored AutoArchive of false causes a save during
            // load.
            u_autoArchivalRadioButton.Checked = VariableManager.AutoArchive;
            u_autoDeletionRadioButton.Checked = VariableManager.AutoDelete;
            // Manual mode is checked only when neither flag is set. The flags are read again here
            // because the assignments above may already have changed them through the handlers.
            u_manualOnlyButton.Checked = (VariableManager.AutoArchive || VariableManager.AutoDelete)? false : true;

            this.FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        /// <summary>
        /// Rebuilds the definition path as list name plus .xml, loads it, and shows the
        /// description, capacity and remaining records. It returns false and blanks all three
        /// fields when the file is missing or Load reports failure.
        /// </summary>
        private bool FillDatabaseInfo(string database)
        {
            // The path is built by plain concatenation, so DatabasesPath must end with a directory
            // separator for this to name a file inside it.
            string dbFile = GarvarenEnvironment.Current.DatabasesPath + database + ".xml";
            bool fillInfo = false;
            if(File.Exists(dbFile))
            {
                EmbeddedDbDefinition def = new EmbeddedDbDefinition();
                if(def.Load(dbFile))
                {
                    u_description.Text = def.Description;
                    u_totalRecords.Text = def.MaxRecords.ToString();
                    // Remaining capacity: MaxRecords 1000 and LastRecordUsed 250 give 750.
                    int availRecords = def.MaxRecords - def.LastRecordUsed;
                    u_availableRecords.Text = availRecords.ToString();
                    fillInfo = true;
                }
            }
            if (fillInfo == false)
            {
                u_description.Text = "";
                u_totalRecords.Text = "";
                u_availableRecords.Text = "";
            }
            return fillInfo;
        }

        /// <summary>
        /// Archives each checked entry. Every ArchiveDatabase call asks for its own confirmation,
        /// so the user can decline one database at a time. Entries that are declined or fail to
        /// archive stay in the list.
        /// </summary>
        private void u_archiveButton_Click(object sender, EventArgs e)
        {
            // The checked names are copied into a separate list before any are removed, because
            // removing items from the list box while enumerating CheckedItems would break the
            // enumeration.
            ArrayList selected = new ArrayList();
            string dest = GarvarenEnvironment.Current.DatabaseArchivalPath;

            // First collect the list ot checked items in the selected list.
            foreach (string database in u_databaseList.CheckedItems)
            {
                selected.Add(database);
            }
            if (selected.Count == 0)
            {
                GARVARENMessageBox.ShowGARVARENMessageBox(Resources.DatabaseNotSelected);
                return;
            }

            // Now archive the selected databases and remove it from display list.
            for (int i = 0; i < selected.Count; ++i)
            {
                string item = selected[i] as string;
                if (item != null)
                {
                    if (ArchiveDatabase(item, false))
                    {
                        u_databaseList.Items.Remove(selected[i]);
                    }
                }
            }
        }


        /// <summary>
        /// Moves DatabasesPath + name.xml to DatabaseArchivalPath + name.xml, creating the archive
        /// folder on first use, then deletes the matching .txt.schema file from the databases
        /// folder. It returns false with no file touched if the user declines. It also returns
        /// false when the move fails, showing an error box unless Silently is set.
        /// </summary>
        public static bool ArchiveDatabase(string databaseName, bool Silently)
        {
            string source = GarvarenEnvironment.Current.DatabasesPath + databaseName + ".xml";
            string dest = GarvarenEnvironment.Current.DatabaseArchivalPath + databaseName + ".xml";

            // Confirm Archival.
            if (!Silently)
            {
                // Yes continues; No or Cancel returns false before any file is touched.
                DialogResult result = GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_VERIFY_ARCHIVE, GarvarenEnvironment.Current.ProductName, MessageBoxButtons.YesNo);
                if (result == System.Windows.Forms.DialogResult.No
                    || result == System.Windows.Forms.DialogResult.Cancel)
                {
                    // User doesn't want to archive.
                    return false;
                }
            }
            try
            {
                // DirectoryNotFoundException must be caught before IOException because it derives
                // from it; in the other order the create-and-retry path would never run.
                Directory.Move(source, dest);
            }
            catch (DirectoryNotFoundException)
            {
                // Target Directory Not present, create and move.
                Directory.CreateDirectory(GarvarenEnvironment.Current.DatabaseArchivalPath);
                try
                {
                    // This is the second attempt, made after the archive folder is created. Any
                    // failure here is reported and returns false, so the source file stays in
                    // place.
                    Directory.Move(source, dest);
                }
                catch
                {
                    if (!Silently)
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_ERROR_DB_ARCHIVE, databaseName));
                    }
                    return false;
                }
            }
            catch (IOException)
            {
                // The target already exists or the store is locked: nothing was moved, so the
                // source must not be deleted below.
                if (!Silently)
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_ERROR_DB_ARCHIVE, databaseName));
                }
                return false;
            }
            catch
            {
                if (!Silently)
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_ERROR_DB_ARCHIVE, databaseName));
                }
                return false;
            }

            // Delete Schema as well.
            string name = Path.GetFileNameWithoutExtension(databaseName);
            // Removing the extension from the list name drops .ijdb, so sales.ijdb gives
            // sales.txt.schema. File.Delete does not throw when the file is absent.
            File.Delete(GarvarenEnvironment.Current.DatabasesPath + name + ".txt.schema");
            // After a successful move the source path no longer exists, and File.Delete on a
            // missing path does nothing.
            File.Delete(source);
            return true;
        }

        /// <summary>
        /// Unlike archiving, one confirmation covers all checked entries. DeleteDatabase is then
        /// called with Silently=false so that each entry's failure is reported.
        /// </summary>
        private void u_deleteButton_Click(object sender, EventArgs e)
        {
            // First collect the list ot checked items in the selected list.
            ArrayList selected = new ArrayList();
            foreach (string database in u_databaseList.CheckedItems)
            {
                selected.Add(database);
            }
            if (selected.Count > 0) // If something is selected, ask for confirmation.
            {
                DialogResult result = GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_VERIFY_DELETE, GarvarenEnvironment.Current.ProductName, MessageBoxButtons.YesNo);
                if (result == System.Windows.Forms.DialogResult.No
                    || result == System.Windows.Forms.DialogResult.Cancel)
                {
                    // User doesn't want to delete.
                    return;
                }
            }
            else
            {
                GARVARENMessageBox.ShowGARVARENMessageBox(Resources.DatabaseNotSelected);
                return;
            }

            // Now delete the selected databases and remove it from display list.
            for (int i = 0; i < selected.Count; ++i )
            {
                string item = selected[i] as string;
                if (item != null)
                {
                    if (DeleteDatabase(item, false))
                    {
                        u_databaseList.Items.Remove(selected[i]);
                    }
                }
            }
        }



        /// <summary>
        /// Deletes the schema file first, then the definition file. A failure in either returns
        /// false, with an error box unless Silently is set; if the schema delete throws, the
        /// definition file is left in place. Missing files do not count as failures because
        /// File.Delete ignores them.
        /// </summary>
        public static bool DeleteDatabase(string databaseName, bool Silently)
        {
            string source = GarvarenEnvironment.Current.DatabasesPath + databaseName + ".xml";
            string name = Path.GetFileNameWithoutExtension(databaseName);
            string schemaFile = GarvarenEnvironment.Current.DatabasesPath + name + ".txt.schema";

            // Delete Schema as well.
            try
            {
                File.Delete(schemaFile);
                File.Delete(source);
            }
            catch
            {
                if (!Silently)
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_ERROR_DB_DELETE, databaseName));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checking this button clears the other flag and unchecks the other two buttons. Those
        /// unchecks fire their own handlers, so one switch can call SaveVariables several times.
        /// Unchecking it only clears AutoArchive.
        /// </summary>
        private void u_autoArchivalRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (u_autoArchivalRadioButton.Checked)
            {
                VariableManager.AutoArchive = true;
                VariableManager.AutoDelete = false;
                u_autoDeletionRadioButton.Checked = false;
                u_manualOnlyButton.Checked = false;
            }
            else
            {
                VariableManager.AutoArchive = false;
            }
            GarvarenManager.Current.SaveVariables("");
        }

        /// <summary>
        /// Mirrors the auto-archive handler with AutoArchive and AutoDelete swapped.
        /// </summary>
        private void u_autoDeletionRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (u_autoDeletionRadioButton.Checked)
            {
                VariableManager.AutoArchive = false;
                VariableManager.AutoDelete = true;
                u_autoArchivalRadioButton.Checked = false;
                u_manualOnlyButton.Checked = false;
            }
            else
            {
                VariableManager.AutoDelete = false;
            }
            GarvarenManager.Current.SaveVariables("");
        }

        /// <summary>
        /// Acts only when checked. Manual mode is unchecked only through another button being
        /// checked, and that button's handler saves.
        /// </summary>
        private void u_manualOnlyButton_CheckedChanged(object sender, EventArgs e)
        {
            if (u_manualOnlyButton.Checked)
            {
                VariableManager.AutoArchive = false;
                VariableManager.AutoDelete = false;
                u_autoArchivalRadioButton.Checked = false;
                u_autoDeletionRadioButton.Checked = false;
                GarvarenManager.Current.SaveVariables("");
            }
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

        /// <summary>
        /// Text, positions and sizes come from the form's resource file through ApplyResources. The
        /// auto-archive button is checked before its handler is attached, so that initial value
        /// fires no handler.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManageEmbeddedDatabases));
			this.u_databaseList = new System.Windows.Forms.CheckedListBox();
			this.u_deleteButton = new System.Windows.Forms.Button();
			this.u_archiveButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.u_description = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.u_totalRecords = new System.Windows.Forms.TextBox();
			this.u_availableRecords = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.u_autoArchivalRadioButton = new System.Windows.Forms.RadioButton();
			this.u_autoDeletionRadioButton = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.u_manualOnlyButton = new System.Windows.Forms.RadioButton();
			this.u_ok = new Garvaren.Management.UI.Controls.GARVARENButton();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// u_databaseList
			// 
			this.u_databaseList.CheckOnClick = true;
			this.u_databaseList.FormattingEnabled = true;
			resources.ApplyResources(this.u_databaseList, "u_databaseList");
			this.u_databaseList.Name = "u_databaseList";
			this.u_databaseList.SelectedIndexChanged += new System.EventHandler(this.u_databaseList_SelectedIndexChanged);
			// 
			// u_deleteButton
			// 
			resources.ApplyResources(this.u_deleteButton, "u_deleteButton");
			this.u_deleteButton.Name = "u_deleteButton";
			this.u_deleteButton.UseVisualStyleBackColor = true;
			this.u_deleteButton.Click += new System.EventHandler(this.u_deleteButton_Click);
			// 
			// u_archiveButton
			// 
			resources.ApplyResources(this.u_archiveButton, "u_archiveButton");
			this.u_archiveButton.Name = "u_archiveButton";
			this.u_archiveButton.UseVisualStyleBackColor = true;
			this.u_archiveButton.Click += new System.EventHandler(this.u_archiveButton_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// u_description
			// 
			this.u_description.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this.u_description, "u_description");
			this.u_description.Name = "u_description";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// u_totalRecords
			// 
			resources.ApplyResources(this.u_totalRecords, "u_totalRecords");
			this.u_totalRecords.Name = "u_totalRecords";
			this.u_totalRecords.ReadOnly = true;
			// 
			// u_availableRecords
			// 
			resources.ApplyResources(this.u_availableRecords, "u_availableRecords");
			this.u_availableRecords.Name = "u_availableRecords";
			this.u_availableRecords.ReadOnly = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// u_autoArchivalRadioButton
			// 
			resources.ApplyResources(this.u_autoArchivalRadioButton, "u_autoArchivalRadioButton");
			this.u_autoArchivalRadioButton.Checked = true;
			this.u_autoArchivalRadioButton.Name = "u_autoArchivalRadioButton";
			this.u_autoArchivalRadioButton.TabStop = true;
			this.u_autoArchivalRadioButton.UseVisualStyleBackColor = true;
			this.u_autoArchivalRadioButton.CheckedChanged += new System.EventHandler(this.u_autoArchivalRadioButton_CheckedChanged);
			// 
			// u_autoDeletionRadioButton
			// 
			resources.ApplyResources(this.u_autoDeletionRadioButton, "u_autoDeletionRadioButton");
			this.u_autoDeletionRadioButton.Name = "u_autoDeletionRadioButton";
			this.u_autoDeletionRadioButton.UseVisualStyleBackColor = true;
			this.u_autoDeletionRadioButton.CheckedChanged += new System.EventHandler(this.u_autoDeletionRadioButton_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.u_availableRecords);
			this.groupBox1.Controls.Add(this.u_totalRecords);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.u_description);
			this.groupBox1.Controls.Add(this.label1);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// u_manualOnlyButton
			// 
			resources.ApplyResources(this.u_manualOnlyButton, "u_manualOnlyButton");
			this.u_manualOnlyButton.Name = "u_manualOnlyButton";
			this.u_manualOnlyButton.UseVisualStyleBackColor = true;
			this.u_manualOnlyButton.CheckedChanged += new System.EventHandler(this.u_manualOnlyButton_CheckedChanged);
			// 
			// u_ok
			// 
			resources.ApplyResources(this.u_ok, "u_ok");
			this.u_ok.Name = "u_ok";
			this.u_ok.UseVisualStyleBackColor = true;
			this.u_ok.Click += new System.EventHandler(this.u_cancel_Click);
			// 
			// ManageEmbeddedDatabases
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.u_manualOnlyButton);
			this.Controls.Add(this.u_autoArchivalRadioButton);
			this.Controls.Add(this.u_autoDeletionRadioButton);
			this.Controls.Add(this.u_archiveButton);
			this.Controls.Add(this.u_deleteButton);
			this.Controls.Add(this.u_databaseList);
			this.Controls.Add(this.u_ok);
			this.Controls.Add(this.groupBox1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ManageEmbeddedDatabases";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.ManageEmbeddedDatabases_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
    }
}
