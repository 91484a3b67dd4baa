/*
 * Holds the metadata of one embedded database definition (creation and access times, record
 * capacity and usage, names, description, archive and delete flags) and persists it through a
 * Serializer under the root name "databaseDefinition". Load(string) and the two file Save
 * overloads each build a Serializer for a path and hand it to Load(Serializer) or
 * Save(Serializer), which read and write the same seven keys. The two flags are not among those
 * keys, so they are kept only in memory.
 */
namespace Garvaren.Management
{
    using System;
    using System.Windows.Forms;
    using Brarimex.Utilities;
    using Garvaren.Management.UI;

    public class EmbeddedDbDefinition :ISerializer
    {
        /// <summary>
        /// Path used by Save(); it is set only by a successful Load(string) or rewritten by
        /// AutoArchived, and Save(string) leaves it unchanged.
        /// </summary>
        private string m_filename;
        private DateTime m_creationTime;
        private DateTime m_lastAccessTime;
        private int m_maxRecords;
        private int m_lastRecordUsed;
        private string m_originalDatabaseName;
        private string m_schemaName;
        private string m_description;
        private bool m_autoArchived;
        private bool m_autoDeleted;
        
        public bool AutoArchived
        {
            get { return m_autoArchived; }
            // Turning it on rewrites the path once and replaces every
            // "Databases" in it; e.g. "C:\Databases\a.def" becomes "C:\Databases\Archive\a.def".
            set 
            { 
                if (value && !m_autoArchived)
                    m_filename = m_filename.Replace("Databases","Databases\\Archive");
                m_autoArchived = value;
            }
        }

        public bool AutoDeleted
        {
            get { return m_autoDeleted; }
            set { m_autoDeleted = value; }
        }

        public DateTime CreationTime
        {
            get { return m_creationTime; }
            set { m_creationTime = value; }
        }

        public DateTime LastAccessTime
        {
            get { return m_lastAccessTime; }
            set { m_lastAccessTime = value; }
        }

        public int MaxRecords
        {
            get { return m_maxRecords; }
            set { m_maxRecords = value; }
        }

        public int LastRecordUsed
        {
            get { return m_lastRecordUsed; }
            set { m_lastRecordUsed = value; }
        }

        public string OriginalDatabaseName
        {
            get { return m_originalDatabaseName; }
            set { m_originalDatabaseName = value; }
        }

        public string SchemaName
        {
            get { return m_schemaName; }
            set { m_schemaName = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public int AvailableRecords
        {
            // No clamping is done: MaxRecords 100 with LastRecordUsed 40 gives 60, while 40 and 50
            // gives -10.
            get { return MaxRecords - LastRecordUsed; }
        }

        public EmbeddedDbDefinition()
        {
            m_filename = "";
            // New definitions get the current time, whereas Load(Serializer) falls back to
            // DateTime.MinValue for a missing key.
            m_creationTime = System.DateTime.Now;
            m_lastAccessTime = System.DateTime.Now;
            m_maxRecords = 0;
            m_lastRecordUsed = 0;
            m_originalDatabaseName = "";
            m_schemaName = "";
            m_description = "";
            m_autoArchived = false;
            m_autoDeleted = false;
        }

        public bool Load(string filename)
        {
            // Any exception from building the serializer or reading values is shown in a message
            // box and turned into a false return; m_filename then stays as it was, though fields
            // read before the failure keep their new values.
            try
            {
                Serializer serializer = new Serializer(filename, "databaseDefinition", false);
                Load(serializer);
            }
            catch (Exception oErr)
            {
                GARVARENMessageBox.ShowExceptionMessageBox(String.Format(Properties.Resources.IDS_FILE_OPEN_ERROR, filename), oErr);
                return false;
            }
            // The path is stored only after a successful read, so later Save() calls write back to
            // the file that was loaded.
            m_filename = filename;

            return true;
        }

        public void Save()
        {
            // Writes to the last successfully loaded path (or its archive rewrite); values go into
            // the serializer first and its own Save is called after.
            Serializer serializer = new Serializer(m_filename, "databaseDefinition", true);
            Save(serializer);
            serializer.Save();
        }

        public void Save(string filename)
        {
            // Saves a copy to another path without changing the path that Save() uses.
            Serializer serializer = new Serializer(filename, "databaseDefinition", true);
            Save(serializer);
            serializer.Save();
        }

        public void Load(Serializer serializer)
        {
            // Each missing key falls back to its default (DateTime.MinValue, 0 or empty string);
            // AutoArchived and AutoDeleted are not read and keep their current values.
            m_creationTime = serializer.Read("creationTime", DateTime.MinValue);
            m_lastAccessTime = serializer.Read("lastAccessTime", DateTime.MinValue);
            m_maxRecords = serializer.Read("maxRecords", 0);
            m_lastRecordUsed = serializer.Read("lastRecordUsed", 0);
            m_originalDatabaseName = serializer.Read("originalDatabaseName", "");
            m_schemaName = serializer.Read("schemaName", "");
            m_description = serializer.Read("description", "");
        }

        public void Save(Serializer serializer)
        {
            // Keys match those read by Load(Serializer), so whatever is saved here is read back by
            // it.
            serializer.Write("creationTime", m_creationTime);
            serializer.Write("lastAccessTime", m_lastAccessTime);
            serializer.Write("maxRecords", m_maxRecords);
            serializer.Write("lastRecordUsed", m_lastRecordUsed);
            serializer.Write("originalDatabaseName", m_originalDatabaseName);
            serializer.Write("schemaName", m_schemaName);
            serializer.Write("description", m_description);
        }
    }
}
