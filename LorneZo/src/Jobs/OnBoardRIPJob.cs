using System;
using System.Text;
using System.Diagnostics;
using System.IO;

using Garvaren.Interface;
using Garvaren.Variables;
using LorneZo.Hardware;
using LorneZo.Properties;

namespace LorneZo.Jobs
{
    /// <summary>
    /// Holds one engine's .ijs file in memory as raw bytes.
    /// </summary>
    public class OnBoardRIPJob
    {
        private string m_jobFullPath;
        private string m_jobName;
        private byte[] m_jobData;

        public OnBoardRIPJob(string jobFullPath)
        {
            this.m_jobFullPath = jobFullPath;
            int ndxSlash  = m_jobFullPath.LastIndexOf('\\');
            int ndxPeriod = m_jobFullPath.LastIndexOf('.');
            // The name is the text between the last backslash and the last dot, for example
            // "C:\J\Job1_2.ijs" gives "Job1_2". The path must contain a dot after the last
            // backslash, or Substring throws.
            this.m_jobName = m_jobFullPath.Substring(ndxSlash + 1, ndxPeriod - ndxSlash - 1);
        }

        /// <summary>
        /// Gets / Sets the m_jobFullPath associated with this object.
        /// </summary>
        public string JobFullPath { get { return m_jobFullPath; } set { m_jobFullPath = value; } }

        /// <summary>
        /// Gets / Sets the m_jobName associated with this object.
        /// </summary>
        public string JobName { get { return m_jobName; } set { m_jobName = value; } }

        /// <summary>
        /// Gets the m_jobData associated with this object.
        /// </summary>
        public byte[] JobData { get { return m_jobData; } }

        /// <summary>
        /// For OnBoardRIP jobs, it has a job schema embedded in the first 4 bytes.
        /// This is extracted here on behalf of the LineJob.JobSchema property.
        /// </summary>
        public int JobSchema { get; private set; }

        /// <summary>
        /// This function will load this OnBoardRIP type job as a byte array associated with this
        /// jobName.
        /// </summary>
        public void Load()
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(m_jobFullPath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            // If the open fails, m_jobData stays null and the ToInt32 call below throws, which
            // LoadJob reports as a load error.
            if (fs != null)
            {
                BinaryReader br = new BinaryReader(fs);
                m_jobData = br.ReadBytes((int)fs.Length);
                br.Close();
            }

            JobSchema = BitConverter.ToInt32(m_jobData, 0);
            // The first 4 bytes are stored big-endian.
            JobSchema = System.Net.IPAddress.NetworkToHostOrder((Int32)JobSchema);
        }

        /// <summary>
        /// This function limit the number of pages that the director may deliver a
        /// finite RIP job.
        /// </summary>
        /// <param name="pagesToPrintLimit">The limit on number of pages to print.</param>
        public bool UpdatePagesToPrintLimit(int pagesToPrintLimit)
        {
            bool result = false;

            // Got our jobData previously using OnBoardRIPJob.Load()
            if ((m_jobData != null) && (m_jobData.Length >= 87 + 4))
            {
                // Need to convert the number to network byte order as big endian
                byte[] pagesValue = BitConverter.GetBytes(
                    System.Net.IPAddress.HostToNetworkOrder(pagesToPrintLimit));
                int offset = 87;
                // write 4-byte number after the tag.
                for (int idx = 0; idx < pagesValue.Length; ++idx)
                {
                    m_jobData[offset + idx] = pagesValue[idx];
                }
                result = true;
            }
            return result;
        }
    }
}
