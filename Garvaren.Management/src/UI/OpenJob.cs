/*
 * Lists the subfolders of JobsPath by name, sorted, with the first one selected. After the dialog
 * closes with OK, GetJobToOpen builds the job file path from the selected name. Both the Open
 * button and a double-click on an entry close the dialog with OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Lists the job folders under JobsPath and returns the job file of the one picked.
    /// </summary>
    public class OpenJob : GARVARENBaseDialog
    {
        private ListBox u_jobList;
        private GARVARENButton u_ok;

        public OpenJob()
        {
            u_jobList = new ListBox();
            u_jobList.Name = "u_jobList";
            u_jobList.Location = new Point(12, 12);
            u_jobList.Size = new Size(300, 225);
            u_jobList.DoubleClick += new EventHandler(u_jobList_DoubleClick);
            u_ok = LayOutDialog("Open Job", new Size(324, 284), "Open", DialogResult.OK);

            Controls.AddRange(new Control[] { u_jobList });
            Load += new EventHandler(OpenJob_Load);
        }

        private void OpenJob_Load(object sender, EventArgs e)
        {
            u_jobList.Items.Clear();
            if (Directory.Exists(GarvarenEnvironment.Current.JobsPath))
            {
                string[] jobPaths = Directory.GetDirectories(GarvarenEnvironment.Current.JobsPath);
                Array.Sort(jobPaths);
                foreach (string jobPath in jobPaths)
                {
                    u_jobList.Items.Add(Path.GetFileName(jobPath));
                }
            }
            if (u_jobList.Items.Count > 0)
            {
                u_jobList.SelectedIndex = 0;
            }
            // With no job folders, Open is disabled, so OK can only end the dialog when there is a
            // selection. Cancel still closes.
            u_ok.Enabled = u_jobList.Items.Count > 0;
        }

        private void u_jobList_DoubleClick(object sender, EventArgs e)
        {
            // A double-click is ignored while nothing is selected, so closing with OK always
            // leaves a name for GetJobToOpen.
            if (u_jobList.SelectedItem != null)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// The job file path in the form SaveJobAs writes it: JobsPath + name + "\" + name +
        /// ".ijj"; empty when nothing is selected.
        /// </summary>
        public string GetJobToOpen()
        {
            if (u_jobList.SelectedItem == null)
            {
                return "";
            }
            string name = u_jobList.SelectedItem.ToString();
            // The folder and the file share the job name. A folder "Box1" gives JobsPath +
            // "Box1\Box1.ijj".
            return GarvarenEnvironment.Current.JobsPath + name + @"\" + name + ".ijj";
        }
    }
}
