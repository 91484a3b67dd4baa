using System;
using System.IO;
using Brarimex.Messaging;
using Garvaren.Interface;
using Garvaren.Interface.Enums;
using LorneZo.Jobs;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// Records the database state of a job brought back from a controller or drive, so the
    /// database editor can see which records the job used.
    /// </summary>
    public class DatabaseProcessor
    {
        public DatabaseProcessor()
        {
        }

        /// <summary>
        /// Saves the job's properties as DatabaseProcessedPath + jobName + ".xml". A failure is
        /// logged and never thrown, so the import of the remaining jobs goes on.
        /// </summary>
        public void ProcessDatabaseOnJobImport(string jobName, JobProperties props)
        {
            try
            {
                string processedPath = GarvarenEnvironment.Current.DatabaseProcessedPath;
                if (!Directory.Exists(processedPath))
                {
                    Directory.CreateDirectory(processedPath);
                }
                props.Save(processedPath + jobName + ".xml");
            }
            catch (Exception ex)
            {
                EventManager.FireEvent(Guid.Empty, new LogMessageToGUIEvent(GUILogType.LOG_LEVEL_ERROR, "Database",
                    string.Format(Properties.Resources.IDS_DATABASE_EXPORT_ERROR, jobName) + " " + ex.Message));
            }
        }
    }
}
