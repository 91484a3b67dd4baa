/*
 * Lets the user choose an import source: the named device at the given address, or a ready
 * removable drive. On Load, CanImportExportJobs checks whether either is present and, if neither
 * is, warns the user and closes the dialog with Abort. Otherwise FillDestination fills the
 * drop-down list, device first, and selects the first entry. After OK, the caller reads the choice
 * through GetLocation.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace Garvaren.Management.UI
{
    public partial class ImportComponentDialog : GARVARENBaseDialog
    {
        private IPAddress m_ceIpAddress;
        private string m_ceName;
        /// <summary>
        /// Hides the inherited DesignMode property. It is true only when the host process is named
        /// devenv, which makes Load skip the connection checks in the designer.
        /// </summary>
        public bool DesignMode
        {
            get
            {
                return System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("devenv");
            }
        }
        public ImportComponentDialog(IPAddress ipAddressOfCE, string ceName, string title)
        {
            m_ceIpAddress = ipAddressOfCE;
            m_ceName = ceName;
            InitializeComponent();
            // Set after InitializeComponent so the caller's title replaces the text applied from
            // resources.
            this.Text = title;
        }

        private void FillDestination(bool deviceFound)
        {
            // Clearing first keeps repeated calls from adding duplicate entries.
            u_destinationCombo.Items.Clear();
            if (deviceFound)
            {
                LocationInformation li = new LocationInformation(m_ceName, false, false, true);
                u_destinationCombo.Items.Add(li);
            }
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.DriveType == DriveType.Removable)
                {
                    LocationInformation removableInfo = new LocationInformation(drive.Name, false, true, false);
                    u_destinationCombo.Items.Add(removableInfo);
                }
            }
            // When the device was found, index 0 makes it the default. If the list is empty,
            // nothing is selected.
            if ((u_destinationCombo.Items != null) && (u_destinationCombo.Items.Count >= 1))
            {
                u_destinationCombo.SelectedIndex = 0;
            }
        }

        private void ImportConfigurationDialog_Load(object sender, EventArgs e)
        {
            if (DesignMode == false)
            {
                Cursor.Current = Cursors.WaitCursor;

                bool deviceFound = false;
                if (CanImportExportJobs(ref deviceFound) == false)
                {
                    this.DialogResult = DialogResult.Abort;
                    Close();
                }
                FillDestination(deviceFound);
                Cursor.Current = Cursors.Default;
            }
        }

        private void u_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void u_ok_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();

        }
        /// <summary>
        /// Returns null when no item is selected, for example when the list is empty.
        /// </summary>
        public LocationInformation GetLocation()
        {
            return (LocationInformation)u_destinationCombo.SelectedItem;
        }

        /// <summary>
        /// The ref flag returns whether the device is connected, and FillDestination uses it.
        /// </summary>
        private bool CanImportExportJobs(ref bool deviceFound)
        {
            bool canImportExportJobsFlag = true;

            // The controller is offered when its address is known and connected.
            deviceFound = m_ceIpAddress != null && GarvarenFileTransfer.Current.IsConnected(m_ceIpAddress);

            // The user is warned and false is returned when neither the controller nor a
            // removable drive is there, which makes Load abort the dialog.
            if (!deviceFound && !GarvarenFileTransfer.Current.IsRemovableDriveExists())
            {
                GARVARENMessageBox.ShowGARVARENMessageBox(Properties.Resources.IDS_USB_NOT_CONNECTED, Properties.Resources.IDS_GARVAREN_USB_NOT_CONNECTED, MessageBoxButtons.OK);
                canImportExportJobsFlag = false;
            }

            return canImportExportJobsFlag;
        }
    }

}
