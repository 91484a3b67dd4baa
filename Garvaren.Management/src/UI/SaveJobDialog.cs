/*
 * Lets the user pick or type a name for saving either a job or an object template, as chosen by
 * the constructor flag. On load it fills the combo box and m_CurrentJobs from the job folders, or
 * from the .obt files in the template folder. Each text change cleans the name and checks it
 * against that table, which colours the box and sets IsNameNew. OK may add the _LOCKED suffix to a
 * template name; callers then read SaveAsName and IsNameNew.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    public partial class SaveJobDialog : GARVARENBaseDialog
    {
        /// <summary>
        /// True when the hosting process is named devenv, so Load skips all folder access while the
        /// form is open in a designer.
        /// </summary>
        public bool DesignMode
        {
            get { return Process.GetCurrentProcess().ProcessName.Equals("devenv"); }
        }

        public string SaveAsName
        {
            get { return u_saveAsCombo.Text; }
        }

        public bool IsNameNew
        {
            get { return m_itemIsNew; }
        }

        /// <summary>
        /// Existing names, each keyed to itself and filled once in Load; used only for ContainsKey
        /// lookups, which are case-sensitive on a default Hashtable.
        /// </summary>
        Hashtable m_CurrentJobs;

        // is the name in saveAs combo validated to a new file
        private bool m_itemIsNew = true;
        /// <summary>
        /// True saves a job and false an object template; this picks the title, source folder,
        /// messages and whether the read-only box shows.
        /// </summary>
        private bool m_jobSave = true;

        public SaveJobDialog(bool jobSave)
        {
            InitializeComponent();
            m_CurrentJobs = new Hashtable();
            m_jobSave = jobSave;
        }

        private void SaveJobDialog_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                if(m_jobSave)
                {
                    this.Text = Garvaren.Management.Properties.Resources.IDS_SAVE_JOB;
                    // Each subdirectory of the jobs path counts as one job, and only its last path
                    // segment is kept as the name.
                    string[] jobNames = Directory.GetDirectories(GarvarenEnvironment.Current.JobsPath);
                    if (jobNames != null)
                    {
                        if (jobNames.Length != 0)
                        {
                            for (int i = 0; i < jobNames.Length; i++)
                            {
                                string name = Path.GetFileName(jobNames[i]);
                                m_CurrentJobs.Add(name, name);
                                u_saveAsCombo.Items.Add(name);
                            }
                        }
                    }
                    u_readOnly.Hide();
                }
                else
                {
                    this.Text = Garvaren.Management.Properties.Resources.IDS_SAVE_OBJECT_TEMPLATE;
                    // Creating the template folder first means GetFiles below does not throw when
                    // no template has been saved yet.
                    if (!Directory.Exists(GarvarenEnvironment.Current.ObjectTemplatePath))
                    {
                        Directory.CreateDirectory(GarvarenEnvironment.Current.ObjectTemplatePath);
                    }
                    string[] templateFiles = Directory.GetFiles(GarvarenEnvironment.Current.ObjectTemplatePath);
                    if (templateFiles != null)
                    {
                        if (templateFiles.Length != 0)
                        {
                            for (int i = 0; i < templateFiles.Length; i++)
                            {
                                string fileName = Path.GetFileName(templateFiles[i]);
                                // Only .obt files count, compared case-sensitively, and the
                                // extension is dropped, so Widget.obt is listed as Widget.
                                if (Path.GetExtension(fileName) == ".obt")
                                {
                                    string name = Path.GetFileNameWithoutExtension(fileName);
                                    m_CurrentJobs.Add(name, name);
                                    u_saveAsCombo.Items.Add(name);
                                }
                            }
                        }
                    }
                    u_readOnly.Show();
                }
                u_saveAsCombo.Focus();
            }
        }

        private void u_saveAsCombo_TextChanged(object sender, EventArgs e)
        {
            // Copy of the text before cleaning, compared later to tell whether any character was
            // replaced.
            string original = string.Format("{0}", u_saveAsCombo.Text);

            // Assumed new until a match with an existing name is found below.
            m_itemIsNew = true;

            foreach (char charToRemove in Path.GetInvalidPathChars())
                u_saveAsCombo.Text = u_saveAsCombo.Text.Replace(charToRemove, '_');

            foreach (char charToRemove in Path.GetInvalidFileNameChars())
                u_saveAsCombo.Text = u_saveAsCombo.Text.Replace(charToRemove, '_');

            // Dots are replaced too, so typing my.job leaves my_job in the box.
            u_saveAsCombo.Text = u_saveAsCombo.Text.Replace('.', '_');

            // -1 means the text was typed rather than picked; a picked item is always a loaded
            // name, so the else branch flags it as existing.
            if (u_saveAsCombo.SelectedIndex == -1)
            {
                if (original != u_saveAsCombo.Text)
                {
                    u_saveAsErrorResults.Text = Properties.Resources.IDS_ILLEGAL_CHARACTER_IN_NAME;
                    this.u_saveAsCombo.SelectionStart = u_saveAsCombo.Text.Length;

                    // A name also counts as taken when its _LOCKED twin exists, so Job1 matches a
                    // stored Job1_LOCKED.
                    string lockedname =  u_saveAsCombo.Text + "_LOCKED";
                    // if name validates to an existing file exists display error message
                    if ((m_CurrentJobs.ContainsKey(u_saveAsCombo.Text)) || (m_CurrentJobs.ContainsKey(lockedname)))
                    {
                        this.u_saveAsCombo.BackColor = Color.Yellow;
                        if (m_jobSave)
                        {
                            this.u_saveAsErrorResults.Text = Properties.Resources.IDS_PROJECT_EXISTS;
                        }
                        else
                        {
                            this.u_saveAsErrorResults.Text = Properties.Resources.IDS_OBJECT_EXISTS;
                        }
                        m_itemIsNew = false;
                    }
                }
                else
                {
                    string lockedname = u_saveAsCombo.Text + "_LOCKED";
                    // if name validates to an existing file exists display error message
                    if ((m_CurrentJobs.ContainsKey(u_saveAsCombo.Text)) || (m_CurrentJobs.ContainsKey(lockedname)))
                    {
                        this.u_saveAsCombo.BackColor = Color.Yellow;
                        if (m_jobSave)
                        {
                            this.u_saveAsErrorResults.Text = Properties.Resources.IDS_PROJECT_EXISTS;
                        }
                        else
                        {
                            this.u_saveAsErrorResults.Text = Properties.Resources.IDS_OBJECT_EXISTS;
                        }
                        m_itemIsNew = false;
                    }
                    else
                    {
                        // The white background and empty message come back only here, when the
                        // text needed no change and matches no existing name.
                        this.u_saveAsCombo.BackColor = Color.White;
                        this.u_saveAsErrorResults.Text = "";
                    }
                }

                // Typed names containing the suffix in any case are rejected unless the read-only
                // box is checked; abc_locked becomes ABC_LOCKE, because the replacement
                // upper-cases the whole name.
                if( (u_saveAsCombo.Text.ToUpper().Contains("_LOCKED"))
                    &&
                    (!u_readOnly.Checked)
                  )
                {
                    MessageBox.Show(string.Format(Properties.Resources.IDS_RESERVED_NAME, "_LOCKED"));
                    u_saveAsCombo.Text = u_saveAsCombo.Text.ToUpper().Replace("_LOCKED", "_LOCKE");
                }
            }
            else
            {
                if (m_jobSave)
                {
                    this.u_saveAsErrorResults.Text = Properties.Resources.IDS_PROJECT_EXISTS;
                }
                else
                {
                    this.u_saveAsErrorResults.Text = Properties.Resources.IDS_OBJECT_EXISTS;
                }
                this.u_saveAsCombo.SelectionStart = u_saveAsCombo.Text.Length;
                this.u_saveAsCombo.BackColor = Color.Yellow;
                m_itemIsNew = false;
            }
        }

        private void u_ok_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;

            // A read-only template is returned through SaveAsName with _LOCKED added, so Widget
            // comes back as Widget_LOCKED.
            if ((!m_jobSave)&&(u_readOnly.Checked))
            {
                u_saveAsCombo.Text += "_LOCKED";
            }

            Close();
        }

        private void u_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
