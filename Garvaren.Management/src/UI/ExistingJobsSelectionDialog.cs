/*
 * Lets the user pick jobs either to import from the connected device or a removable drive, or to
 * export from the local jobs folder. On load it checks what is connected, fills the destination
 * combo, then fills the job list from the selected location; when importing, changing the
 * destination refills the list. Selecting a job shows its details and keeps a result code that the
 * selection and key handlers use to uncheck jobs that cannot be used. For export, record counts
 * per job and database definitions cached by database name are checked in the OK handler before
 * the dialog closes. Callers read GetSelectedItems, GetLocation, ProcessDatabaseStatus and both
 * maps afterwards.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Garvaren.Management.UI.Controls;
using LorneZo.Jobs;

namespace Garvaren.Management.UI
{
    public partial class ExistingJobsSelectionDialog : GARVARENBaseDialog
    {
        #region Properties

        public bool DesignMode
        {
            // True only when the process is named devenv; Load then skips all of its setup, so no
            // device or drive queries run in that case.
            get { return System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("devenv"); }
        }

        public bool ProcessDatabaseStatus
        {
            // Copied from the check box only on a successful OK, so it stays false after Cancel or
            // a failed validation.
            get { return m_processDatabaseStatus; }
        }

        public Dictionary<string, int> RecordsToExportMap
        {
            // Keyed by job name. An entry is written whenever the records spinner changes for the
            // selected job, so it can hold jobs that were later unchecked; the OK validation only
            // reads entries for checked jobs.
            get { return m_recordsToExportMap; }
        }

        public Dictionary<string, EmbeddedDbDefinition> DatabaseDefinitions
        {
            // Keyed by database name, not job name, so jobs sharing a database share one loaded
            // definition. Filled only by PopulateDatabaseSettings, i.e. only for databases of jobs
            // the user has selected.
            get { return m_databaseDefinitions; }
        }

        #endregion Properties

        #region ExistingJobsSelectionDialog
        public ExistingJobsSelectionDialog(bool importing, IPAddress ipAddressOfCE, String ceName, String currentlyLoadJob)
        {
            // m_importing stays false until InitializeComponent has run, and both maps are created
            // only at the end, so no handler may depend on them before the constructor returns.
            m_importing = false;
            m_ceIpAddress = ipAddressOfCE;
            m_ceName = ceName;
            InitializeComponent();
            m_importing = importing;
            if (m_importing)
            {
                Text = Garvaren.Management.Properties.Resources.IDS_SELECT_JOBS_TO_IMPORT;
                // Import hides the database panel here; for export PopulateDatabaseSettings
                // decides its visibility per selected job.
                u_databaseSettings.Hide();
            }
            m_currentlyLoadJob = currentlyLoadJob;
            m_recordsToExportMap = new Dictionary<string, int>();
            m_databaseDefinitions = new Dictionary<string, EmbeddedDbDefinition>();
        }

        #endregion ExistingJobsSelectionDialog

        #region Event Handler

        private void FillDestination(bool deviceFound)
        {
            LocationInformation locationInformation;
            // The device entry, when found, is added first, then each ready removable drive.
            // Example: device found and drive E:\ ready gives two entries with the device
            // selected.
            u_destinationCombo.Items.Clear();
            if (deviceFound)
            {
                locationInformation = new LocationInformation(m_ceName, false, false, true);
                u_destinationCombo.Items.Add(locationInformation);
            }
            // Check for removable drives
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in allDrives)
            {
                if (drive.IsReady && drive.DriveType == System.IO.DriveType.Removable)
                {
                    locationInformation = new LocationInformation(drive.Name, false, true, false);
                    u_destinationCombo.Items.Add(locationInformation);
                }
            }
            if (u_destinationCombo.Items != null && u_destinationCombo.Items.Count >= 1)
            {
                // Selecting index 0 raises SelectedValueChanged, which refills the job list when
                // importing; with no entries nothing is selected and an import list stays empty.
                u_destinationCombo.SelectedIndex = 0;
            }
        }

        private void FillJobs()
        {
            // The list is always cleared first, so a destination with no jobs folder or no
            // selection leaves it empty.
            u_jobSelectionList.Items.Clear();
            if (m_importing)
            {
                if (u_destinationCombo.SelectedItem != null)
                {
                    LocationInformation location = (LocationInformation)u_destinationCombo.SelectedItem;
                    if (location.IsCE)
                    {
                        String ipAddress = "";
                        if (m_ceIpAddress != null)
                        {
                            ipAddress = m_ceIpAddress.ToString();
                        }
                        // Directories on the device are fetched by IP address; an empty string is
                        // passed when no address was given. They are copied into a string array
                        // only so they can be sorted.
                        ArrayList jobPaths = GarvarenFileTransfer.Current.GetDirectories(ipAddress, GarvarenEnvironment.Current.CeJobsPath);
                        String[] sortedJobPaths = new String[jobPaths.Count];
                        for (int i = 0; i < jobPaths.Count; i++)
                        {
                            sortedJobPaths[i] = (String)jobPaths[i];
                        }
                        Array.Sort(sortedJobPaths);
                        foreach (String jobPath in sortedJobPaths)
                        {
                            // If a job isn't loaded then add it to the list
                            if (m_currentlyLoadJob.ToUpper() != jobPath.ToUpper())
                            {
                                u_jobSelectionList.Items.Add(jobPath);
                            }
                        }
                    }
                    else if (location.IsUSB)
                    {
                        // The volume name is prefixed directly, e.g. a drive named "E:\" joined
                        // with the USB jobs path.
                        String jobsPath = location.VolumeName + GarvarenEnvironment.Current.USBJobsPath;
                        if (Directory.Exists(jobsPath))
                        {
                            String[] jobPaths = Directory.GetDirectories(jobsPath);
                            Array.Sort(jobPaths);
                            for (int i = 0; i < jobPaths.Length; i++)
                            {
                                // Only display the last portion (eg. \work\jobs\Default, only display Default)
                                String jobPath = jobPaths[i];
                                String justJobDirectory = Path.GetFileName(jobPath);
                                // If a job isn't loaded then add it to the list
                                if (m_currentlyLoadJob.ToUpper() != justJobDirectory.ToUpper())
                                {
                                    u_jobSelectionList.Items.Add(justJobDirectory);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // If we're exporting list what jobs we can export (only local ones)
                String[] jobPaths = Directory.GetDirectories(GarvarenEnvironment.Current.JobsPath);
                // Export lists every local job, including the one currently loaded, sorted by full
                // path.
                Array.Sort(jobPaths);
                for (int i = 0; i < jobPaths.Length; i++)
                {
                    // Only display the last portion (eg. \work\jobs\Default, only display Default)
                    String jobPath = jobPaths[i];
                    u_jobSelectionList.Items.Add(Path.GetFileName(jobPath));
                }
            }
        }

        private void ExistingJobsSelectionDialog_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                // The wait cursor covers the connectivity checks and the directory listings that
                // follow.
                Cursor.Current = Cursors.WaitCursor;
                u_jobInfo.Initialize();
                // Check to see if the drives are plugged in
                bool deviceFound = false;
                // When no device and no removable drive is present, the dialog is marked Abort and
                // closed.
                bool canOpenDialog = CanImportExportJobs(ref deviceFound);
                if (!canOpenDialog)
                {
                    DialogResult = DialogResult.Abort;
                    Close();
                }

                FillDestination(deviceFound);
                FillJobs();
                if (m_importing)
                {
                    // Import swaps the layout: the location box takes the job box's original
                    // position and the job box moves down by the location box's height plus 20.
                    // Example: job box at (12, 12) and a location box 50 high puts the location
                    // box at (12, 12) and the job box at (12, 82).
                    Point tempLocation = u_fileBox.Location;
                    u_jobLocation.Text = Garvaren.Management.Properties.Resources.IDS_IMPORT_FROM;
                    u_fileBox.Text = Garvaren.Management.Properties.Resources.IDS_JOBS_TO_IMPORT;
                    u_jobLocation.Location = tempLocation;
                    u_fileBox.Location = new Point(u_fileBox.Location.X, u_fileBox.Location.Y + u_jobLocation.Height + 20);
                    u_processDatabaseStatus.Show();
                    u_warning.Show();
                }
                else
                {
                    u_warning.Hide();
                    u_processDatabaseStatus.Hide();
                    // Export hides the import-only controls and sets the database panel for
                    // whatever job is selected, which after filling is usually none, so the panel
                    // is hidden.
                    PopulateDatabaseSettings();
                }
                Cursor.Current = Cursors.Default;
                // The key handler is attached only after the list is filled.
                u_jobSelectionList.KeyDown += new KeyEventHandler(u_jobSelectionList_KeyDown);
            }
        }

        private void u_jobSelectionList_KeyDown(object sender, KeyEventArgs e)
        {
            // Key value 32 is the space key, which toggles the check of the selected item.
            // m_jobInfoRetrieveResult belongs to the item last shown, so a failed job cannot be
            // checked with the keyboard; other negative codes are blocked without a message.
            if (e.KeyValue == 32 && u_jobSelectionList.SelectedIndex >= 0)
            {
                if (m_jobInfoRetrieveResult < 0)
                {
                    if (m_jobInfoRetrieveResult == -1)
                    {
                        System.Windows.Forms.MessageBox.Show(Garvaren.Management.Properties.Resources.ResourceManager.GetString("WrongJobVersion"), string.Empty, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                    if (m_jobInfoRetrieveResult == -2)
                    {
                        System.Windows.Forms.MessageBox.Show(Garvaren.Management.Properties.Resources.ResourceManager.GetString("IncorrectJobSchema"), string.Empty, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                    u_jobSelectionList.SetItemChecked(u_jobSelectionList.SelectedIndex, false);
                    // Suppressing the key stops the list from toggling the item back to checked
                    // after it was just cleared.
                    e.SuppressKeyPress = true;
                }
            }
        }

        private void u_cancel_Click(object sender, EventArgs e)
        {
            // The job preview is cleared on every path that closes the dialog.
            u_jobInfo.ResetImage();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void u_ok_Click(object sender, EventArgs e)
        {
            // Only export checks record counts; import always proceeds.
            bool useEmbeddedDatabaseSupported = true;
            if (!m_importing)
            {
                useEmbeddedDatabaseSupported = ValidateEmbeddedDatabaseSupport();
            }
            if (useEmbeddedDatabaseSupported)
            {
                u_jobInfo.ResetImage();
                m_processDatabaseStatus = u_processDatabaseStatus.Checked;
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // The designer gives u_ok DialogResult OK, which would close the dialog after a
                // failed check and send the export on without its records; None keeps it open.
                DialogResult = DialogResult.None;
            }
        }

        public ArrayList GetSelectedItems()
        {
            // Returns checked job names in list order; each entry is cast to String, so the list
            // must hold strings only, which FillJobs ensures.
            ArrayList selectedItems = new ArrayList();
            foreach (String selectedItem in u_jobSelectionList.CheckedItems)
            {
                selectedItems.Add(selectedItem);
            }
            return selectedItems;
        }

        private void u_destinationCombo_SelectedValueChanged(object sender, EventArgs e)
        {
            // Export lists local jobs whatever the destination, so only import needs a refill.
            if (m_importing)
            {
                u_jobInfo.ResetImage();
                FillJobs();
            }
        }

        /// <summary>
        /// Wired to the database status check box; its value is read directly in u_ok_Click
        /// instead.
        /// </summary>
        private void u_exportAlphaCodes_CheckedChanged(object sender, EventArgs e)
        {
        }

        public LocationInformation GetLocation()
        {
            // Null when the combo has no entries.
            return ((LocationInformation)u_destinationCombo.SelectedItem);
        }

        private void u_jobSelectionList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With CheckOnClick, one click both selects and toggles an item, so this runs before
            // the user sees the check change. Export always reads from the local disk with an
            // empty IP address.
            u_jobInfo.ResetImage();
            if (u_jobSelectionList.SelectedItem != null)
            {
                String jobPath = u_jobSelectionList.SelectedItem.ToString();
                if (jobPath.Length > 0)
                {
                    LocationInformation location;
                    String ipAddress = "";
                    if (m_importing)
                    {
                        location = GetLocation();
                        if (m_ceIpAddress != null)
                        {
                            ipAddress = m_ceIpAddress.ToString();
                        }
                    }
                    else
                    {
                        location = new LocationInformation("Local Disk", true, false, false);
                    }
                    m_jobInfoRetrieveResult = u_jobInfo.DisplayJobInformation(location, ipAddress, jobPath);

                    // A negative result unchecks the item; the message is shown only if the item
                    // was checked at that moment, so selecting a failed job without checking it
                    // stays silent.
                    if (m_jobInfoRetrieveResult < 0)
                    {
                        Cursor.Current = Cursors.Arrow;
                        if (u_jobSelectionList.GetItemChecked(u_jobSelectionList.SelectedIndex))
                        {
                            if (m_jobInfoRetrieveResult == -1)
                            {
                                System.Windows.Forms.MessageBox.Show(Garvaren.Management.Properties.Resources.ResourceManager.GetString("WrongJobVersion"), string.Empty, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            }
                            if (m_jobInfoRetrieveResult == -2)
                            {
                                System.Windows.Forms.MessageBox.Show(Garvaren.Management.Properties.Resources.ResourceManager.GetString("IncorrectJobSchema"), string.Empty, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            }
                        }
                        u_jobSelectionList.SetItemChecked(u_jobSelectionList.SelectedIndex, false);
                    }
                }
            }
            // Runs on every selection change, including when the selection is cleared; when
            // importing it just keeps the database panel hidden.
            PopulateDatabaseSettings();
        }
        #endregion Event Handler

        #region Private Methods and Events
        // Check to see if the drives are plugged in
        bool CanImportExportJobs(ref bool deviceFound)
        {
            // Returns false only when neither the device nor a removable drive is present. A
            // missing device with a drive present shows a notice but still returns true.
            // deviceFound stays false when no device address was given.
            bool canImportExport = false;

            deviceFound = false;
            if (m_ceIpAddress != null)
            {
                deviceFound = GarvarenFileTransfer.Current.IsConnected(m_ceIpAddress);
            }
            bool usbDriveFound = GarvarenFileTransfer.Current.IsRemovableDriveExists();

            // CE or Removable drives are present. We can do different operations.
            canImportExport = true;
            if (!deviceFound)
            {
                if (usbDriveFound)
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(Garvaren.Management.Properties.Resources.IDS_CE_NOT_CONNECTED_DRIVE_ONLY, Garvaren.Management.Properties.Resources.IDS_GARVAREN_CE_NOT_CONNECTED, System.Windows.Forms.MessageBoxButtons.OK);
                }
                else
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Garvaren.Management.Properties.Resources.IDS_CE_NOT_CONNECTED_NO_DRIVES, GarvarenEnvironment.Current.CeProductName), Garvaren.Management.Properties.Resources.IDS_GARVAREN_CE_NOT_CONNECTED, System.Windows.Forms.MessageBoxButtons.OK);
                    canImportExport = false;
                }
            }
            return canImportExport;
        }

        bool ValidateEmbeddedDatabaseSupport()
        {
            // For each checked job with an embedded database, the count to export must be positive
            // and the database definition must already be cached, which happens only if the job
            // was selected at least once.
            bool useEmbeddedDatabaseSupported = true;
            ArrayList items = GetSelectedItems();
            // Running total per database name, started at LastRecordUsed, so jobs that share a
            // database are summed. Example: MaxRecords 100000, LastRecordUsed 90000; job A with
            // 6000 gives 96000, job B with 5000 would reach 101000 and fails.
            Dictionary<string, int> dictionary = new Dictionary<string, int>();

            foreach (string item in items)
            {
                // Properties are loaded by job name for every checked job, including jobs without
                // an embedded database.
                JobProperties jobProperties = GarvarenManager.Current.LoadJobProperties(item);
                if (jobProperties.UseEmbeddedDatabase && jobProperties.DatabaseName.Length > 0)
                {
                    if (!m_recordsToExportMap.TryGetValue(item, out int recordsToExport))
                    {
                        recordsToExport = 0;
                    }

                    if (!m_databaseDefinitions.TryGetValue(jobProperties.DatabaseName, out EmbeddedDbDefinition databaseDefinition))
                    {
                        databaseDefinition = null;
                    }

                    if (recordsToExport <= 0 || databaseDefinition == null)
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Garvaren.Management.Properties.Resources.IDS_RECORDS_UNAVAILABLE, item));
                        useEmbeddedDatabaseSupported = false;
                    }
                    else
                    {
                        if (!dictionary.TryGetValue(jobProperties.DatabaseName, out int recordsCnt))
                        {
                            recordsCnt = databaseDefinition.LastRecordUsed;
                            dictionary.Add(jobProperties.DatabaseName, recordsCnt);
                        }
                        if (recordsCnt + recordsToExport > databaseDefinition.MaxRecords)
                        {
                            GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Garvaren.Management.Properties.Resources.IDS_RECORDS_UNAVAILABLE, item));
                            useEmbeddedDatabaseSupported = false;
                        }
                        else
                        {
                            recordsCnt += recordsToExport;
                            dictionary[jobProperties.DatabaseName] = recordsCnt;
                        }
                    }
                    if (!useEmbeddedDatabaseSupported)
                    {
                        // The first failing job is selected, which raises SelectedIndexChanged and
                        // shows its details and database panel, and the loop stops after a single
                        // message.
                        u_jobSelectionList.SelectedItem = item;
                        break;
                    }
                }
            }
            return useEmbeddedDatabaseSupported;
        }

        void PopulateDatabaseSettings()
        {
            bool visible = false;
            if (!m_importing && u_jobSelectionList.SelectedItem != null)
            {
                string jobName = u_jobSelectionList.SelectedItem.ToString();
                if (jobName.Length > 0)
                {
                    // Properties are reloaded on each call; only the database definition is
                    // cached.
                    JobProperties jobProperties = GarvarenManager.Current.LoadJobProperties(jobName);
                    if (jobProperties.UseEmbeddedDatabase && jobProperties.DatabaseName.Length > 0)
                    {
                        visible = true;
                        EmbeddedDbDefinition databaseDefinition = null;
                        if (!m_databaseDefinitions.TryGetValue(jobProperties.DatabaseName, out databaseDefinition))
                        {
                            // A database not yet in the cache is loaded from the databases folder
                            // under its name and kept for the dialog's lifetime, so later edits to
                            // that file are not seen while it is open.
                            String databaseFullPath = Path.Combine(GarvarenEnvironment.Current.DatabasesPath, jobProperties.DatabaseName);
                            databaseDefinition = new EmbeddedDbDefinition();
                            databaseDefinition.Load(databaseFullPath);
                            m_databaseDefinitions.Add(jobProperties.DatabaseName, databaseDefinition);
                        }
                        u_totalRecords.Text = databaseDefinition.MaxRecords.ToString();
                        if (!m_recordsToExportMap.TryGetValue(jobName, out int recordsToExport))
                        {
                            recordsToExport = 0;
                        }
                        // Example: MaxRecords 100000 and LastRecordUsed 30000 give 70000
                        // available, so the spinner maximum is 70000; with LastRecordUsed 10000,
                        // 90000 are available and the maximum is capped at 80000.
                        int availableRecords = databaseDefinition.MaxRecords - databaseDefinition.LastRecordUsed;
                        u_availableRecords.Text = availableRecords.ToString();
                        u_recordsToExport.Maximum = m_maxRecordsToExport > availableRecords ? availableRecords : m_maxRecordsToExport;
                        u_recordsToExport.Minimum = 0;
                        // Maximum and Minimum are set before Value. A changed Value raises
                        // ValueChanged, which writes it back to the map for this job, so showing a
                        // job can add its stored or zero count as an entry.
                        u_recordsToExport.Value = recordsToExport;
                    }
                }
            }
            u_databaseSettings.Visible = visible;
        }

        private void u_recordsToExport_ValueChanged(object sender, EventArgs e)
        {
            // The count is always stored under the currently selected job, which is the job whose
            // settings PopulateDatabaseSettings last displayed.
            if (u_jobSelectionList.SelectedItem != null)
            {
                String jobName = u_jobSelectionList.SelectedItem.ToString();
                if (jobName.Length > 0)
                {
                    m_recordsToExportMap[jobName] = (int)u_recordsToExport.Value;
                }
            }
        }
        #endregion Private Methods and Events

        #region Private Variables
        private bool m_importing;
        private IPAddress m_ceIpAddress = null;
        private String m_currentlyLoadJob;
        /// <summary>
        /// Cap on records exported per job, shared by all dialog instances; the spinner maximum is
        /// the lower of this and the available records.
        /// </summary>
        private static int m_maxRecordsToExport = 80000;
        private String m_ceName;
        bool m_processDatabaseStatus;

        private Dictionary<String, int> m_recordsToExportMap;
        private Dictionary<String, EmbeddedDbDefinition> m_databaseDefinitions;
        /// <summary>
        /// Result of the last DisplayJobInformation call; negative means the job cannot be used,
        /// with -1 and -2 mapped to dedicated messages.
        /// </summary>
        private int m_jobInfoRetrieveResult;
        #endregion Private Variables
    }
}
