using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LorneZo.Jobs;

namespace Garvaren.Management.UI.Controls
{
    /// <summary>
    /// Shows what the job dialogs need to know about the job selected in their list: its print
    /// resolution, width, print density and database, read through the host (GarvarenManager
    /// GetJobInfo / GetJobDatabaseInfo) and the job's JobProperties.xml.
    /// </summary>
    public class JobInfo : UserControl
    {
        private Label u_resolution;
        private Label u_width;
        private Label u_density;
        private Label u_database;

        /// <summary>
        /// Where a controller job is copied to be read; cleared by Initialize.
        /// </summary>
        private string m_downloadFolder;

        public JobInfo()
        {
            u_resolution = AddRow("Resolution:", 0);
            u_width = AddRow("Job width:", 1);
            u_density = AddRow("Print density:", 2);
            u_database = AddRow("Database:", 3);
        }

        private Label AddRow(string caption, int row)
        {
            Label captionLabel = new Label();
            captionLabel.Text = caption;
            captionLabel.Location = new Point(0, row * 20);
            captionLabel.Size = new Size(80, 18);
            Label valueLabel = new Label();
            valueLabel.Location = new Point(82, row * 20);
            valueLabel.Size = new Size(150, 18);
            valueLabel.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(captionLabel);
            Controls.Add(valueLabel);
            return valueLabel;
        }

        /// <summary>
        /// Called once when the owning dialog loads: starts with an empty display and an empty
        /// download folder.
        /// </summary>
        public void Initialize()
        {
            m_downloadFolder = GarvarenEnvironment.Current.TempWorkingPath + @"JobInfo\";
            GarvarenFileTransfer.ClearDirectory(m_downloadFolder);
            ResetImage();
        }

        /// <summary>
        /// Blanks the shown job information.
        /// </summary>
        public void ResetImage()
        {
            u_resolution.Text = "";
            u_width.Text = "";
            u_density.Text = "";
            u_database.Text = "";
        }

        /// <summary>
        /// Shows the job named job found at location: the local JobsPath, the drive's
        /// USBJobsPath, or the controller's CeJobsPath (copied first to a local folder). Returns 0
        /// when shown, -2 when its JobProperties.xml cannot be read (wrong schema) and -1 when it
        /// carries no print resolution this version can use (wrong version).
        /// </summary>
        public int DisplayJobInformation(LocationInformation location, string ceAddress, string job)
        {
            ResetImage();

            string jobFolder;
            if (location.IsCE)
            {
                if (m_downloadFolder == null)
                {
                    Initialize();
                }
                jobFolder = m_downloadFolder + job;
                if (!Directory.Exists(jobFolder))
                {
                    Directory.CreateDirectory(jobFolder);
                    GarvarenFileTransfer.Current.DownloadDirectory(ceAddress, GarvarenEnvironment.Current.CeJobsPath + @"\" + job, jobFolder);
                }
            }
            else if (location.IsUSB)
            {
                jobFolder = location.VolumeName + GarvarenEnvironment.Current.USBJobsPath + job;
            }
            else
            {
                jobFolder = GarvarenEnvironment.Current.JobsPath + job;
            }

            JobProperties props = new JobProperties();
            string propertiesFile = jobFolder + GarvarenEnvironment.Current.JobPropertiesFileName;
            if (File.Exists(propertiesFile))
            {
                try
                {
                    props.Load(propertiesFile);
                }
                catch (Exception)
                {
                    return -2;
                }
            }

            // The host fills in what it reads from the job file; the properties give the starting
            // values.
            string jobFile = jobFolder + @"\" + job + ".ijj";
            int verticalResolution = props.VerticalResolution;
            int horizontalResolution = props.HorizontalResolution;
            double jobWidth = props.JobWidth;
            int printDensity = 0;
            GarvarenManager.Current.GetJobInfo(jobFile, ref verticalResolution, ref horizontalResolution, ref jobWidth, ref printDensity);
            if (verticalResolution <= 0 || horizontalResolution <= 0)
            {
                return -1;
            }

            bool usesDatabase = props.UseEmbeddedDatabase;
            string database = GarvarenManager.Current.GetJobDatabaseInfo(jobFile, ref usesDatabase);

            u_resolution.Text = string.Format("{0} x {1} dpi", horizontalResolution, verticalResolution);
            u_width.Text = jobWidth > 0 ? jobWidth.ToString("0.##") : "";
            u_density.Text = printDensity > 0 ? printDensity.ToString() : "";
            u_database.Text = usesDatabase ? (String.IsNullOrEmpty(database) ? props.DatabaseName : database) : "";
            return 0;
        }
    }
}
