using System;
using Brarimex.Utilities;

namespace LorneZo.Jobs
{
    /// <summary>
    /// Defines a class to represent TIPS JobProperties.
    /// </summary>
    public class JobProperties : ISerializer
    {
        /// <summary>
        /// Determines whether the job uses an embedded database.
        /// </summary>
        private bool m_useEmbeddedDatabase;

        /// <summary>
        /// Defines the name of the embedded database.
        /// </summary>
        private string m_databaseName;

        /// <summary>
        /// Defines the name of the job that the user loaded.
        /// </summary>
        private string m_originalJobName;

        /// <summary>
        /// Defines the name of the temporary job that we created based on the database.
        /// </summary>
        private string m_exportedJobName;

        /// <summary>
        /// Record number in the database where to start exporting.
        /// </summary>
        private uint m_startRecordNumber;

        /// <summary>
        /// Record number in the database where to stop exporting.
        /// </summary>
        private uint m_endRecordNumber;

        private uint m_lastRecrodPrinted;

        /// <summary>
        /// Defines the vertical resolution for the print heads used by the job.
        /// </summary>
        private int m_verticalResolution;

        /// <summary>
        /// Defines the horizontal resolution for the print heads used by the job.
        /// </summary>
        private int m_horizontalResolution;

        /// <summary>
        /// Defines the unique ID for the director that the job will be deployed to
        /// </summary>
        private Guid m_directorId;

        private string m_jobNotes;

        /// <summary>
        /// Determines whether the job uses an embedded database.
        /// </summary>
        public bool UseEmbeddedDatabase
        {
            get { return m_useEmbeddedDatabase; }
            set { m_useEmbeddedDatabase = value; }
        }

        public string DatabaseName
        {
            get { return m_databaseName; }
            set { m_databaseName = value; }
        }

        public string OriginalJobName
        {
            get { return m_originalJobName; }
            set { m_originalJobName = value; }
        }

        public string ExportedJobName
        {
            get { return m_exportedJobName; }
            set { m_exportedJobName = value; }
        }

        /// <summary>
        /// This count is inclusive, so start 5 and end 9 give 5 records. Unsigned arithmetic wraps
        /// if the end is below the start, for example start 3 and end 1 gives 4294967295. The
        /// default 0 and 0 reports 1.
        /// </summary>
        public uint RecordsExported
        {
            get
            {
                return (m_endRecordNumber - m_startRecordNumber) + 1;
            }
        }

        public uint LastRecrodPrinted
        {
            get { return m_lastRecrodPrinted; }
            set { m_lastRecrodPrinted = value; }
        }

        public int VerticalResolution
        {
            get { return m_verticalResolution; }
            set { m_verticalResolution = value; }
        }

        public int HorizontalResolution
        {
            get { return m_horizontalResolution; }
            set { m_horizontalResolution = value; }
        }

        /// <summary>
        /// These have no constructor default and stay 0 until Load runs. Load sets them to -1 when
        /// the values are absent from the file.
        /// </summary>
        public Single JobWidth { get; set; }
        public float JobHeight { get; set; }

        public Guid DirectorId
        {
            get { return m_directorId; }
            set { m_directorId = value; }
        }


        /// <summary>
        /// Note provided during a JobExport operation.  
        /// Will be serialized onto the director as the @JobNotes shift variable.
        /// </summary>
        public string JobNotes
        {
            get { return m_jobNotes; }
            set { m_jobNotes = value; }
        }

        /// <summary>
        /// Some systems have memory reset on supply power reset.  To account for this, we hold
        /// our private JobId and save its value to the jobProperties.xml file during job scrap
        /// operations.  This element is unreliable for determining the amount of times a machine
        /// has printed.
        /// </summary>
        public uint JobCounter { get; set; }

        /// <summary>
        /// This is the current intended code page for receiving and interpreting print data correctly, from the Director's
        /// handlecodepage() function.  Will default to 0 (ie. ASCII).
        /// </summary>
        public uint PrintingCodePage { get; set; }

        #region Constructors

        /// <summary>
        /// Default constructor for the JobProperties class.
        /// </summary>
        public JobProperties()
        {
            m_useEmbeddedDatabase = false;
            m_databaseName = "";
            m_originalJobName = "";
            m_exportedJobName = "";
            m_startRecordNumber = 0;
            m_endRecordNumber = 0;
            m_lastRecrodPrinted = 0;
            // 300 is the fallback resolution, and Load also uses it when the file has no value.
            m_verticalResolution = 300;
            m_horizontalResolution = 300;
            m_directorId = Guid.Empty;
            m_jobNotes = "";
            this.JobCounter = 0;
            this.PrintingCodePage = 0;
        }

        /// <summary>
        /// This is the only way to set the record range, because there are no public setters for
        /// it.
        /// </summary>
        public void SetExportJobInfo(string exportedJobName, uint startRecordNumber, uint endRecordNumber)
        {
            m_exportedJobName = exportedJobName;
            m_startRecordNumber = startRecordNumber;
            m_endRecordNumber = endRecordNumber;
        }


        #endregion

        #region Serializer Related Code

        public void Load(string filename)
        {
            // The false flag opens the file for reading and the true flag in Save creates it for
            // writing. Both use the same root name, which must match for a saved file to load
            // back.
            Serializer serializer = new Serializer(filename, "garvaren.jobProperties", false);
            serializer.ReadObject("jobProperties", this);
        }

        public void Save(string filename)
        {
            Serializer serializer = new Serializer(filename, "garvaren.jobProperties", true);
            serializer.WriteObject("jobProperties", this);
            serializer.Save();
        }

        public void Save(Serializer serializer)
        {
            serializer.Write("useEmbeddedDatabase", m_useEmbeddedDatabase);
            serializer.Write("databaseName", m_databaseName);
            serializer.Write("originalJobName", m_originalJobName);
            serializer.Write("exportedJobName", m_exportedJobName);
            // Unsigned and float values are written as double, and Load reads them back as uint or
            // Single, so the writer and reader types must stay paired.
            serializer.Write("startRecordNumber", (double)m_startRecordNumber);
            serializer.Write("endRecordNumber", (double)m_endRecordNumber);
            serializer.Write("lastRecrodPrinted", (double)m_lastRecrodPrinted);
            serializer.Write("verticalResolution", m_verticalResolution);
            serializer.Write("horizontalResolution", m_horizontalResolution);
            serializer.Write("directorId", m_directorId);
            serializer.Write("jobNotes", m_jobNotes);
            serializer.Write("jobCounter", (double)JobCounter);
            serializer.Write("jobWidth", (double)JobWidth);
            serializer.Write("jobHeight", (double)JobHeight);
            serializer.Write("printingCodePage", (double)PrintingCodePage);
        }

        public void Load(Serializer serializer)
        {
            m_useEmbeddedDatabase = serializer.Read("useEmbeddedDatabase", false);
            m_databaseName = serializer.Read("databaseName", "");
            m_originalJobName = serializer.Read("originalJobName", "");
            m_exportedJobName = serializer.Read("exportedJobName", "");
            m_startRecordNumber = serializer.Read("startRecordNumber", (uint)0);
            m_endRecordNumber = serializer.Read("endRecordNumber", (uint)0);
            m_lastRecrodPrinted = serializer.Read("lastRecrodPrinted", (uint)0);

            // -1 marks a missing value. If only the horizontal resolution is present, both use it.
            // For example, a file with horizontal resolution 600 alone loads as 600 by 600. If
            // only the vertical resolution is present, the horizontal one falls back to 300.
            int vertRes = serializer.Read("verticalResolution", -1);
            int horzRes = serializer.Read("horizontalResolution", -1);
            if ((vertRes == -1) && (horzRes == -1))
            {
                m_verticalResolution = 300;
                m_horizontalResolution = 300;
            }
            else if ((vertRes == -1) && (horzRes != -1))
            {
                m_verticalResolution = horzRes;
                m_horizontalResolution = horzRes;
            }
            else
            {
                m_verticalResolution = vertRes;
                m_horizontalResolution = (horzRes == -1) ? 300 : horzRes;
            }

            m_directorId = serializer.Read("directorId", Guid.Empty);
            m_jobNotes = serializer.Read("jobNotes", "");
            this.JobCounter = serializer.Read("jobCounter", (uint)0);
            this.JobWidth = (Single)serializer.Read("jobWidth", -1.0);
            this.JobHeight = (Single)serializer.Read("jobHeight", -1.0);
            this.PrintingCodePage = serializer.Read("printingCodePage", (uint)0);
        }

        #endregion
    }
}
