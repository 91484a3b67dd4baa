/*
 * Describes one job on disk by its storage location, job type, path and name, and maps a location
 * and type to the folder to search, the file pattern and a display label. GetAllJobs walks every
 * combination of the searched locations and types through GetJobLocationInfo and turns each
 * matching file or subfolder into a new JobFileInfo. An empty search pattern means jobs of that
 * type are folders, one per job, while a non-empty pattern means each job is a single file.
 * JobLockFilePath and GetNameForRecentJobList build their strings from the path, name and location
 * stored here, so those must be set before either is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

using LorneZo.Hardware;

#region  Type of Jobs to support

//
// Types of jobs to support (Order indicates preference if ever required):
// 1. TIPS jobs - Loaded and maintained by this TIPS System Manager using TIPS execution engines.
// 2. On-Board RIP Job - Loaded and maintained by preGARVAREN (TIPS DataMaster) and executed by the JetEngine.
// 3. Remote Job - Loaded by a JetEngine from a USB drive and executed on the JetEngine.
//

#endregion

namespace LorneZo.Jobs
{
    /// <summary>
    /// ExpandableObjectConverter lets a PropertyGrid show an instance as an expandable node that
    /// lists these properties.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("Expand to see something")]
    public class JobFileInfo
    {
        /// <summary>
        /// Appended to JobName to form the lock file name inside JobPath.
        /// </summary>
        public const string LOCK_FILE_EXT = ".lock";
        private JobLocation m_jobLocation;
        private JobType m_jobType;
        private string m_jobPath;
        private string m_jobName;

        #region Private Members

        /// <summary>
        /// Starts as an empty dictionary; LineJob.LoadJob takes over this same instance as its
        /// RemoteVariables, so the two share one dictionary.
        /// </summary>
        private Dictionary<string, string> m_remoteVariables = new Dictionary<string, string>();

        #endregion

        #region Public Properties

        public JobLocation Location
        {
            get { return m_jobLocation; }
            set { m_jobLocation = value; }
        }

        public JobType Type
        {
            get { return m_jobType; }
            set { m_jobType = value; }
        }

        public string JobPath
        {
            get { return m_jobPath; }
            set { m_jobPath = value; }
        }

        public string JobName
        {
            get { return m_jobName; }
            set { m_jobName = value; }
        }

        /// <summary>
        /// Joined with a backslash, e.g. JobPath Jobs\Remote\Box and JobName Box give
        /// Jobs\Remote\Box\Box.lock.
        /// </summary>
        public string JobLockFilePath
        {
            get { return string.Format("{0}\\{1}{2}", m_jobPath, m_jobName, LOCK_FILE_EXT); }
        }

        public Dictionary<string, string> RemoteVariables 
        {
            get { return m_remoteVariables; }
            set { m_remoteVariables = value; }
        }

        /// <summary>
        /// Not derived from RemoteVariables; it only holds what SetRemoteVariablesXML last stored.
        /// </summary>
        [Description("Displays the RemoteVariables collection as XML string.")]
        public string RemoteVariablesXML { get; private set; }

        #endregion

        #region Construction

        public JobFileInfo()
        {
            m_jobLocation = JobLocation.Unknown;
            m_jobType = JobType.Unknown;
            m_jobPath = "";
            m_jobName = "";
            this.RemoteVariablesXML = "";
        }

        public JobFileInfo(JobLocation location, JobType type)
        {
            m_jobLocation = location;
            m_jobType = type;
            m_jobPath = "";
            m_jobName = "";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Location picks the base path and label, then type appends a subfolder and pattern; e.g.
        /// CompactFlash with Remote gives UserStorageJobsPath followed by Remote\, an empty pattern
        /// and the UserStorage label. The subfolder is concatenated directly, so the base paths
        /// must already end in a separator.
        /// </summary>
        public static void GetJobLocationInfo(JobLocation jobLocation, JobType jobType, out string jobsPath, out string searchPattern, out string label)
        {
            jobsPath = "";
            label = "";
            searchPattern = "";

            // JetEngineFlash and Unknown locations match no case, so the path becomes only the
            // relative subfolder and the label stays empty.
            switch (jobLocation)
            {
                case JobLocation.TipsInternal:
                    jobsPath = TipsController.Current.JobsPath;
                    label = Properties.Resources.InternalFlash;
                    break;
                case JobLocation.CompactFlash:
                    jobsPath = TipsController.Current.UserStorageJobsPath;
                    label = Properties.Resources.UserStorage;
                    break;
            }

            switch (jobType)
            {
                case JobType.TIPS:
                    jobsPath += "TIPS Internal\\";
                    searchPattern = "*.xml";
                    break;
                case JobType.OnBoardRIP:
                    jobsPath += "OnBoard RIP\\";
                    searchPattern = "";
                    break;
                case JobType.Remote:
                    jobsPath += "Remote\\";
                    searchPattern = "";
                    break;
                // Producer overrides whatever label the location chose with a fixed text.
                case JobType.Producer:
                    jobsPath += "Producer\\";
                    label = "Producer";
                    searchPattern = "";
                    break;
                case JobType.RemoteXML:
                    jobsPath += "RemoteXML\\";
                    searchPattern = "*.xml";
                    break;
            }
        }

        public void GetJobLocationInfo(out string jobsPath, out string searchPattern, out string label)
        {
            GetJobLocationInfo(m_jobLocation, m_jobType, out jobsPath, out searchPattern, out label);
        }

        /// <summary>
        /// Formats as name followed by the location label in parentheses, e.g. Box (label for
        /// CompactFlash); an Unknown location gives Box ().
        /// </summary>
        public string GetNameForRecentJobList()
        {
            string locationToUse = "";

            switch(m_jobLocation)
            {
                case JobLocation.TipsInternal:
                    locationToUse = Properties.Resources.InternalFlash;
                    break;
                case JobLocation.CompactFlash:
                    locationToUse = Properties.Resources.UserStorage;
                    break;
                case JobLocation.JetEngineFlash:
                    locationToUse = Properties.Resources.JetEngineFlash;
                    break;
            }

            return string.Format("{0} ({1})", m_jobName, locationToUse);

        }

        /// <summary>
        /// Lists the TIPS jobs that are stored on this system. For all directories maintained by
        /// the TipsController.
        /// </summary>
        public static List<JobFileInfo> GetAllJobs()
        {
            List<JobFileInfo> jobInfoList = new List<JobFileInfo>();

            JobFileInfo fi;
            string jobsPath;
            string searchPattern;
            string label;

            // Searches six folders, two locations by three types, in this order; Producer,
            // RemoteXML and JetEngineFlash jobs are never listed here.
            JobLocation[] locationsToSearch = new JobLocation[] { JobLocation.CompactFlash, JobLocation.TipsInternal };
            JobType[] typesToSearch = new JobType[] { JobType.Remote, JobType.OnBoardRIP, JobType.TIPS };

            foreach (JobLocation jobLoc in locationsToSearch)
            {
                if (jobLoc == JobLocation.Unknown)
                    continue;

                foreach (JobType jobType in typesToSearch)
                {
                    if (jobType == JobType.Unknown)
                        continue;

                    fi = new JobFileInfo(jobLoc, jobType);
                    fi.GetJobLocationInfo(out jobsPath, out searchPattern, out label);

                    string[] files = null;
                    if (Directory.Exists(jobsPath))
                    {
                        try
                        {
                            // TIPS jobs are *.xml files; the other searched types are subfolders,
                            // one per job.
                            if (searchPattern == "")
                                files = Directory.GetDirectories(jobsPath);
                            else
                                files = Directory.GetFiles(jobsPath, searchPattern);
                        }
                        catch (Exception) { }
                        // If enumeration threw, files is still null and this folder adds nothing
                        // instead of failing the whole listing.
                        foreach (string f in files ?? new string[0])
                        {
                            JobFileInfo newInfo = new JobFileInfo(fi.Location, fi.Type);
                            newInfo.JobPath = f;
                            // For folders the name is also cut at the last dot, e.g. a folder
                            // Label.A yields JobName Label.
                            newInfo.JobName = Path.GetFileNameWithoutExtension(newInfo.JobPath);
                            jobInfoList.Add(newInfo);
                        }
                    }
                }
            }
            return jobInfoList;
        }

        /// <summary>
        /// Returns the values of an enum's public constants; a type not directly derived from Enum
        /// raises ArgumentException, and the unboxing cast throws for enums whose underlying type
        /// is not int.
        /// </summary>
        private static int[] GetValues(Type enumType)
        {
            if (enumType.BaseType == typeof(Enum))
            {
                FieldInfo[] fi = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
                int[] values = new int[fi.Length];
                for (int i = 0; i < fi.Length; i++)
                {
                    values[i] = (int)fi[i].GetValue(null);
                }
                return values;
            }
            else
                throw new ArgumentException("enumType parameter is not a System.Enum");
        }

        /// <summary>
        /// As collection variables are not supported as public properties to be serialized, we use
        /// this method to "manually" set the value.
        /// </summary>
        public void SetRemoteVariablesXML(string value)
        {
            this.RemoteVariablesXML = value;
        }

        #endregion

        #region Enum Definitions

        /// <summary>
        /// Unknown is first, so it is the enum's default value.
        /// </summary>
        public enum JobLocation
        {
            Unknown,
            TipsInternal,
            CompactFlash,
            JetEngineFlash
        }

        /// <summary>
        /// Unknown is the default; it adds no subfolder in GetJobLocationInfo and is rejected by
        /// LineJob.IsValidJob.
        /// </summary>
        public enum JobType
        {
            Unknown,
            TIPS,
            OnBoardRIP,
            Remote,
            Producer,
            RemoteXML
        }

#endregion
    }
}
