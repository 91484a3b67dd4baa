/*
 * Tracks the job currently loaded on one production line. LoadJob checks the job's files on disk,
 * resets all state, reads one job data object per print controller, then the optional
 * JobProperties.xml and JobVariables.xml from the job folder. Variables that are director-scoped
 * or editable at job start go into EditableJobVariables keyed by static field number, with
 * substring variables wrapped so they reference their source variable. Any failed load ends in
 * Reset, so state from a half-read job does not survive, and LoadUnknownJob installs a placeholder
 * for runs with no job files. CanRunJob rechecks files and a lock file before a run;
 * SaveJobProperties and SaveJobVariable write back into the job folder; UpdatePagesToPrintLimit
 * patches loaded RIP data in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;

using LorneZo.Hardware;

using Garvaren.Interface;
using Garvaren.Interface.Enums;
using Garvaren.Variables;
using Brarimex.Messaging;
using Brarimex.Utilities;
using FenleZo.UI.CE;

using Resources = LorneZo.Properties.Resources;

namespace LorneZo.Jobs
{
    /// <summary>
    /// One instance per LineController; the constructor calls Reset, so every collection starts
    /// non-null and the job starts unloaded.
    /// </summary>
    public class LineJob
    {
        private LineController m_line;
        /// <summary>
        /// Holds a List&lt;OnBoardRIPJob&gt; for OnBoardRIP, Remote and Producer jobs or a
        /// List&lt;RemoteXmlJob&gt; for RemoteXML jobs, one entry per print controller in
        /// PrintControllers order, and null otherwise, including for JetEngineFlash jobs.
        /// </summary>
        private object m_jobData;
        private string m_jobName;
        private JobFileInfo m_jobFileInfo;
        private bool m_jobLoaded;
        private DateTime m_startTime;
        private DateTime m_stopTime;
        private string m_stopReason;
        /// <summary>
        /// Keyed by StaticFieldNumber; SortedList keeps the keys ascending and Add throws on a
        /// duplicate key.
        /// </summary>
        private SortedList<int, IVariable> m_editableJobVariables;
        private List<Variable> m_directorVariables;
        private DateTime m_jobCompileTime;
        private JobProperties m_jobProperties;

        /// <summary>
        /// After a successful non-JetEngineFlash load this is the same dictionary instance as the
        /// JobFileInfo's RemoteVariables, not a copy, so changes through either are seen by both.
        /// </summary>
        private Dictionary<string,string> _remoteVariables;

        /// <summary>
        /// Provides access to the job properties collection containing job debug data.
        /// </summary>
        public JobProperties JobProperties { get { return m_jobProperties; } }

        /// <summary>
        /// Provides access to the LineJob's print engine specific loadable job containers.
        /// </summary>
        public object JobData { get { return m_jobData; } }

        /// <summary>
        /// Provides access to the LineJob's jobName.
        /// </summary>
        public string JobName { get { return m_jobName; } }

        /// <summary>
        /// Provides access to the LineJob.JobFileInfo object.
        /// </summary>
        public JobFileInfo JobFileInfo { get { return m_jobFileInfo; } }

        /// <summary>
        /// Indicates whether the currently associated LineJob data is valid/loaded.
        /// </summary>
        public bool JobLoaded { get { return m_jobLoaded; } }

        /// <summary>
        /// Provides access to the LineJob's startTime.
        /// </summary>
        public DateTime StartTime { get { return m_startTime; } set { m_startTime = value; } }

        /// <summary>
        /// Provides access to the LineJob's stopTime.
        /// </summary>
        public DateTime StopTime { get { return m_stopTime; } set { m_stopTime = value; } }

        /// <summary>
        /// Provides access to the LineJob's stopReason.
        /// </summary>
        public string StopReason { get { return m_stopReason; } set { m_stopReason = value; } }

        /// <summary>
        /// Provides access to the LineJob's list of user specified variables to be 
        /// included during the d_privdata print engine command.
        /// </summary>
        public SortedList<int, IVariable> EditableJobVariables { get { return m_editableJobVariables; } }

        public Dictionary<string, string> RemoteVariables {
            get { return this._remoteVariables; }
            private set { this._remoteVariables = value; }
        }

        /// <summary>
        /// This is a high resolution version timestamp of when the job was initially
        /// compiled by the GARVAREN User App.  This will be printed onto the labels and
        /// used for subsequent error logging purposes.
        /// </summary>
        public DateTime JobCompileTime { get { return m_jobCompileTime; } }

        /// <summary>
        /// Sometimes a TipsController can "paramater limit" an OnBoard Rip job.
        /// When that happens, need a reference to the limit so we can notify the
        /// user and the GARVAREN HMI appropriately.
        /// </summary>
        public int PagesToPrintLimit { get; set; }

        #region Construction / Initialize

        public LineJob(LineController line)
        {
            m_line = line;
            Reset();
        }

        #endregion

        /// <summary>
        /// Restores the unloaded state with fresh collections and a fresh JobProperties, so
        /// references handed out earlier stay on the old objects; StartTime and StopTime are not
        /// touched.
        /// </summary>
        private void Reset()
        {
            m_jobData = null;
            m_jobName = "";
            m_jobFileInfo = null;
            m_jobLoaded = false;
            m_stopReason = "";
            m_editableJobVariables = new SortedList<int, IVariable>();
            m_directorVariables = new List<Variable>();
            m_jobCompileTime = DateTime.MinValue;
            m_jobProperties = new JobProperties();
            _remoteVariables = new Dictionary<string, string>();
            this.PagesToPrintLimit = 0;
        }

        /// <summary>
        /// Shows a message box for the first missing file it finds and returns false;
        /// JetEngineFlash jobs skip every check and are valid.
        /// </summary>
        public bool IsValidJob(JobFileInfo jobInfo)
        {
            bool isValid = true;
            if (jobInfo.Location != JobFileInfo.JobLocation.JetEngineFlash)
            {
                switch (jobInfo.Type)
                {
                    case JobFileInfo.JobType.TIPS:
                        // For TIPS jobs JobPath is the job file itself, not a folder.
                        if (File.Exists(jobInfo.JobPath))
                            break;
                        FenleZo.UI.CE.CustomMessageBox.Show(string.Format(Resources.UnableToFindJobFile, jobInfo.JobPath), Resources.LoadJobError);
                        isValid = false;
                        break;
                    case JobFileInfo.JobType.OnBoardRIP:
                    case JobFileInfo.JobType.Remote:
                    case JobFileInfo.JobType.Producer:
                        // Folder-based jobs need one .ijs file per print controller; e.g. JobPath
                        // Jobs\Remote\Box, JobName Box and controller number 2 give
                        // Jobs\Remote\Box\Box_2.ijs.
                        if (Directory.Exists(jobInfo.JobPath))
                        {
                            foreach (PrintController pc in m_line.PrintControllers)
                            {
                                string jobFilePath = string.Format("{0}\\{1}_{2}.ijs", jobInfo.JobPath,
                                    jobInfo.JobName, pc.Configuration.Number);
                                if (!File.Exists(jobFilePath))
                                {
                                    FenleZo.UI.CE.CustomMessageBox.Show(
                                        string.Format(
                                        Resources.UnableToFindJobFileForJetEngine,
                                        jobFilePath, LorneZo.Configuration.OemSettings.Current.JetEngineLabel, pc.Configuration. Number),
                                        Resources.LoadJobError);
                                    isValid = false;
                                    // Leaves only the controller loop, so at most one missing file
                                    // is reported per call.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            FenleZo.UI.CE.CustomMessageBox.Show(string.Format(Resources.UnableToFindJobFile, jobInfo.JobPath), Resources.LoadJobError);
                            isValid = false;
                        }
                        break;
                    case JobFileInfo.JobType.RemoteXML:
                        // RemoteXML jobs pass without any file check.
                        isValid = true;
                        break;
                    default:
                        // Unknown types, such as the placeholder from LoadUnknownJob, are invalid.
                        isValid = false;
                        break;
                }
            }

            return isValid;
        }


        public void UnloadCurrnetJob()
        {
            Reset();
        }


        /// <summary>
        /// Returns true only when the job ends up loaded; on false the LineJob is either untouched
        /// because validation failed, or fully reset.
        /// </summary>
        public bool LoadJob(JobFileInfo jobFileInfo)
        {
            // Validation runs before Reset, so a job that fails validation leaves the previously
            // loaded job in place.
            if (!IsValidJob(jobFileInfo))
                return false;

            Reset();
            try
            {
                // For JetEngineFlash only the name and file info are kept; no job data, properties
                // or variables are read, and RemoteVariables stays the empty dictionary from
                // Reset.
                if (jobFileInfo.Location == JobFileInfo.JobLocation.JetEngineFlash)
                {
                    this.m_jobName = jobFileInfo.JobName;
                    this.m_jobFileInfo = jobFileInfo;
                    this.m_jobLoaded = true;
                }
                else
                {
                    JobFileInfo.JobType jobType = jobFileInfo.Type;
                    switch (jobType)
                    {
                        case JobFileInfo.JobType.TIPS:
                            // TIPS loading shows a message and leaves m_jobData null, so the block
                            // below is skipped and the method returns false after Reset.
                            FenleZo.UI.CE.CustomMessageBox.Show("Unable to load TIPS job. Function not implemented!");
                            break;
                        case JobFileInfo.JobType.OnBoardRIP:
                        case JobFileInfo.JobType.Remote:
                        case JobFileInfo.JobType.Producer:
                            // Builds one OnBoardRIPJob per print controller from the same
                            // JobPath\JobName_number.ijs pattern that IsValidJob checked; an
                            // exception from any of them is caught below and fails the whole load.
                            List<OnBoardRIPJob> jobData = new List<OnBoardRIPJob>();
                            foreach (PrintController printController in m_line.PrintControllers)
                            {
                                string ripJobPath = string.Format("{0}\\{1}_{2}.ijs", jobFileInfo.JobPath,
                                    jobFileInfo.JobName, printController.Configuration.Number);
                                OnBoardRIPJob ripJob = new OnBoardRIPJob(ripJobPath);
                                ripJob.Load();
                                jobData.Add(ripJob);
                            }
                            this.m_jobData = jobData;
                            break;
                        case JobFileInfo.JobType.RemoteXML:
                            {
                                List<RemoteXmlJob> jobXMLData = new List<RemoteXmlJob>();                                
                                foreach (PrintController printController in m_line.PrintControllers) {
                                    // RemoteXML files are named JE plus the controller number
                                    // inside the job folder, e.g. Jobs\RemoteXML\Box\JE1.xml for
                                    // controller 1.
                                    string jobFilePath = string.Format("{0}\\JE{1}.xml", jobFileInfo.JobPath, printController.Configuration.Number);
                                    RemoteXmlJob rxJob = new RemoteXmlJob();
                                    rxJob.Load(jobFilePath);
                                    jobXMLData.Add(rxJob);
                                }
                                this.m_jobData = jobXMLData;
                                break;
                            }
                    }

                    // Reached only when the switch produced data; a missing JobProperties.xml
                    // leaves the defaults from Reset.
                    if (m_jobData != null)
                    {
                        this.m_jobName = jobFileInfo.JobName;
                        this.m_jobFileInfo = jobFileInfo;
                        this.m_jobLoaded = true;
                        string jobPropertyFilePath = string.Format("{0}\\JobProperties.xml", jobFileInfo.JobPath);
                        if (File.Exists(jobPropertyFilePath))
                            m_jobProperties.Load(jobPropertyFilePath);

                        string jobVariablesFilePath = string.Format("{0}\\JobVariables.xml", jobFileInfo.JobPath);
                        if (File.Exists(jobVariablesFilePath))
                        {
                            // A JobVariables.xml that fails its checks turns the whole load into a
                            // failure; without the file the load succeeds with no editable
                            // variables.
                            this.m_jobLoaded = LoadJobVariables(jobVariablesFilePath);
                        }

                        this.RemoteVariables = jobFileInfo.RemoteVariables;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the job files, including a duplicate key from
                // LoadJobVariables, is reported and counted as a failed load.
                FenleZo.UI.CE.CustomMessageBox.Show(string.Format(Resources.LoadJobException, ex.Message), Resources.LoadJobError);
                this.m_jobLoaded = false;
            }

            // Clears everything set before the failure, such as m_jobName and m_jobFileInfo, which
            // are assigned before LoadJobVariables runs.
            if (!m_jobLoaded)
                Reset();

            return m_jobLoaded;
        }

        /// <summary>
        /// Platforms were not always written to create a job.xml and job.ijs file when
        /// loading a JetEngine job.  This will be used to support JetEngine operation for 
        /// platforms that don't create the associated LineJob data.  We will still able to track 
        /// open run operations using what we know in this case.
        /// </summary>
        internal void LoadUnknownJob(string jobName, DateTime startTime)
        {
            // Installs a placeholder job with a name and start time but no files or data, and
            // StopTime set to DateTime.MaxValue.
            Reset();

            this.m_jobName = jobName;
            // The new JobFileInfo has Type Unknown and Location Unknown; Location marks it for
            // UnloadJobIfUnknown and Type makes IsValidJob, and so CanRunJob, reject it.
            this.m_jobFileInfo = new JobFileInfo();
            m_jobFileInfo.Location = JobFileInfo.JobLocation.Unknown;            
            this.m_jobLoaded = true;
            this.m_startTime = startTime;
            this.m_stopTime = DateTime.MaxValue;
        }

        /// <summary>
        /// Resets only when a loaded job has Location Unknown, which is what LoadUnknownJob sets.
        /// </summary>
        internal void UnloadJobIfUnknown()
        {
            if (m_jobLoaded && (m_jobFileInfo != null) && (m_jobFileInfo.Location == JobFileInfo.JobLocation.Unknown))
                Reset();
        }

        /// <summary>
        /// Reads the compile time and variable collection from JobVariables.xml and fills
        /// EditableJobVariables; on the first bad variable it shows an error and returns false,
        /// leaving entries already added, which LoadJob then discards with Reset.
        /// </summary>
        private bool LoadJobVariables(string filePath)
        {
            bool success = true;
            Serializer serializer = new Serializer(filePath, "garvaren.jobVariables", false);

            m_jobCompileTime = serializer.Read("jobCompileTime", DateTime.MinValue);

            VariableCollection variableCollection = new VariableCollection();
            variableCollection.Load(serializer);

            m_directorVariables.Clear();
            m_editableJobVariables.Clear();

            foreach (Variable var in variableCollection)
            {
                // Variables not used in the job are skipped entirely.
                if (var.UsedInJob)
                {
                    // IsMappedToDirectorVariable rewrites director-scoped variables in place
                    // before they are added, also setting UsedInJob and clearing
                    // EditableOnJobStart on them.
                    if (IsMappedToDirectorVariable(var))
                    {
                        m_editableJobVariables.Add(var.StaticFieldNumber, var);
                    }
                    else if (var.EditableOnJobStart)
                    {
                        // A static field number of 0 or one already taken is rejected; e.g. two
                        // editable variables both numbered 3 fail on the second.
                        if ((var.StaticFieldNumber == 0) || (m_editableJobVariables.ContainsKey(var.StaticFieldNumber)))
                        {
                            FenleZo.UI.CE.CustomMessageBox.Show(Resources.LoadJobVariablesError, Resources.LoadJobError, 
                                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            success = false;
                            break;
                        }

                        if (var.Type == VariableType.SubString)
                        {
                            // We need to be given the actual reference to the variable that the substring refers to otherwise
                            // when the values from the director are reported back to us during the operation we won't be able 
                            // to update the substring properly.
                            SubStringFunc func = new SubStringFunc(var.DefaultValue.ToString());
                            // Find searches the whole collection, so the source variable may come
                            // before or after the substring in the file.
                            IVariable srcVar = variableCollection.Find(func.SrcVariable);
                            if (srcVar == null)
                            {
                                FenleZo.UI.CE.CustomMessageBox.Show(Resources.LoadJobVariablesError2, Resources.LoadJobError, 
                                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                success = false;
                                break;
                            }

                            // The wrapper is stored under the substring's own static field number
                            // in place of the raw variable.
                            SubStringVariable subString = new SubStringVariable(var, srcVar);
                            m_editableJobVariables.Add(subString.StaticFieldNumber, subString);
                        }
                        else
                        {
                            m_editableJobVariables.Add(var.StaticFieldNumber, var);
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Turns any Director-scoped variable into a fixed integer variable ranging 0 to 4000000
        /// with 0 as default, compiled default and start value; FillDirectorVariableValue can later
        /// replace those zeros.
        /// </summary>
        private bool IsMappedToDirectorVariable(Variable var)
        {
            uint DefaultVal = 0;
            if (var.Global == VariableScope.Director)
            {
                var.MinValue = 0;
                var.MaxValue = 4000000;
                var.EditableOnJobStart = false;
                var.Prompt = "";
                var.UsedInJob = true;
                var.Type = VariableType.Integer;
                var.DefaultValue = DefaultVal;
                var.CompiledDefaultValue = DefaultVal;
                var.ValueOnJobStart = DefaultVal;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save the job properties associated with this job.
        /// </summary>
        public void SaveJobProperties()
        {
            // Writes JobProperties.xml into the job folder; nothing is written when no job is
            // loaded.
            if (m_jobLoaded)
            {
                string filePath = string.Format("{0}\\JobProperties.xml", m_jobFileInfo.JobPath);
                m_jobProperties.Save(filePath);
            }
        }

        /// <summary>
        /// Shows a message for the first reason a run is refused and returns false; returns true
        /// only for a loaded job whose files still pass IsValidJob and whose lock file is absent.
        /// </summary>
        internal bool CanRunJob()
        {
            bool result = false;

            if (!m_jobLoaded)
            {
                FenleZo.UI.CE.CustomMessageBox.Show(Resources.NoJobLoaded);
                return result;
            }

            // Files are checked again at run time, which may show IsValidJob's own message boxes.
            if (IsValidJob(m_jobFileInfo))
            {
                // A file at JobLockFilePath, e.g. Jobs\Remote\Box\Box.lock for folder
                // Jobs\Remote\Box and name Box, blocks the run.
                if (File.Exists(m_jobFileInfo.JobLockFilePath))
                {
                    FenleZo.UI.CE.CustomMessageBox.Show(Resources.JobTerminatedImproperly, Resources.JobStartErrorTitle);
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Special method to fill variable values for director variables.
        /// </summary>
        public void FillDirectorVariableValue(Variable var)
        {
            // These constants need to match what's in the "Variable Library"
            string JobCounter = "@JobCounter";
            string LineCounter = "@LineCounter";

            uint newDefaultValue = 0;           
            // Only Director-scoped variables change: @JobCounter takes JobProperties.JobCounter,
            // @LineCounter takes the line monitor's counter, and any other director variable, or
            // any when m_line is null, gets 0.
            if (var.Global == VariableScope.Director)
            {
                if (m_line != null)
                {
                    if (var.Name == JobCounter)
                    {
                        // Pick up the jobcounter that we read from the director
                        newDefaultValue = this.JobProperties.JobCounter;
                    }
                    else if (var.Name == LineCounter)
                    {
                        // Pick up the LineCounter.  This is an internal IPSDM and ID
                        // variable only used for internal purposes.
                        newDefaultValue = m_line.LineMonitor.LineCounter.Value;
                    }
                }                
                // The same value goes into default, compiled default and start value, matching the
                // layout IsMappedToDirectorVariable set up.
                var.DefaultValue = newDefaultValue;
                var.CompiledDefaultValue = newDefaultValue;
                var.ValueOnJobStart = newDefaultValue;
            }
        }

        /// <summary>
        /// Rewrites the defaultValue and lastEditTime text of the first variable node whose name
        /// matches, then saves; when no name matches the file is saved unchanged.
        /// </summary>
        public void SaveJobVariable(Variable variable)
        {
            // Update the variable in the current job
            string filePath = string.Format("{0}\\JobVariables.xml", this.JobFileInfo.JobPath);
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched
            // during Load.
            doc.XmlResolver = null;
            doc.Load(filePath);

            XmlNodeList variableNodes = doc.SelectNodes("/garvaren.jobVariables/variables/variable");
            for (int i = 0; i < variableNodes.Count; i++)
            {
                XmlNode nameNode = variableNodes[i].SelectSingleNode("name");
                if (nameNode.FirstChild.Value == variable.Name)
                {
                    variableNodes[i].SelectSingleNode("defaultValue").FirstChild.Value = variable.DefaultValue.ToString();
                    // The round-trip "O" format stores the time with full precision and its
                    // DateTime kind.
                    variableNodes[i].SelectSingleNode("lastEditTime").FirstChild.Value = DateTime.Now.ToString("O");
                    break;
                }
            }

            doc.Save(filePath);
        }

        /// <summary>
        /// Replaces this job's editable variables with the batch job's entries under the same keys;
        /// keys come from a SortedList, so Add cannot meet a duplicate after Clear.
        /// </summary>
        public void ReuseForBatchOperation(LineJob batchJob)
        {
            EditableJobVariables.Clear();
            // Items of every kind, such as SubStringVariable, are added as they are.
            foreach (int key in batchJob.EditableJobVariables.Keys)
                EditableJobVariables.Add(key, batchJob.EditableJobVariables[key]);
        }

        /// <summary>
        /// Stores and logs the limit first, so PagesToPrintLimit holds the new value even when
        /// patching fails.
        /// </summary>
        public bool UpdatePagesToPrintLimit(int pagesToPrintLimit)
        {
            bool result = true;

            this.PagesToPrintLimit = pagesToPrintLimit;
            Logger.AddLog(LogType.Debug, this.JobName, "PagesToPrint={0}", pagesToPrintLimit);

            try
            {
                // JetEngineFlash and TIPS jobs return true without touching any data.
                if (m_jobFileInfo.Location != JobFileInfo.JobLocation.JetEngineFlash)
                {
                    switch (m_jobFileInfo.Type)
                    {
                        case JobFileInfo.JobType.TIPS:
                            break;
                        case JobFileInfo.JobType.OnBoardRIP:
                        case JobFileInfo.JobType.Remote:
                        case JobFileInfo.JobType.Producer:
                            // Result is the AND over every controller: one RIP job shorter than 91
                            // bytes makes the call false while the others are still patched in
                            // memory at byte offset 87, big-endian, e.g. 5 becomes 00 00 00 05.
                            if (m_jobData is List<OnBoardRIPJob>)
                            {
                                List<OnBoardRIPJob> jobData = m_jobData as List<OnBoardRIPJob>;
                                foreach (OnBoardRIPJob rip in jobData)
                                    result &= rip.UpdatePagesToPrintLimit(pagesToPrintLimit);
                            }
                            break;
                        case JobFileInfo.JobType.RemoteXML:
                            if (m_jobData is List<RemoteXmlJob>)
                            {
                                List<RemoteXmlJob> jobData = m_jobData as List<RemoteXmlJob>;
                                foreach (RemoteXmlJob rx in jobData)
                                {
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown in a message box and reported as false.
                FenleZo.UI.CE.CustomMessageBox.Show(ex.Message);
                result = false;
            }

            return result;
        }
    }
}
