/*
 * Shows a dialog for deleting stored jobs from one chosen location: the local disk, a connected CE
 * device, or any ready removable drive. Load fills the location combo and then the job list.
 * Changing the location rebuilds the list, and the list is rebuilt again after each delete pass.
 * Selecting a job shows its details in the job info panel. The currently loaded job is never
 * listed, matched without regard to case. On the CE, any job the device reports as loaded is also
 * left out of the list and skipped on delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Net;
using Brarimex;
using Brarimex.IO;
using Brarimex.Discovery;
using static Brarimex.Discovery.DiscoveryMessages;
using Garvaren.Management.Properties;
using Garvaren.Management.UI.Controls;


namespace Garvaren.Management.UI
{
    public partial class ExistingJobsDeleteDialog : GARVARENBaseDialog
    {
        /// <summary>
        /// When this is null, no CE entry is offered and the CE branches in FillJobs and
        /// u_delete_Click do nothing with the device.
        /// </summary>
        IPAddress				m_ceIpAddress = null;
        string					m_ceName = "";
        /// <summary>
        /// Must not be null once jobs are listed, because FillJobs calls ToUpper on it for every
        /// location.
        /// </summary>
        string					m_currentlyLoadJob = null;
		/// <summary>
		/// True only when the running process is named "devenv". Load then skips all filling, so no
		/// drives or device are queried.
		/// </summary>
		public bool DesignMode { get { return System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("devenv"); } }

		public ExistingJobsDeleteDialog( IPAddress ipAddressOfCE, string ceName, string currentlyLoadJob )
        {
            m_ceIpAddress = ipAddressOfCE;
			m_ceName = ceName;
			m_currentlyLoadJob = currentlyLoadJob;
            InitializeComponent();
        }    

        /// <summary>
        /// Adds the local disk first, so index 0 always exists and is selected. Next comes the CE,
        /// only when an address was given and the transfer layer reports it connected. Last come
        /// the ready removable drives, in GetDrives order. Setting SelectedIndex raises
        /// SelectedValueChanged, which calls FillJobs.
        /// </summary>
        private void FillDestination()
        {
            u_destinationCombo.Items.Clear();

            LocationInformation locInfo = new LocationInformation("Local Disk", true, false, false );
            u_destinationCombo.Items.Add(locInfo);

            if (m_ceIpAddress != null && GarvarenFileTransfer.Current.IsConnected(m_ceIpAddress))
            {
                locInfo = new LocationInformation(m_ceName, false, false, true);
                u_destinationCombo.Items.Add(locInfo);
            }

            // add any USB drives that may be connected
            DriveInfo[] alldrives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in alldrives)
            {
                if (drive.IsReady && drive.DriveType == DriveType.Removable)
                {
                    locInfo = new LocationInformation(drive.Name, false, true, false);
                    u_destinationCombo.Items.Add(locInfo);
                }
            }

            if (u_destinationCombo.Items != null && u_destinationCombo.Items.Count >= 1)
            {
                u_destinationCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Rebuilds the checklist from the selected location, listing names without paths and
        /// sorted with Array.Sort. For example, if the loaded job is "Alpha" and the disk holds
        /// "beta" and "ALPHA", only "beta" is listed.
        /// </summary>
        private void FillJobs()
        {
            u_jobSelectionList.Items.Clear();
            if (u_destinationCombo.SelectedItem != null)
            {
                LocationInformation location = (LocationInformation)u_destinationCombo.SelectedItem;

                if (location.IsLocalDisk)
                {
                    string[] jobSubdirectories = Directory.GetDirectories(GarvarenEnvironment.Current.JobsPath);
                    Array.Sort(jobSubdirectories);
                    for (int i = 0; i < jobSubdirectories.Length; i++)
                    {
                        string file = jobSubdirectories[i];
                        string withoutpath = Path.GetFileName(file);
                        if (m_currentlyLoadJob.ToUpper() != withoutpath.ToUpper())
                        {
                            u_jobSelectionList.Items.Add(withoutpath);
                        }
                    }
                    return;
                }
                else if (location.IsCE)
                {
                    string ceAddress = "";
                    if (m_ceIpAddress != null)
                    {
                        ceAddress = m_ceIpAddress.ToString();
                    }
                    // The CE answer is an untyped ArrayList. It is copied into a string array so
                    // it can be sorted like the local listings.
                    ArrayList jobSubdirectories = GarvarenFileTransfer.Current.GetDirectories(ceAddress, GarvarenEnvironment.Current.CeJobsPath);
                    string[] sortedFiles = new string[jobSubdirectories.Count];
                    for (int i = 0; i < jobSubdirectories.Count; i++)
                    {
                        sortedFiles[i] = (string)jobSubdirectories[i];
                    }
                    Array.Sort(sortedFiles);

                    // Entries come back upper-cased, which is why each name is upper-cased before
                    // Contains.
                    List<string> currentJobListOnCE = GetLoadedJobsListFromCE(m_ceIpAddress);

                    foreach (string job in sortedFiles)
                    {
                        string jobUpperCase = job.ToUpper();
                        if (m_currentlyLoadJob.ToUpper() != jobUpperCase && !currentJobListOnCE.Contains(jobUpperCase))
                        {
                            u_jobSelectionList.Items.Add(job);
                        }
                    }

                    return;
                }
                else if (location.IsUSB)
                {
                    // VolumeName and USBJobsPath are joined by plain concatenation, so any
                    // separator between them must come from one of the two values. A missing
                    // directory simply leaves the list empty.
                    string usbJobDirectory = location.VolumeName + GarvarenEnvironment.Current.USBJobsPath;
                    if (Directory.Exists(usbJobDirectory))
                    {
                        string[] jobSubdirectories = Directory.GetDirectories(usbJobDirectory);
                        Array.Sort(jobSubdirectories);
                        for (int i = 0; i < jobSubdirectories.Length; i++)
                        {
                            string file = jobSubdirectories[i];
                            string withoutpath = Path.GetFileName(file);
                            if (m_currentlyLoadJob.ToUpper() != withoutpath.ToUpper())
                            {
                                u_jobSelectionList.Items.Add(withoutpath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the wait cursor while the job panel is initialized and the drives and device are
        /// queried.
        /// </summary>
        private void ExistingJobsDeleteDialog_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                Cursor.Current = Cursors.WaitCursor;
                u_jobInfo.Initialize();
                FillDestination();
                FillJobs();
                Cursor.Current = Cursors.Default;
            }
        }

        private void u_cancel_Click(object sender, EventArgs e)
        {
            u_jobInfo.ResetImage();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Copies the checked names into a new ArrayList, so later changes to the checklist do not
        /// alter the returned list.
        /// </summary>
        public System.Collections.ArrayList GetSelectedItems()
        {
            System.Collections.ArrayList returnList = new System.Collections.ArrayList();
            System.Windows.Forms.CheckedListBox.CheckedItemCollection checkedItems = u_jobSelectionList.CheckedItems;

            foreach (string item in checkedItems)
            {
                returnList.Add(item);
            }

            return returnList;
        }

        /// <summary>
        /// Returns null if nothing is selected. Load always selects the local disk, though.
        /// </summary>
        public LocationInformation GetLocation()
        {
            return (LocationInformation)u_destinationCombo.SelectedItem;
        }

        /// <summary>
        /// Each checked job gets its own Yes/No/Cancel prompt. Once an answer is Retry, the prompts
        /// stop and every later job is deleted without asking. An answer of Ignore ends the loop.
        /// Any answer other than Yes or Retry skips only that job.
        /// </summary>
        private void u_delete_Click(object sender, EventArgs e)
        {
            u_jobInfo.ResetImage();
            DialogResult result = DialogResult.Yes;
            LocationInformation loc = GetLocation();
            List<string> loadedJobs = new List<string>();

            // For locations other than the CE this list stays empty, so the Contains check below
            // filters nothing.
            if (loc.IsCE && m_ceIpAddress != null)
            {
                loadedJobs = GetLoadedJobsListFromCE(m_ceIpAddress);
            }

            foreach(string selectedJob in u_jobSelectionList.CheckedItems)
            {
                if (!loadedJobs.Contains(selectedJob.ToUpper()))
                {
					// The ampersand is doubled only for the confirmation and splash text. The
					// delete call still uses the unchanged name.
					string deleteJobName = selectedJob.Replace("&", "&&");
					if( result != DialogResult.Retry )
					{
						result = GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Resources.IDS_DELETE_JOB_CONFIRMATION, deleteJobName, loc.ToString()), Resources.IDS_DELETE_CONFIRMATION, MessageBoxButtons.YesNoCancel);
						if (result == DialogResult.Ignore)
						{
							break;
						}
					}
					if (result == DialogResult.Yes || result == DialogResult.Retry)
					{
						// The splash screen is opened and closed around each single deletion, not
						// once for the whole batch.
						SplashScreen.SplashScreen.ShowSplashScreen();
						SplashScreen.SplashScreen.SetStatus(string.Format(Resources.IDS_DELETING_JOB, deleteJobName));
						if (loc.IsLocalDisk)
						{
							GarvarenFileTransfer.Current.DeleteJob(selectedJob, false, "");
						}
						else if (loc.IsUSB)
						{
							GarvarenFileTransfer.Current.DeleteJob(selectedJob, true, loc.VolumeName);
						}
						else if (loc.IsCE && m_ceIpAddress != null)
						{
							GarvarenFileTransfer.Current.DeleteJob(m_ceIpAddress.ToString(), selectedJob);
						}
						SplashScreen.SplashScreen.CloseForm();
					}
                }
            }

            // Refreshes the list so deleted jobs disappear. Rebuilding the items also clears every
            // check.
            FillJobs();
        }

        /// <summary>
        /// Shows details of the highlighted job, which can differ from the checked ones. The device
        /// address is passed as an empty string when none is known.
        /// </summary>
        private void u_jobSelectionList_SelectedIndexChanged(object sender, EventArgs e)
        {
            LocationInformation location = GetLocation();
            if (u_jobSelectionList.SelectedItem != null)
            {
                string jobName = u_jobSelectionList.SelectedItem.ToString();

                string ceAddress = "";
                if (m_ceIpAddress != null)
                {
                    ceAddress = m_ceIpAddress.ToString();
                }
                u_jobInfo.DisplayJobInformation(location, ceAddress, jobName);
            }
            else
            {
                u_jobInfo.ResetImage();
            }
        }

        private void u_destinationCombo_SelectedValueChanged(object sender, EventArgs e)
        {
            FillJobs();
        }

        /// <summary>
        /// Asks the device over discovery for its loaded jobs, waiting with a timeout value of 5000
        /// for the matching response type. With no response, the list is empty, so callers treat no
        /// job as loaded. Each entry is reduced to its file name and upper-cased. For example,
        /// "\Jobs\Alpha" becomes "ALPHA".
        /// </summary>
        private List<string> GetLoadedJobsListFromCE(IPAddress ceIPAddress)
        {
            List<string> returnList = new List<string>();

            Cursor.Current = Cursors.WaitCursor;
            GetLoadedJobsList loadedJobsListMsg = new GetLoadedJobsList(ceIPAddress);

            IBinaryReadWrite readWrite = null;
            bool responseReceived = DiscoveryManager.Current.SendMessageAndGetResponse(ceIPAddress, GET_LOADED_JOBS_LIST, loadedJobsListMsg, 5000, GET_LOADED_JOBS_LIST_RESPONSE, out readWrite);

            if (responseReceived)
            {
                GetLoadedJobsListResponse response = (GetLoadedJobsListResponse)readWrite;
                foreach (string job in response.JobsLoaded)
                {
                    string jobName = Path.GetFileName(job);
                    returnList.Add(jobName.ToUpper());
                }
            }

            Cursor.Current = Cursors.Default;

            return returnList;
        }
    }
}
