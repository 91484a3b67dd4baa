/*
 * Lists the backup archives found in the backup folder so the user can pick one to restore and
 * choose which parts to restore. When the form loads, FindBackupFiles scans the folder for zip
 * files and GetInformationFromFile splits each file name into a machine name, a timestamp and an
 * id. Each file that parses becomes a row whose Tag holds a BackupInformation. After the dialog
 * closes with OK, the caller reads that row back through GetSelectBackupRestoreItem and reads the
 * three Restore flags.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    public partial class RestoreDialog : GARVARENBaseDialog
    {
        /// <summary>
        /// True only when the host process is named exactly "devenv". Load checks it so the
        /// designer never touches the backup folder.
        /// </summary>
        public bool DesignMode
        {
            get { return System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("devenv"); }
        }

        /// <summary>
        /// The three flags read the check boxes live; all three start checked.
        /// </summary>
        public bool RestoreConfigurations
        {
            get { return u_restoreConfiguration.Checked; }
        }

        public bool RestoreJobs
        {
            get { return u_restoreJobs.Checked; }
        }

        public bool RestoreLicense
        {
            get { return u_restoreLicense.Checked; }
        }

        public RestoreDialog()
        {
            InitializeComponent();
        }

        public void FindBackupFiles()
        {
            string[] fileNames;
            string garvarenCEName;
            string garvarenCEGuid;
            string targetFormat;
            string directory;
            string targetPath;
            DateTime backupDT;

            // A missing backup folder is created first, so GetFiles finds an empty folder instead
            // of throwing.
            directory = GarvarenEnvironment.Current.BackupPath;
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            targetPath = directory;
            fileNames = System.IO.Directory.GetFiles(targetPath, "*.zip");

            if (fileNames != null && fileNames.Length > 0)
            {
                // The date and time columns show the same backup time, split using the format
                // culture's long patterns.
                targetFormat = GarvarenEnvironment.Current.FormatCulture.DateTimeFormat.LongDatePattern;
                string timeFormat = GarvarenEnvironment.Current.FormatCulture.DateTimeFormat.LongTimePattern; ;

                for (int index = 0; index < fileNames.Length; index++)
                {
                    // Get just the file name
                    string targetFileName;
                    targetFileName = System.IO.Path.GetFileName(fileNames[index]);

                    // A name with a non-number field, an impossible date or a bad Guid throws
                    // from the parse or from BackupInformation; that file is skipped so the
                    // others still list.
                    try
                    {
                        // A false return means the name has too few underscore fields; that file
                        // is left out without an error.
                        if (this.GetInformationFromFile(targetFileName, out garvarenCEName, out backupDT, out garvarenCEGuid))
                        {
                            ListViewItem target;

                            target = new ListViewItem(
                                new string[] {
                                    garvarenCEName,
                                    backupDT.ToString(targetFormat),
                                    backupDT.ToString(timeFormat) });
                            // The Tag keeps the full path, while the columns show only the parts
                            // parsed from the file name.
                            target.Tag = new BackupInformation(fileNames[index], garvarenCEName, garvarenCEGuid, backupDT);
                            // The list sorts ascending, so each row lands in order of its machine
                            // name rather than in file order.
                            this.u_restoreList.Items.Add(target);
                        }
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// This function takes in a fileName, and breaks it up to get the individual information that
        /// is necessary for the list.
        /// </summary>
        private bool GetInformationFromFile(string fileName, out string IPSCEName, out DateTime backUpDateTime, out string garvarenCEGuid)
        {
            // These defaults are returned only with false, and FindBackupFiles ignores them then.
            IPSCEName = "**INVALID**";
            bool successful = false;
            int seconds = 0, hours = 0, month = 0, day = 0, year = 0, minutes = 0;
            string workingString;
            int index;

            Guid idItem = Guid.Empty;
            garvarenCEGuid = idItem.ToString();

            backUpDateTime = DateTime.Now;

            successful = false;

            // started out as IPSCEName_year_month_day_hr_min_seconds_guid.zip

            workingString = fileName;
            // Names come from the "*.zip" search, so a dot is present and the extension can be cut
            // off here.
            index = workingString.LastIndexOf('.');

            // Pull the extension
            workingString = workingString.Substring(0, index);

            // Fields are peeled from the right, so the machine name may contain underscores:
            // "my_pc_Y_M_D_h_m_s_G.zip" yields the id "G" first and leaves "my_pc" as the name.
            index = workingString.LastIndexOf('_');
            if (index != -1)
            {
                string temp = workingString.Substring(index + 1);

                // The id is kept as raw text and is not parsed as a Guid here.
                garvarenCEGuid = temp;

                workingString = workingString.Substring(0, index);
                index = workingString.LastIndexOf('_');
                if (index != -1)
                {
                    temp = workingString.Substring(index + 1);

                    // Each numeric field must be plain digits, and the six together must form a
                    // valid DateTime. Otherwise Convert.ToInt32 or the DateTime constructor throws
                    // out of this method, and FindBackupFiles skips the file.
                    seconds = System.Convert.ToInt32(temp);

                    workingString = workingString.Substring(0, index);
                    index = workingString.LastIndexOf('_');
                    if (index != -1)
                    {
                        temp = workingString.Substring(index + 1);

                        minutes = System.Convert.ToInt32(temp);

                        workingString = workingString.Substring(0, index);
                        index = workingString.LastIndexOf('_');
                        if (index != -1)
                        {
                            temp = workingString.Substring(index + 1);

                            hours = System.Convert.ToInt32(temp);

                            workingString = workingString.Substring(0, index);
                            index = workingString.LastIndexOf('_');
                            if (index != -1)
                            {
                                temp = workingString.Substring(index + 1);
                                
                                day = System.Convert.ToInt32(temp);

                                workingString = workingString.Substring(0, index);
                                index = workingString.LastIndexOf('_');
                                if (index != -1)
                                {
                                    temp = workingString.Substring(index + 1);

                                    month = System.Convert.ToInt32(temp);

                                    workingString = workingString.Substring(0, index);
                                    index = workingString.LastIndexOf('_');
                                    if (index != -1)
                                    {
                                        temp = workingString.Substring(index + 1);

                                        year = System.Convert.ToInt32(temp);

                                        workingString = workingString.Substring(0, index);

                                        IPSCEName = workingString;

                                        // This runs only when all seven fields were found, so
                                        // success means every number converted and the date is
                                        // valid.
                                        backUpDateTime = new DateTime(year, month, day, hours, minutes, seconds);
                                        successful = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return successful;
        }

        private void RestoreDialog_Load(object sender, EventArgs e)
        {
            // Clearing first means the list holds only the files found by this scan.
            this.u_restoreList.Items.Clear();
            if (!DesignMode)
            {
                FindBackupFiles();
            }
        }

        /// <summary>
        /// Returns null when no row is selected. MultiSelect is off, so at most one row can be
        /// selected.
        /// </summary>
        public BackupInformation GetSelectBackupRestoreItem()
        {
            BackupInformation target = null;

            if (this.u_restoreList.SelectedItems.Count > 0)
            {
                target = (BackupInformation)this.u_restoreList.SelectedItems[0].Tag;
            }
            
            return target;
        }

        #region Button Clicks
        private void u_ok_Click(object sender, EventArgs e)
        {
            // OK closes the dialog even when no row is selected, so callers must handle a null
            // from GetSelectBackupRestoreItem.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void u_cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion
    }
}
