/*
 * Shows the log files stored for one controller. The caller sets Data.GarvarenGuid, and the Load
 * handler lists every file under LogsPath combined with that Guid. Choosing an entry reads that
 * file into a read-only text box. m_logsFolder keeps the folder, so the selection handler can
 * rebuild each full path from the relative name shown. Close is the CancelButton, so Escape also
 * closes the dialog.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Garvaren.Management.UI.Controls;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// What the log viewer shows: the logs imported for one controller.
    /// </summary>
    public class LogViewerData
    {
        /// <summary>
        /// This is read only in the Load handler, so it must be set after construction and before
        /// the dialog is shown.
        /// </summary>
        public Guid GarvarenGuid { get; set; }
    }

    /// <summary>
    /// Lists the log files imported for a controller (LogsPath + its Guid, where ImportLogs and
    /// ImportLogsFromUSBDrive put them) and shows the one selected.
    /// </summary>
    public class LogViewerDialog : GARVARENBaseDialog
    {
        private ListBox u_logFiles;
        private TextBox u_logText;
        private GARVARENButton u_close;
        /// <summary>
        /// Set on Load. SelectedIndexChanged combines it with the list entry to reopen the file.
        /// </summary>
        private string m_logsFolder;

        public LogViewerData Data { get; private set; }

        public LogViewerDialog()
        {
            Data = new LogViewerData();

            u_logFiles = new ListBox();
            u_logFiles.Name = "u_logFiles";
            u_logFiles.Location = new Point(12, 12);
            u_logFiles.Size = new Size(220, 420);
            u_logFiles.SelectedIndexChanged += new EventHandler(u_logFiles_SelectedIndexChanged);
            u_logText = new TextBox();
            u_logText.Name = "u_logText";
            u_logText.Multiline = true;
            u_logText.ReadOnly = true;
            u_logText.ScrollBars = ScrollBars.Both;
            u_logText.WordWrap = false;
            u_logText.Location = new Point(244, 12);
            u_logText.Size = new Size(520, 420);
            u_close = new GARVARENButton();
            u_close.Name = "u_close";
            u_close.Text = "Close";
            u_close.DialogResult = DialogResult.Cancel;
            u_close.Location = new Point(689, 444);

            Text = "Logs";
            ClientSize = new Size(776, 480);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            CancelButton = u_close;
            Controls.AddRange(new Control[] { u_logFiles, u_logText, u_close });
            Load += new EventHandler(LogViewerDialog_Load);
        }

        private void LogViewerDialog_Load(object sender, EventArgs e)
        {
            // Path.Combine inserts a separator between LogsPath and the Guid text when LogsPath
            // has none.
            m_logsFolder = Path.Combine(GarvarenEnvironment.Current.LogsPath, Data.GarvarenGuid.ToString());
            u_logFiles.Items.Clear();
            if (Directory.Exists(m_logsFolder))
            {
                string[] files = Directory.GetFiles(m_logsFolder, "*", SearchOption.AllDirectories);
                // All paths share the folder prefix, so sorting the full paths orders the list by
                // subfolder and then by file name.
                Array.Sort(files);
                foreach (string file in files)
                {
                    // Listed relative to the controller's folder, e.g. "2011_02_03\Log.txt".
                    u_logFiles.Items.Add(file.Substring(m_logsFolder.Length).TrimStart('\\', '/'));
                }
            }
            if (u_logFiles.Items.Count > 0)
            {
                // Selecting the first entry raises SelectedIndexChanged, so the first log is shown
                // as soon as the dialog opens.
                u_logFiles.SelectedIndex = 0;
            }
        }

        private void u_logFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The box is cleared first, so a null selection never leaves the previous file's text
            // on screen.
            u_logText.Text = "";
            if (u_logFiles.SelectedItem != null)
            {
                try
                {
                    u_logText.Text = File.ReadAllText(Path.Combine(m_logsFolder, u_logFiles.SelectedItem.ToString()));
                }
                catch (Exception ex)
                {
                    // A file that can't be read puts the error text in the viewer instead of
                    // throwing out of the event handler.
                    u_logText.Text = string.Format(Properties.Resources.IDS_FILE_OPEN_ERROR, u_logFiles.SelectedItem) + "\r\n" + ex.Message;
                }
            }
        }
    }
}
