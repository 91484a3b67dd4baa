/*
 * Acts as the management layer a host GUI calls to embed the setup form into a host window, run
 * the modal dialogs for jobs, templates, variables, custom shapes and databases, and forward
 * variable queries and compilation to the VariableManager.Current singleton. Initialize has to run
 * first: it stores the host GUI callback, sets thread cultures, creates the file transfer,
 * variable, discovery and variable-name singletons, and publishes this instance through Current.
 * Exporting a job with an embedded database goes from ExportJobWithDatabase to CreateJobForExport,
 * which copies and renames the job in the temp working folder, then to
 * CreatePIATSDatabaseForExport, which writes the chosen records, and finally to a device or drive
 * transfer. Preview database state lives in GarvarenEnvironment.Current.PreviewDBConnection and
 * PreviewDBHelper.Current, and liveness checks are reported through PreviewDBConnectEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Runtime.InteropServices;
using Brarimex.Utilities;
using Brarimex.Discovery;
using Brarimex.Messaging;
using Garvaren.Management.Properties;
using VariableNames;
using Garvaren.Interface;
using Garvaren.Interface.Enums;
using Garvaren.Controls;
using Garvaren.Management.UI;
using Garvaren.Management.RecordSource;
using Garvaren.Variables;
using LorneZo.Configuration;
using LorneZo.Jobs;

namespace Garvaren.Management
{
    /// <summary>
    /// Holds almost no state of its own beyond the setup form and host GUI reference; nearly
    /// everything goes through process-wide singletons, so members that touch m_garvarenGui or the
    /// singletons throw until Initialize has run.
    /// </summary>
    public class GarvarenManager: IGarvarenManager
    {
        #region USER32.DLL Support
        /// <summary>
        /// Sequential layout keeps the four 32-bit fields in the same order as the Win32 RECT
        /// structure, so the fields must not be reordered or retyped.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        
        /// <summary>
        /// Reparents a native window; CreateView falls back to it when the host handle does not
        /// belong to a managed control.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Fills the RECT with the client area of the given window; the handle is passed as a
        /// 32-bit int here rather than IntPtr.
        /// </summary>
        [DllImport("user32")]
        public static extern int GetClientRect(int hwnd, ref RECT lpRect);
        #endregion

        /// <summary>
        /// Classic Windows path length limit; SaveJobAs rejects a job file path longer than this
        /// and derives the longest allowed name from it.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// Created by CreateView and null until then; the selection getters check it and return
        /// null when no view exists.
        /// </summary>
        private SetupForm m_form;
        private IGarvarenGUI m_garvarenGui;
        /// <summary>
        /// Assigned near the end of Initialize, after the core singletons exist, so Current stays
        /// null until Initialize has been called.
        /// </summary>
        private static GarvarenManager m_garvarenManager;
        public static GarvarenManager Current { get { return m_garvarenManager; } }
        public IGarvarenGUI GarvarenGUI { get { return m_garvarenGui; } }

        public Form GetSetupForm()
        {
            return m_form;
        }

        /// <summary>
        /// Returns the form's selected TipsConfig typed as ISerializer, or null before CreateView;
        /// CreateJobForExport casts the result back to TipsConfig to read its Guid.
        /// </summary>
        public ISerializer GetSelectedGarvarenCEUI()
        {
            TipsConfig tips = null;
            if (m_form != null)
            {
                tips = m_form.SelectedGarvarenCEUI;
            }

            return tips;
        }

        /// <summary>
        /// Same pattern as the TipsConfig getter: null when no setup form exists or nothing is
        /// selected.
        /// </summary>
        public ISerializer GetSelectedLineConfig()
        {
            LineConfig line = null;
            if (m_form != null)
            {
                line = m_form.SelectedLine;
            }

            return line;
        }

        /// <summary>
        /// Returns an empty string when the dialog is cancelled, otherwise the path the dialog
        /// reports.
        /// </summary>
        public string OpenJob()
        {
            string jobPath = "";
            OpenJob dlg = new OpenJob();

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                jobPath = dlg.GetJobToOpen();
            }

            return jobPath;
        }

        //This method will save a job/template.  For an existing job/template the directory
        //or files are cleared out first
        public string SaveJobAs(bool jobSave)
        {
            // Callers treat an empty return value as "nothing saved": it results from cancel, a
            // failed directory creation, or a job folder that already exists.
            string savePath = "";
            bool complete = false;

            // Loops until the user cancels or a usable name is produced; an empty name and a
            // too-long path both leave complete false so the dialog is shown again.
            while (!complete)
            {
                savePath = "";
                // Length of the base folder (jobs or templates), kept so the path-too-long message
                // can tell the user the longest name that would fit.
                int preffixLength = 0;

                SaveJobDialog dlg = new SaveJobDialog(jobSave);

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (dlg.SaveAsName.Length > 0)
                    {
                        complete = true;
                        string folder;
                        string lockedFolder = "";
                        // Jobs are saved as a folder under JobsPath; templates are a single file
                        // under ObjectTemplatePath with the template extension, plus a sibling
                        // file with "_LOCKED" before the extension.
                        if (jobSave)
                        {
                            preffixLength = GarvarenEnvironment.Current.JobsPath.Length;
                            folder = GarvarenEnvironment.Current.JobsPath + dlg.SaveAsName;
                        }
                        else
                        {
                            preffixLength = GarvarenEnvironment.Current.ObjectTemplatePath.Length;
                            folder = GarvarenEnvironment.Current.ObjectTemplatePath + dlg.SaveAsName + GarvarenEnvironment.Current.ObjectTemplateExt;
                            lockedFolder = GarvarenEnvironment.Current.ObjectTemplatePath + dlg.SaveAsName + "_LOCKED" + GarvarenEnvironment.Current.ObjectTemplateExt;
                        }

                        // Overwriting an existing name: the job folder is emptied through
                        // GarvarenFileTransfer, while the template and its locked variant are
                        // deleted; File.Delete does not throw when a file is missing, so a
                        // template without a locked copy is fine.
                        if (dlg.IsNameNew == false)
                        {
                            //Delete folder and everything in it so that we can start fresh
                            if (jobSave)
                            {
                                GarvarenFileTransfer.ClearDirectory(folder);
                            }

                            else
                            {
                                File.Delete(folder);
                                File.Delete(lockedFolder);
                            }    
                        }

                        if (jobSave)
                        {
                            // savePath is assigned only inside this block, so when the job folder
                            // already exists the method returns an empty string for a job save.
                            if (!Directory.Exists(folder))
                            {
                                try
                                {
                                    Directory.CreateDirectory(folder);
                                    // The job name appears twice in the job file path: once as the
                                    // folder and once as the file name, followed by the ".ijj"
                                    // extension.
                                    savePath = GarvarenEnvironment.Current.JobsPath + dlg.SaveAsName + @"\" + dlg.SaveAsName + ".ijj";
                                    // Routing the length check through PathTooLongException lets
                                    // this case and a too-long CreateDirectory share the same
                                    // handler below.
                                    if (savePath.Length > MAX_PATH)
                                        throw new PathTooLongException();
                                }
                                catch (PathTooLongException)
                                {
                                    // The name is counted twice plus one separator and four
                                    // extension characters, hence the 5 and the division by 2;
                                    // with a 40-character JobsPath, (260 - 40 - 5) / 2 = 107, and
                                    // 40 + 107 + 1 + 107 + 4 = 259 fits.
                                    int maxNameLength = (MAX_PATH - preffixLength - 5) / 2;
                                    GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Resources.IDS_PATH_TOO_LONG_ERROR, maxNameLength));
                                    savePath = "";
                                    // Resetting complete brings the save dialog back so the user
                                    // can enter a shorter name.
                                    complete = false;
                                }
                                catch
                                {
                                    // Any other failure ends the loop with an empty path, since
                                    // complete is still true.
                                    savePath = "";
                                }
                            }
                        }
                        else
                            savePath = folder;
                    }
                    else
                    {
                        // No path is produced and complete is still false, so the dialog reopens
                        // after the message.
                        GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(jobSave ? Resources.IDS_NEED_JOB_NAME_ERROR : Resources.IDS_NEED_OBJECT_NAME_ERROR));
                        savePath = "";
                    }
                }
                else
                {
                    // Cancel ends the loop; savePath was cleared at the top of the iteration, so
                    // an empty string is returned.
                    complete = true;
                }
            }
            return savePath;
        }

        public string ObjectTemplateSearch()
        {
            // Builds a wildcard search pattern, the template folder followed by "*" and the
            // template extension, matching every saved template file.
            return GarvarenEnvironment.Current.ObjectTemplatePath + "*" + GarvarenEnvironment.Current.ObjectTemplateExt;
        }

        /// <summary>
        /// Returns true only when the user closes the variable dialog with OK; disableGlobalVar is
        /// handed to the dialog before it is shown.
        /// </summary>
        public bool VariableManagement(string jobPath, bool disableGlobalVar)
        {
            bool variablesDialogOk = false;
            UserDefinedVariableManagement varMgr = new UserDefinedVariableManagement(jobPath);
            varMgr.disableGlobalVariable = disableGlobalVar;

            if (varMgr.ShowDialog() == DialogResult.OK)
            {
                variablesDialogOk = true;
            }

            return variablesDialogOk;
        }

        public void ManageCustomShapes()
        {
            CustomObjectManagementDialog customObjectsMgr = new CustomObjectManagementDialog();
            customObjectsMgr.ShowDialog();
            // Forms shown with ShowDialog are not disposed when closed, so the dialog is disposed
            // explicitly once it returns.
            customObjectsMgr.Dispose();
        }

        public void SaveVariables(string jobFolder)
        {
            // Global variables are written on every call; job variables and job properties follow
            // only when a job folder is given, which is how ExportJobWithDatabase saves globals
            // alone by passing an empty string.
            VariableManager.Current.SaveGlobalVariables(GarvarenEnvironment.Current.GlobalVariablesPath);

            if(!String.IsNullOrEmpty(jobFolder))
            {
                // The folder and file name are joined by plain string concatenation, so any
                // separator has to be part of jobFolder or of the configured file name.
                VariableManager.Current.SaveJobVariables(jobFolder + GarvarenEnvironment.Current.JobVariableFileName);
                SaveJobProperties(jobFolder);
            }
            
        }

        public void LoadJobVariables(string jobFolder, ref bool variableConflictsResolved)
        {
            // The ref flag is passed straight through so VariableManager can report whether
            // loading resolved variable conflicts.
            VariableManager.Current.LoadJobVariables(jobFolder + GarvarenEnvironment.Current.JobVariableFileName, ref variableConflictsResolved);
        }

        public string GetIconSelection()
        {
            return CustomObjectManagementDialog.GetIconSelection();
        }

        public string GetCurrentJobName()
        {
            return m_garvarenGui.GetCurrentJobName();
        }

        /// <summary>
        /// parent is a window handle passed as an int; the new form is made borderless and
        /// non-top-level so it can live inside that window instead of as its own window.
        /// </summary>
        public bool CreateView(int parent)
        {
            m_form = new SetupForm();
            if (m_form != null)
            {
                m_form.FormBorderStyle = FormBorderStyle.None;
                m_form.TopLevel = false;
                // Mono has no user32 SetParent: a parent that is a managed control takes the form
                // as a child control instead.
                Control parentControl = Control.FromHandle((IntPtr)parent);
                if (parentControl != null)
                    parentControl.Controls.Add(m_form);
                else
                    SetParent(m_form.Handle, (IntPtr)parent);
                // Fill docking sizes the form to the parent's client area and keeps it sized when
                // the parent is resized.
                m_form.Dock = DockStyle.Fill;
                m_form.Visible = true;
                return true;
            }

            return false;
        }

        public void Initialize(IGarvarenGUI garvarenGui, int oem)
        {
            // Enabling visual styles before any form is created makes later dialogs use themed
            // controls.
            System.Windows.Forms.Application.EnableVisualStyles();

            m_garvarenGui = garvarenGui;
            // Formatting culture is fixed to en-US so number and date handling does not follow the
            // machine settings, while the UI culture comes from the host's resource name and
            // selects localized resources.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            string resourceName = m_garvarenGui.GetResourceName();
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(resourceName);

            // The singletons are created before the global variables are loaded into them, and
            // sub-string variables are resolved only after that load.
            GarvarenFileTransfer.CreateInstance();
            VariableManager.CreateInstance();
            VariableManager.Current.LoadGlobalVariables(GarvarenEnvironment.Current.GlobalVariablesPath);
            VariableManager.Current.ResolveSubStringVariable();

            DiscoveryManager.CreateInstance();

            // Publishing the instance here means Current becomes available only once file
            // transfer, variables and discovery are ready.
            m_garvarenManager = this;

            // The host's int is cast to Oem without a range check, so an unknown value is stored
            // as is.
            GarvarenEnvironment.Current.Oem = (Oem)oem;
            GarvarenEnvironment.Current.ResourceName = resourceName;
            if (GarvarenEnvironment.Current.Oem == Oem.OEM_CUSTOM)
            {
                // For the custom OEM the host GUI object itself must also implement IOemSettings;
                // otherwise this cast throws InvalidCastException and initialization stops here.
                IOemSettings oemSettings = (IOemSettings)garvarenGui;
                GarvarenEnvironment.Current.CeProductName = oemSettings.CeProductName;
                GarvarenEnvironment.Current.ProductName = oemSettings.ProductName;
                GarvarenEnvironment.Current.SetCeFolders(oemSettings.CeRootFolder, oemSettings.CeStorageFolder, oemSettings.CeInstallFolder);
                GarvarenEnvironment.Current.FoundNewUISplashScreenFile = oemSettings.SplashScreen2;
				
            }

            VariableNameManager.CreateInstance();
            // A failed load of the variable names file only warns the user; startup continues with
            // whatever names the manager holds.
            if (!VariableNameManager.Current.LoadVariableNames(GarvarenEnvironment.Current.GlobalVariableNamesPath))
            {
                MessageBox.Show(String.Format(Resources.CorruptedFriendlyNamesXML, GarvarenEnvironment.Current.GlobalVariableNamesPath), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The variable query and replace members below forward directly to
        /// VariableManager.Current, so their null and not-found behaviour is that of
        /// VariableManager.
        /// </summary>
        public System.Collections.Generic.List<IVariable> GetVariables(VariableType type)
        {
            return VariableManager.Current.VariablesByType(type);
        }

        public IVariable GetVariable(Guid variableId)
        {
            return VariableManager.Current.Find(variableId);
        }

        public IVariable GetVariable(string variableName)
        {
            return VariableManager.Current.Find(variableName);
        }

        public string ReplaceGuidWithName(string data)
        {
            return VariableManager.Current.ReplaceGuidWithName(data);
        }

        public string ReplaceNameWithGuid(string data)
        {
            return VariableManager.Current.ReplaceNameWithGuid(data);
        }

        public System.Collections.Generic.List<IVariable> GetVariableList(string data)
        {
            return VariableManager.Current.GetVariableList(data);
        }

        /// <summary>
        /// Compiles in two passes: static fields first, then variables against the preview database
        /// for the requested page; compiledData carries the result of each pass into the next.
        /// </summary>
        public bool CompileVariables(string data, int pageNumber, ref string compiledData, bool previewMode, UInt16 options)
        {
            // The returned count is the number of user prompts met in static fields; it is used
            // below to reject sticky prompt fields.
            int numberOfUserPrompts = VariableManager.Current.CompileStaticFields(data, out compiledData);

            // Converts a 1-based page number to the 0-based index used by the preview database,
            // for example page 1 becomes index 0.
            int pageIndex = pageNumber - 1; // Get to 0-based page number to sync with DB
            bool compiledOk = VariableManager.Current.CompileVariables(compiledData, PreviewDBHelper.Current, pageIndex, out compiledData, previewMode, options);

           // Even when compilation succeeded, the result is turned into failure with an error
           // message if static fields produced prompts and the job variables contain prompting
           // variables.
           if (numberOfUserPrompts != 0 && VariableManager.Current.JobVariables.ContainsVariablesWithUserPrompt())
            {
                GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_STICKY_FIELD_ERROR, "Error", MessageBoxButtons.OK);
                compiledOk = false;
            }

            return compiledOk;
        }

        /// <summary>
        /// Prepare the variable manager for a new upcoming variable compile pass
        /// </summary>
        public void PrepareForCompile()
        {
            VariableManager.Current.PrepareForCompile();
        }

        /// <summary>
        /// Returns the variable chosen in the dialog, or null when the dialog is cancelled.
        /// </summary>
        public IVariable SelectVariable(string jobFolder, bool disableGlobalVar)
        {
            IVariable selectedVariable = null;
            UserDefinedVariableManagement varMgr = new UserDefinedVariableManagement(jobFolder);
            varMgr.disableGlobalVariable = disableGlobalVar;

            if (varMgr.ShowDialog() == DialogResult.OK)
            {
                selectedVariable = varMgr.SelectedVariable;
            }

            return selectedVariable;
        }

        /// <summary>
        /// Opens the variable dialog restricted to SubString variables; unlike SelectVariable it
        /// does not set the global-variable flag.
        /// </summary>
        public IVariable SelectSubString(string jobFolder)
        {
            IVariable selectedVariable = null;
            UserDefinedVariableManagement varMgr = new UserDefinedVariableManagement(jobFolder,VariableType.SubString);

            if (varMgr.ShowDialog() == DialogResult.OK)
            {
                selectedVariable = varMgr.SelectedVariable;
            }

            return selectedVariable;
        }

        public string SelectFieldName(System.Drawing.Point pt, string display, string tag)
        {
            //Adjust the location of the form so it appears above the selected point
            SelectFieldNameFrm frm = new SelectFieldNameFrm(display,tag);
            // Places the form so its bottom edge sits at the point: for pt (100, 500) and a
            // 200-pixel-high form, the top-left corner goes to (100, 300).
            frm.Location = new System.Drawing.Point(pt.X, pt.Y - frm.Size.Height);

            if (frm.ShowDialog() == DialogResult.OK)
            {
                return frm.SelectedField;
            }

            // An empty string means the user cancelled.
            return "";
        }
        /// <summary>
        /// Clear all job variables from memory   
        /// </summary>
        public void ClearJobVariables()
        {
            VariableManager.Current.ClearJobVariables();
        }

        public int GetVariableStaticLineNumber(string variableGuid)
        {
            return VariableManager.Current.GetVariableStaticLineNumber(variableGuid);
        }

        #region Stubs

        /// <summary>
        /// The job information is produced by the host GUI; this method only relays the ref values
        /// it fills.
        /// </summary>
        internal void GetJobInfo(string jobPath, ref int verticalResolution, ref int horizontalResolution, ref double jobWidth, ref int printDensity)
        {
            m_garvarenGui.GetJobInfo(jobPath, ref verticalResolution, ref horizontalResolution, ref jobWidth, ref printDensity);
        }

        internal string GetJobDatabaseInfo(string jobPath, ref bool UsesDatabase)
        {
            return m_garvarenGui.GetJobDatabaseInfo(jobPath, ref UsesDatabase);
        }

        #region Embedded Database App
        /// <summary>
        /// Writing the alpha codes file is likewise delegated to the host GUI.
        /// </summary>
        internal void SaveAlphaCodesBinFile(string alphaCodesFile)
        {
            m_garvarenGui.SaveAlphaCodesBinFile(alphaCodesFile);
        }
        /// <summary>
        /// Starts a fresh definition with LastRecordUsed at 0, so the first export through
        /// ExportJobWithDatabase begins at record 1; it always returns true, and any error from
        /// Save propagates to the caller.
        /// </summary>
        public bool SaveEmbeddedDefinitionFile(string definitionFilename, string dataFilename, string schemaFilename, string description, int recordCount)
        {
            EmbeddedDbDefinition def = new EmbeddedDbDefinition();

            def.CreationTime = System.DateTime.Now;
            // Creation and last access times get the same timestamp when the definition is first
            // written.
            def.LastAccessTime = def.CreationTime;
            def.OriginalDatabaseName = dataFilename;
            def.SchemaName = schemaFilename;
            def.Description = description;
            def.MaxRecords = recordCount;
            def.LastRecordUsed = 0;

            def.Save(definitionFilename);

            return true;
        }
  

        /// <summary>
        /// Create a job for the exported database records
        /// </summary>
        private bool CreateJobForExport(string originalJobName, string exportJobName, int startRecordNumber, int endRecordNumber, 
                                               string databaseName, string originalDatabaseFile, string originalSchemaFile)
        {
            // The temp working folder is shared by exports, so it is cleared first; if it cannot
            // be cleared the export job is not created.
            if (!GarvarenFileTransfer.ClearTempWorkingDirectory())
                return false;

            bool created = true;

            //First create a job directory on the GARVAREN Manager side and copy all the original job files into this directory
            string jobDirectory = GarvarenEnvironment.Current.TempWorkingPath + exportJobName;
            if (!Directory.Exists(jobDirectory))
            {
                Directory.CreateDirectory(jobDirectory);
            }

            // Copy the original job to the new job location
            string origJobPath = Path.Combine(GarvarenEnvironment.Current.JobsPath, originalJobName);
            // The whole original job folder is copied, then only files whose names start with the
            // original job name are renamed.
            GarvarenFileTransfer.Current.TransferDirectory(origJobPath, jobDirectory);

            //Rename all the job files to the new job name
            string[] files = Directory.GetFiles(jobDirectory, originalJobName + "*.*");

            // Both names are lowercased so Replace matches against the lowercased file name;
            // renamed files therefore end up lowercase, for example "Cans.ijj" with export name
            // "Cans_002a" becomes "cans_002a.ijj".
            originalJobName = originalJobName.ToLower();
            exportJobName = exportJobName.ToLower();

            foreach (string file in files)
            {
                string newFile = Path.GetFileName(file);
                newFile = newFile.ToLower().Replace(originalJobName, exportJobName);
                string newFilePath = Path.Combine(jobDirectory, newFile);
                File.Move(file, newFilePath);
            }

            // Extract database records based on startRecordNumber and endRecordNumber
            string name = Path.GetFileNameWithoutExtension(databaseName);
            // The exported records are written inside the job folder under the database name
            // stripped of its extension, for example "lots.csv" becomes a file named "lots".
            string destFile = Path.Combine(jobDirectory, name);
            // From here created reflects only the database step; the job properties are updated
            // only when it succeeded.
            created = CreatePIATSDatabaseForExport(originalDatabaseFile, originalSchemaFile, destFile, startRecordNumber, endRecordNumber);

            // Update the job's properties for export jobs 
            if (created)
            {
                string jobProps = jobDirectory + GarvarenEnvironment.Current.JobPropertiesFileName;
                JobProperties jobProperties = new JobProperties();
                jobProperties.Load(jobProps);

                // Change the program name, start record number and end record number
                jobProperties.SetExportJobInfo(exportJobName, (uint)startRecordNumber, (uint)endRecordNumber);

                // If this job uses an embedded database, we need to set the jobProperties Director 
                // with the guid of the IP it's being exported to.  this will allow the director to 
                // manage the embedded database based on the job's embedded database properties
                if (jobProperties.UseEmbeddedDatabase)
                {
                    // DirectorId is set only when the setup form exists and has a selection;
                    // otherwise the copied value is saved unchanged.
                    TipsConfig tips = (TipsConfig)GetSelectedGarvarenCEUI();
                    if (tips != null)
                        jobProperties.DirectorId = tips.Guid;
                }

                jobProperties.Save(jobProps);
            }

            return created;
        }

        /// <summary>
        /// Create a temporary DB for GARVAREN that contains records exported from the embedded DB process
        /// </summary>
        private bool CreatePIATSDatabaseForExport(string sourceFile, string schemaFile, string destinationFile, int recordsFrom, int recordsTo)
        {
            // The output has one leading NULL_CHARACTER byte, then for each record an SOH byte,
            // exactly 20 digit characters, CR LF and an FF byte; any failure shows a message and
            // returns false.
            bool success = false;

            BinaryWriter writer = null;
            try
            {
                // The source is read as a comma-delimited file with CR LF record breaks, whatever
                // extension it has.
                RecordSourceSchema schema = new RecordSourceSchema();
                schema.FieldDelimiter = FieldDelimiter.Comma;
                schema.RecordDelimiter = RecordDelimiter.CrLf;
                schema.RecordSourceType = RecordSourceTypes.RecordSourceTypeDelimited;

                DelimitedFile source = new DelimitedFile(sourceFile, schema);

                // Record offsets have to be built before GetRecord can be used; if parsing fails
                // the method returns false without showing a message.
                if (source.ParseRecordsToGenerateOffsets())
                {
                    const byte NULL_CHARACTER = 0;
                    const byte SOH = 0x10; //16  
                    byte[] CLFD = { 13, 10 };
                    const byte FF = 12;
                    writer = new BinaryWriter(File.Open(destinationFile, FileMode.Create));

                    //Write out the leading null character
                    writer.Write(NULL_CHARACTER);

                    // The range is inclusive and clipped at RecordCount: from 101 to 150 with 120
                    // records writes records 101 through 120.
                    for (int i = recordsFrom; i <= recordsTo && i <= source.RecordCount; i++)
                    {
                        writer.Write(SOH);
                        string record = source.GetRecord(i);
                        // Line breaks inside the returned record are removed before the length
                        // check.
                        record = record.Replace("\r\n", "");

                        // Any record that is not exactly 20 characters, or contains a non-digit,
                        // aborts the whole export with an error naming the record number.
                        if (record.Length != 20) //Make sure 20 characters are being pulled out of .csv
                        {
                            throw new DatabaseErrorException(String.Format(Resources.IDS_DATABASE_EXPORT_ERROR, i));
                        }

                        for (int j = 0; j < 20; j++) //Make sure all are numbers - not just 20 characters
                        {
                            if (!char.IsDigit(record, j))
                            {
                                throw new DatabaseErrorException(String.Format(Resources.IDS_DATABASE_EXPORT_ERROR, i));
                            }
                        }

                        char[] recordChars = record.ToCharArray();
                        // BinaryWriter defaults to UTF-8, so the digits take one byte each and
                        // every record entry is 24 bytes; three records give a 73-byte file.
                        writer.Write(recordChars);
                        writer.Write(CLFD);
                        writer.Write(FF);
                    }

                    writer.Flush();
                    writer.Close();

                    success = true;
                }
            }
            catch (DatabaseErrorException d)
            {
                // The splash screen is closed before the error box is shown in both handlers.
                SplashScreen.SplashScreen.CloseForm();
                MessageBox.Show(d.Message, GarvarenEnvironment.Current.ProductName );
                success = false;
            }
            catch (Exception e)
            {
                SplashScreen.SplashScreen.CloseForm();
                MessageBox.Show(string.Format(Resources.IDS_DATABASE_ERROR, sourceFile, recordsFrom, recordsTo) +
                                "\r\n\r\nAdditional Information: " + e.Message,
                                GarvarenEnvironment.Current.ProductName);
                success = false;
            }
            finally
            {
                // The finally block releases the file handle on every path; a file already partly
                // written is left on disk.
                if (writer != null)
                    writer.Close();
            }

            return success;
        }

        public JobProperties LoadJobProperties(string jobName)
        {
            // The properties file path is JobsPath, job name and properties file name joined by
            // concatenation.
            JobProperties props = new JobProperties();
            string jobPath = GarvarenEnvironment.Current.JobsPath + jobName;
            props.Load(jobPath + GarvarenEnvironment.Current.JobPropertiesFileName);

            return props;
        }

        public void SaveJobProperties(string jobFolder)
        {
            // jobFolder must not be null because Length is read directly; an empty folder writes
            // nothing.
            if (jobFolder.Length > 0)
            {
                // Get the job properties as ISerializer
                ISerializer serializer = m_garvarenGui.GetJobPropertiesToExport();

                // Export the job properties
                Serializer ser = new Serializer(jobFolder + GarvarenEnvironment.Current.JobPropertiesFileName, "garvaren.jobProperties", true);
                ser.WriteObject("jobProperties", serializer);
                ser.Save();
            }
        }

        public bool ExportJobWithDatabase(string ipAddress, LocationInformation destinationLocation, string jobName,
                                                 string databaseName, EmbeddedDbDefinition dbDef, int recordsToExport)
        {
            // Continues after the last used record: with LastRecordUsed 200 and 50 records to
            // export, the range is 201 to 250.
            int startRecord = dbDef.LastRecordUsed + 1;
            int endRecord = startRecord + recordsToExport - 1;

            //Export temp work dir
            string exportTempWorkPath = GarvarenEnvironment.Current.TempWorkingPath;

            //Calculate export job name
            int expSuffix = VariableManager.LastExportedJobSuffix;
            // The suffix is printed as four lowercase hex digits, so job "Cans" with suffix 42
            // becomes "Cans_002a".
            string exportJobName = String.Format("{0}_{1:x4}", jobName, expSuffix);

            //Increment expSuffix
            if (++expSuffix == 0x10000) //Wraparound
                expSuffix = 0;

            // The next suffix is stored before the export is attempted, so a failed export still
            // uses up a suffix.
            VariableManager.LastExportedJobSuffix = expSuffix;

            //Save variables with new export job suffix
            SaveVariables("");

            // Ampersands are doubled only for display, because WinForms treats a single & as a
            // mnemonic marker; file operations keep using exportJobName.
            string displayExportJobName = exportJobName.Replace("&", "&&");
            string statusMsg = string.Format(Resources.IDS_EXPORTING_JOBS_TO, displayExportJobName, destinationLocation.ToString());
            SplashScreen.SplashScreen.SetStatus(statusMsg);
            EventManager.FireEvent(Guid.Empty, new LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Manager", statusMsg));

            //Create the export job
            bool success = CreateJobForExport(jobName, exportJobName, startRecord, endRecord, databaseName, dbDef.OriginalDatabaseName, dbDef.SchemaName);

            // Export the job
            if (success)
            {
                // Reset so that a destination that is neither a CE location with an address nor a
                // USB drive counts as failure; if both flags are set, the USB result wins.
                success = false;

                if (destinationLocation.IsCE && ipAddress != "")
                {
                    success = GarvarenFileTransfer.Current.ExportJob(ipAddress, exportJobName, exportTempWorkPath);
                }
                if (destinationLocation.IsUSB)
                {
                    success = GarvarenFileTransfer.Current.ExportJobToDrive(destinationLocation.VolumeName, exportJobName, exportTempWorkPath);
                }

                if (!success)
                {
                    // Fail message
                    SplashScreen.SplashScreen.CloseForm();

                    string msg = string.Format(Resources.IDS_EXPORT_JOB_ERROR, displayExportJobName, destinationLocation.ToString());
                    GARVARENMessageBox.ShowGARVARENMessageBox(msg);
                    EventManager.FireEvent(Guid.Empty, new LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Manager", msg));
                }

            }

            // Check if the job database needs to be auto - archived or deleted.
            if (success && endRecord >= dbDef.MaxRecords)
            {
                // When the exported range reaches MaxRecords, the database is archived and/or
                // deleted according to the VariableManager flags; both can run, and the flags are
                // set only on the dbDef passed in, which this method does not save.
                string dbName = Path.GetFileNameWithoutExtension(databaseName);

                if (VariableManager.AutoArchive == true)
                {
                    Garvaren.Management.UI.ManageEmbeddedDatabases.ArchiveDatabase(dbName, true);
                    dbDef.AutoArchived = true;
                }

                if (VariableManager.AutoDelete == true)
                {
                    Garvaren.Management.UI.ManageEmbeddedDatabases.DeleteDatabase(dbName, true);
                    dbDef.AutoDeleted = true;
                }
            }

            return success;

        }

        public string SelectEmbeddedDatabase()
        {
            string databasePath = "";
            SelectEmbeddedDatabase dlg = new SelectEmbeddedDatabase();

            // An empty string means no database was chosen.
            if (dlg.ShowDialog() == DialogResult.OK)
                databasePath = dlg.GetSelectedDatabasePath();

            return databasePath;
        }

        public void ManageEmbeddedDatabases()
        {
            ManageEmbeddedDatabases dlg = new ManageEmbeddedDatabases();
            dlg.ShowDialog();
        }

        public bool VerifyEmbeddedDatabase(string databaseName)
        {
            bool verified = true;

            // The database is looked up in DatabasesPath, and its definition is loaded from that
            // same file to count the records still available.
            string fullPath = Path.Combine(GarvarenEnvironment.Current.DatabasesPath, databaseName);
            if (!File.Exists(fullPath))
            {
                // Display error and return
                GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Resources.DatabaseDoesNotExists, databaseName));
                verified = false;
            }
            else
            {
                // Load definition file to determine if there are available records
                EmbeddedDbDefinition dbDefinition = new EmbeddedDbDefinition();
                dbDefinition.Load(fullPath);

                // Zero or fewer available records means the database is used up, so the check
                // fails with a message.
                if (dbDefinition.AvailableRecords <= 0)
                {
                    // Display error and return
                    GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Resources.DatabaseNoRecordsAvailable, databaseName));
                    verified = false;
                }
            }

            return verified;
        }

        public bool DisplayDatabaseDescriptionDialog(ref string description)
        {
            bool descriptionFound = false;
            DatabaseDescriptionDialog dlg = new DatabaseDescriptionDialog();

            // description is written only on OK; on cancel the caller's value is left unchanged.
            DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                description = dlg.DatabaseDescription;
                descriptionFound = true;
            }

            return descriptionFound;
        }
        #endregion

        #region License Management (LMDG)
        public void ImportLicenseData()
        {
        }

        public void ExportLicenseData()
        {
        }
        #endregion
        #endregion Stubs
        #region Database Connection

        public bool IsXPEmbedded()
        {
            return Utils.IsXPEmbedded();
        }

        public bool SetDatabaseConnection(DB_Type dbType)
        {
            IDBConnectionFrm connForm = null;
            // Sql and Excel get their own dialogs; every other value, including None, falls
            // through to the Access OLE DB dialog.
            switch (dbType)
            {
                case DB_Type.Sql:
                    {
                        connForm = new DBConnectionDialog();
                        break;
                    }
                case DB_Type.Excel:
                    {
                        connForm = new AccessConnectionDialog(DB_Type.Excel);
                        break;
                    }
                default: // OLEDB
                    {
                        connForm = new AccessConnectionDialog(DB_Type.Access);
                        break;
                    }

            }

            // Each dialog has to be a Form as well as IDBConnectionFrm, since the as-cast result
            // is used without a null check.
            if ((connForm as Form).ShowDialog() == DialogResult.OK)
            {
                // On OK the in-memory connection is updated, reapplied to the preview helper and
                // then saved; cancel changes nothing and returns false.
                GarvarenEnvironment.Current.PreviewDBConnection.ConnectionString = connForm.ConnectionString;
                GarvarenEnvironment.Current.PreviewDBConnection.TableName = connForm.TableName;
                GarvarenEnvironment.Current.PreviewDBConnection.DBType = dbType;
                PreviewDBHelper.Current.SetConnection(GarvarenEnvironment.Current.PreviewDBConnection);
                GarvarenEnvironment.SavePreviewDBConnection(connForm.ConnectionString, connForm.TableName, dbType);

                return true;
            }

            return false;
        }


     


            public void DeleteDatabaseConnection()
        {
            // Clears the connection string and table name, resets the helper, saves an empty
            // connection with DB_Type.None and logs the deletion to the GUI.
            GarvarenEnvironment.Current.PreviewDBConnection.ConnectionString = "";
            GarvarenEnvironment.Current.PreviewDBConnection.TableName = "";
            PreviewDBHelper.Current.Reset();

            // Delete  
            GarvarenEnvironment.SavePreviewDBConnection("", "", DB_Type.None);

            EventManager.FireEvent(Guid.Empty, new LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "DB", Resources.IDS_DB_CONNECTION_DELETED));
        }

        // Forces the check to run synchronously under the caller's thread if true.
        public bool PreviewDBExists(bool force)
        {
            // With force the connection is re-established synchronously while the splash screen
            // shows progress; without it the existing connection is only tested.
            bool isLive;
            if (force)
            {
                SplashScreen.SplashScreen.SetStatus(String.Format(Resources.IDS_CONNECTING_TO_DATABASE, GarvarenEnvironment.Current.PreviewDBConnection.TableName));
                SplashScreen.SplashScreen.ShowSplashScreen();
                PreviewDBHelper.Current.SetConnection(GarvarenEnvironment.Current.PreviewDBConnection);
                SplashScreen.SplashScreen.CloseForm();
                isLive = PreviewDBHelper.Current.IsLive(false, true);
            }
            else
                isLive = PreviewDBHelper.Current.IsLive(force, true);

            // The event is raised with BeginInvoke so handlers run on a thread pool thread;
            // delegate BeginInvoke needs exactly one subscriber.
            if (PreviewDBConnectEvent != null)
                PreviewDBConnectEvent.BeginInvoke(isLive,"",  null,null);

            return isLive;
        }

        // Assume we are running asynchronously and trigger the PreviewDBConnectEvent on completion.
        public void PreviewDBExistsAsync()
        {
            // SetConnection runs on a thread pool thread; the delegate itself is passed as the
            // state object so the callback can call EndInvoke on it.
            SetConnectionDelegate wrkr = new SetConnectionDelegate(PreviewDBHelper.Current.SetConnection);

            // Setup the callback
            AsyncCallback cb = new AsyncCallback(PreviewDB_Callback);

            // Call the asynchronous method with a callback
            wrkr.BeginInvoke(GarvarenEnvironment.Current.PreviewDBConnection, cb, wrkr);
        }

        /// <summary>
        /// Runs on the worker thread when SetConnection finishes, so the event handlers and the
        /// Yes/No message box below run on that thread too.
        /// </summary>
        private void PreviewDB_Callback(IAsyncResult result)
        {
            SetConnectionDelegate wrkr = (SetConnectionDelegate)result.AsyncState;

            // SetConnection's bool result is taken as the liveness of the connection.
            bool isLive = wrkr.EndInvoke(result);
    
            if (PreviewDBConnectEvent != null)
                   PreviewDBConnectEvent(isLive,"" );

            // ask whether to delete the connection when it is not live
            if (isLive == false)
            {
                if(GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_DB_REMOVE_CONNECTION, Resources.IDS_DB_ERROR, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    DeleteDatabaseConnection();
                }
            }
        }

        #region delegate set database connection async

           /// <summary>
           /// Signature matches PreviewDBHelper.Current.SetConnection, which PreviewDBExistsAsync
           /// wraps for asynchronous invocation.
           /// </summary>
           public delegate bool SetConnectionDelegate(DBCon dbCon);
        #endregion


        public event PreviewDBConnectDelegate PreviewDBConnectEvent;

        /// <summary>
        /// Reports 0 when the preview database is not live rather than querying it.
        /// </summary>
        public int GetPreviewDBRecordCount()
        {
            if (PreviewDBHelper.Current.IsLive(false, true))
                return PreviewDBHelper.Current.GetMaxRecordCount();
            else
                return 0;
        }

        public IPreviewDB GetPreviewDB
        {
            get { return PreviewDBHelper.Current; }
        }

        /// <summary>
        /// A connection counts as configured when its connection string is non-empty; the table
        /// name and type are not checked.
        /// </summary>
        public bool PreviewDBConnectionExists
        {
            get { return !String.IsNullOrEmpty(GarvarenEnvironment.Current.PreviewDBConnection.ConnectionString); }
        }
        #endregion Database Connection
        #region Database Connection Dialog

        /// <summary>
        /// -1 means the user cancelled; otherwise the record number entered in the form is
        /// returned.
        /// </summary>
        public int ShowFindRecordForm()
        {
            FindRecordForm frm = new FindRecordForm();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                return frm.RecordNumber;
            }

            return -1;
        }
        #endregion Database Connection DIalog
        public string GetJobsPath()
        {
            return GarvarenEnvironment.Current.JobsPath;
        }
        /// <summary>
        /// Unlike most selectors here, cancel returns null rather than an empty string.
        /// </summary>
        public string SelectVoiceCode(string size, string gtin, string lotcode, string date, string jobFolder)
        {
            VoideCodeFrm frm = new VoideCodeFrm(size, gtin, lotcode, date, VariableManager.Current, jobFolder);
            
            if (frm.ShowDialog() == DialogResult.OK)
            {
                return frm.GetFullString();
            }

            return null;
        }

        public bool ExternalVariableManagement(string jobPath)
        {
            bool variablesDialogOk = false;
            string variableNamesPath;

            // A job folder selects the job's own names file; an empty or null folder falls back to
            // the global names file.
            if (!String.IsNullOrEmpty(jobPath))
            {
                variableNamesPath = jobPath + GarvarenEnvironment.Current.JobVariableNameFileName;
            }
            else
            {
                variableNamesPath = GarvarenEnvironment.Current.GlobalVariableNamesPath;
            }

            // A failed load only warns; the dialog then opens with whatever names the manager
            // currently holds.
            if (!VariableNames.VariableNameManager.Current.LoadVariableNames(variableNamesPath))
            {
                MessageBox.Show(String.Format(Resources.CorruptedFriendlyNamesXML, variableNamesPath), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            IDictionary<int, VariableName> tempStatic = VariableNames.VariableNameManager.Current.StaticNames;
            IDictionary<int, VariableName> tempDynamic = VariableNames.VariableNameManager.Current.DynamicNames;
            ExternalDataVariableManagement varMgr = new ExternalDataVariableManagement(tempStatic, tempDynamic);
            

            if (varMgr.ShowDialog() == DialogResult.OK)
            {
                variablesDialogOk = true;

                // Clear acts on the dictionaries read from the manager before the dialog ran; the
                // manager then takes the dialog's dictionaries, and the result is saved to the
                // same path it was loaded from.
                tempStatic.Clear();
                tempStatic = varMgr.StaticNames;
                VariableNameManager.Current.StaticNames = tempStatic;

                tempDynamic.Clear();
                tempDynamic = varMgr.DynamicNames;
                VariableNameManager.Current.DynamicNames = tempDynamic;

                VariableNameManager.Current.SaveVariableNames(variableNamesPath);
            }

            return variablesDialogOk;
        }

        /// <summary>
        /// Uses the same job-or-global path rule as ExternalVariableManagement and returns whether
        /// the load succeeded.
        /// </summary>
        public bool LoadVariableNames(string jobFolder)
        {
            string variableNamesPath;

            if (!String.IsNullOrEmpty(jobFolder))
            {
                variableNamesPath = jobFolder + GarvarenEnvironment.Current.JobVariableNameFileName;
            }
            else
            {
                variableNamesPath = GarvarenEnvironment.Current.GlobalVariableNamesPath;
            }

            return VariableNameManager.Current.LoadVariableNames(variableNamesPath);
        }

        /// <summary>
        /// Saves to the job's names file when a folder is given, else to the global names file.
        /// </summary>
        public void SaveVariableNames(string jobFolder)
        {
            string variableNamesPath;

            if (!String.IsNullOrEmpty(jobFolder))
            {
                variableNamesPath = jobFolder + GarvarenEnvironment.Current.JobVariableNameFileName;
            }
            else
            {
                variableNamesPath = GarvarenEnvironment.Current.GlobalVariableNamesPath;
            }

            VariableNameManager.Current.SaveVariableNames(variableNamesPath);
        }

        public string GetVariableName(int value, bool isStatic)
        {
            // The out parameter is assigned by GetVariableName, so this initial value is
            // overwritten; the manager's own return value is not used.
            string name = String.Empty;
            VariableNameManager.Current.GetVariableName(value, isStatic, out name);
            return name;
        }
    }
}
