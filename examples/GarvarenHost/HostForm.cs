// Example host for the management plug-in. The real host, a job-designer program, is not part of
// this source: this form does the host's part and no more. It implements IGarvarenGUI, creates the
// real GarvarenManager, embeds its setup view, and offers a menu item for each IGarvarenManager job;
// every item calls the manager and shows what comes back.
using System;
using System.Drawing;
using System.Windows.Forms;
using Brarimex.Utilities;
using Garvaren.Controls;
using Garvaren.Interface;
using Garvaren.Interface.Enums;
using Garvaren.Management;

namespace GarvarenHost
{
    /// <summary>
    /// Stands in for the host program: Main builds the form, Start connects it to the manager, and
    /// then the message loop runs. Menu results are written to the output box through Show.
    /// </summary>
    public class HostForm : Form, IGarvarenGUI
    {
        /// <summary>
        /// Created with the form but used only after Start has called Initialize; Main runs Start
        /// before Application.Run, so no menu click can reach it sooner.
        /// </summary>
        public readonly GarvarenManager Manager = new GarvarenManager();
        public readonly Panel SetupPanel = new Panel { Dock = DockStyle.Fill };
        /// <summary>
        /// Compile field, Replace GUIDs with names and Verify embedded database each read this
        /// box's current text.
        /// </summary>
        private readonly TextBox m_field = new TextBox { Dock = DockStyle.Top, Text = "Lot _v:Lot" };
        private readonly TextBox m_output = new TextBox { Dock = DockStyle.Bottom, Height = 90, Multiline = true, ScrollBars = ScrollBars.Vertical, ReadOnly = true };
        private readonly VariableControl m_variableControl = new VariableControl { Dock = DockStyle.Top };
        /// <summary>
        /// Empty until Open job or Save job as returns a path. After that it holds the job's folder
        /// with a trailing backslash, which the variable items pass to the manager.
        /// </summary>
        private string m_jobFolder = "";

        [STAThread]
        public static void Main()
        {
            // The form must exist before Start runs, because creating its controls installs the
            // Windows Forms synchronization context on this thread, and Start captures that
            // context.
            HostForm form = new HostForm();
            form.Start();
            Application.Run(form);
        }

        public HostForm()
        {
            Text = "Garvaren example host";
            ClientSize = new Size(1000, 720);
            // The Fill panel is added first. Docking places later-added controls first, so the
            // menu, the two top controls and the output box take their edges, and the panel gets
            // what is left.
            Controls.Add(SetupPanel);
            Controls.Add(m_field);
            Controls.Add(m_variableControl);
            Controls.Add(m_output);
            MenuStrip menu = new MenuStrip();
            // Open job and Save job as both pass the returned path through JobFolder, which shows
            // the path and returns the folder; an empty or null path resets the folder to empty.
            Menu(menu, "Job", Item("Open job", () => m_jobFolder = JobFolder(Manager.OpenJob())),
                Item("Save job as", () => m_jobFolder = JobFolder(Manager.SaveJobAs(true))),
                Item("Save template", () => Show(Manager.SaveJobAs(false))),
                Item("Object templates", () => Show(Manager.ObjectTemplateSearch())),
                Item("Custom shapes", () => Manager.ManageCustomShapes()),
                Item("Icon", () => Show(Manager.GetIconSelection())),
                Item("Jobs path", () => Show(Manager.GetJobsPath())),
                Item("Selected line", () => Show(Manager.GetSelectedLineConfig())),
                Item("Selected controller", () => Show(Manager.GetSelectedGarvarenCEUI())));
            // Load job variables shows the resolved flag as the manager leaves it. The field-name
            // items pass the mouse's screen position at the time of the click.
            Menu(menu, "Variables", Item("Variable management", () => Show(Manager.VariableManagement(m_jobFolder, false))),
                Item("Load job variables", () => { bool resolved = false; Manager.LoadJobVariables(m_jobFolder, ref resolved); Show(resolved); }),
                Item("Save variables", () => Manager.SaveVariables(m_jobFolder)),
                Item("Select variable", () => Show(Manager.SelectVariable(m_jobFolder, false))),
                Item("Select substring", () => Show(Manager.SelectSubString(m_jobFolder))),
                Item("Select static field name", () => Show(Manager.SelectFieldName(Cursor.Position, "StaticField %d", ""))),
                Item("Select dynamic field name", () => Show(Manager.SelectFieldName(Cursor.Position, "DynamicField %d", ""))),
                Item("Field names", () => Show(Manager.ExternalVariableManagement(m_jobFolder))),
                Item("Voice code", () => Show(Manager.SelectVoiceCode("", "", "", "", m_jobFolder))),
                Item("Compile field", CompileField),
                Item("Replace GUIDs with names", () => Show(Manager.ReplaceGuidWithName(m_field.Text))),
                Item("Clear job variables", () => Manager.ClearJobVariables()),
                Item("Variable control value", () => Show(m_variableControl.GetVariableStringWithGuid())));
            // Kept in a local so the Databases menu can enable it each time the menu opens, and
            // only while PreviewDBConnectionExists is true.
            ToolStripItem deleteConnection = Item("Delete connection", () => Manager.DeleteDatabaseConnection());
            // Database description shows the dialog's result followed by the text it returned in
            // d; a true result with "x" shows "True x".
            Menu(menu, "Databases", Item("Define embedded database from CSV", DefineEmbeddedDatabase),
                Item("Select embedded database", () => Show(Manager.SelectEmbeddedDatabase())),
                Item("Manage embedded databases", () => Manager.ManageEmbeddedDatabases()),
                Item("Verify embedded database", () => Show(Manager.VerifyEmbeddedDatabase(m_field.Text))),
                Item("Database description", () => { string d = ""; Show(Manager.DisplayDatabaseDescriptionDialog(ref d) + " " + d); }),
                Item("Preview database (SQL Server)", () => Show(Manager.SetDatabaseConnection(DB_Type.Sql))),
                Item("Preview database (Access)", () => Show(Manager.SetDatabaseConnection(DB_Type.Access))),
                Item("Preview database (Excel)", () => Show(Manager.SetDatabaseConnection(DB_Type.Excel))),
                Item("Preview records", () => Show(Manager.PreviewDBExists(true) + " " + Manager.GetPreviewDBRecordCount())),
                Item("Find record", () => Show(Manager.ShowFindRecordForm())),
                deleteConnection).DropDownOpening += (s, e) => deleteConnection.Enabled = Manager.PreviewDBConnectionExists;
            MainMenuStrip = menu;
            Controls.Add(menu);
        }

        /// <summary>The host's start: Initialize first (it binds the event bus to this thread), then the setup view.</summary>
        public void Start()
        {
            // Passes this form as the host interface, so the manager's IGarvarenGUI calls reach
            // the fixed answers at the end of this class.
            Manager.Initialize(this, 0);
            // Reading Handle creates the panel's window if it does not exist yet; the setup view
            // is created inside that window.
            Manager.CreateView((int)SetupPanel.Handle);
            // Initialized after the manager it is given; the three variable types are combined as
            // flags.
            m_variableControl.Initialize(Manager, VariableType.Alphanumeric | VariableType.Integer | VariableType.Real, "", "");
            // The plug-in raises it on a pool thread; it is posted to the form's thread.
            System.Threading.SynchronizationContext formThread = System.Threading.SynchronizationContext.Current;
            // Post queues Show on the message loop that Application.Run starts, so the output box
            // is written on the form's thread.
            Manager.PreviewDBConnectEvent += (success, text) => formThread.Post(state => Show(success + " " + text), null);
            // The plug-in reports its progress and errors to the host's log.
            Brarimex.Messaging.EventManager.Register(this);
            Brarimex.Messaging.EventManager.Subscribe(Guid.Empty, typeof(LogMessageToGUIEvent), this,
                e => Show(((LogMessageToGUIEvent)e).Entity + ": " + ((LogMessageToGUIEvent)e).LogMessage));
            if (Manager.PreviewDBConnectionExists)
                Manager.PreviewDBExistsAsync();
        }

        private void CompileField()
        {
            string compiled = "";
            // PrepareForCompile runs before CompileVariables, and the field's names are turned
            // into GUIDs first. The result arrives in compiled and is shown after the success
            // flag, as in "True: …".
            Manager.PrepareForCompile();
            bool ok = Manager.CompileVariables(Manager.ReplaceNameWithGuid(m_field.Text), 0, ref compiled, false, 0);
            Show(ok + ": " + compiled);
        }

        /// <summary>What the job designer does with a data file of codes: the manager describes and defines it.</summary>
        private void DefineEmbeddedDatabase()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "CSV|*.csv" };
            string description = "";
            // The description dialog opens only after a file was picked, because && stops at a
            // cancelled file dialog.
            if (dialog.ShowDialog() == DialogResult.OK && Manager.DisplayDatabaseDescriptionDialog(ref description))
            {
                // DatabasesPath is joined with no separator, so it has to end in one. Picking
                // codes.csv gives DatabasesPath + "codes" + the definition extension.
                string definition = GarvarenEnvironment.Current.DatabasesPath + System.IO.Path.GetFileNameWithoutExtension(dialog.FileName)
                                    + GarvarenEnvironment.Current.DatabaseDefinitionFileExt;
                // The record count is the file's line count, including any header line, and the
                // whole file is read to get it.
                Show(Manager.SaveEmbeddedDefinitionFile(definition, dialog.FileName, "", description, System.IO.File.ReadAllLines(dialog.FileName).Length));
            }
        }

        private string JobFolder(string jobFile)
        {
            Show(jobFile);
            // C:\Jobs\A\a.job gives C:\Jobs\A\, the directory plus a backslash.
            return string.IsNullOrEmpty(jobFile) ? "" : System.IO.Path.GetDirectoryName(jobFile) + "\\";
        }

        /// <summary>
        /// A variable prints as "Name = DefaultValue" and a device as its type name and name.
        /// Anything else goes through Convert.ToString, which turns null into an empty line and a
        /// bool into True or False.
        /// </summary>
        private void Show(object result)
        {
            IVariable variable = result as IVariable;
            LorneZo.Configuration.Device device = result as LorneZo.Configuration.Device;
            m_output.AppendText((variable != null ? variable.Name + " = " + variable.DefaultValue
                                 : device != null ? device.GetType().Name + " " + device.Name : Convert.ToString(result)) + Environment.NewLine);
        }

        /// <summary>
        /// Returns the top item so the caller can hook its DropDownOpening event.
        /// </summary>
        private static ToolStripMenuItem Menu(MenuStrip menu, string text, params ToolStripItem[] items)
        {
            ToolStripMenuItem top = new ToolStripMenuItem(text);
            top.DropDownItems.AddRange(items);
            menu.Items.Add(top);
            return top;
        }

        private ToolStripItem Item(string text, Action action)
        {
            return new ToolStripMenuItem(text, null, (s, e) => action());
        }

        // IGarvarenGUI: what the job designer would answer.
        public string GetCurrentJobName() { return ""; }
        /// <summary>
        /// Leaves every ref argument as the caller passed it.
        /// </summary>
        public void GetJobInfo(string jobPath, ref int verticalResolution, ref int horizontalResolution, ref double jobWidth, ref int printDensity) { }
        public string GetJobDatabaseInfo(string jobPath, ref bool UsesDatabase) { UsesDatabase = false; return ""; }
        public void SaveAlphaCodesBinFile(string alphaCodesFile) { }
        public string GetResourceName() { return "en-US"; }
        /// <summary>
        /// Returns a new JobProperties object on each call.
        /// </summary>
        public ISerializer GetJobPropertiesToExport() { return new LorneZo.Jobs.JobProperties(); }
        public bool CreateDatabaseForExport(string databaseFile, string schemaFile, string destDatabasePath, int startRecordNumber, int endRecordNumber) { return false; }
        public bool IsEmbeddedMode() { return false; }

        // IOemSettings: read only for the custom OEM (2); this host starts as OEM 0.
        public string ProductName { get { return ""; } }
        public string CeProductName { get { return ""; } }
        public string CeInstallFolder { get { return ""; } }
        public string CeRootFolder { get { return ""; } }
        public string CeStorageFolder { get { return ""; } }
        public Bitmap SplashScreen2 { get { return null; } }
    }
}
