/*
 * Keeps a line's finished jobs in memory and stores them in a file through Brarimex's Serializer,
 * under the section "tips.ui.productionLog". AddRecord and Clear lock the list. Load and Save do
 * not lock it, and ProductionRecords hands out the list itself, so every caller shares one list.
 * If Load hits an XmlException or IOException, it passes the file to TryToSaveInvalidFile; other
 * exceptions reach the caller. Save logs any failure instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace LorneZo.Utilities
{
    /// <summary>
    /// Finished jobs of a line, in the order they ended; read and written like OperationsLog.
    /// </summary>
    public class ProductionLog
    {
        private List<ProductionRecord> m_productionRecords = new List<ProductionRecord>();
        /// <summary>
        /// Returns the live list, not a copy; AddRecord and Clear lock on this same object.
        /// </summary>
        public List<ProductionRecord> ProductionRecords { get { return m_productionRecords; } }

        public ProductionRecord AddRecord(string jobName, uint pagesPrinted, DateTime startTime, DateTime stopTime, string stopReason, string userId)
        {
            ProductionRecord record = new ProductionRecord(jobName, pagesPrinted, startTime, stopTime, stopReason, userId);
            lock (m_productionRecords)
            {
                m_productionRecords.Add(record);
            }
            return record;
        }

        public void Clear()
        {
            lock (m_productionRecords)
            {
                m_productionRecords.Clear();
            }
        }

        /// <summary>
        /// A missing file leaves the log as it is.
        /// </summary>
        public void Load(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
                return;

            try
            {
                Brarimex.Utilities.Serializer serializer = new Brarimex.Utilities.Serializer(filePath, "tips.ui.productionLog", false);
                System.Collections.ArrayList records = serializer.ReadCollection("productionRecords", "productionRecord", typeof(ProductionRecord));

                // The list is cleared only after ReadCollection has returned, so a file that fails
                // to read leaves the earlier records in place.
                m_productionRecords.Clear();
                foreach (ProductionRecord productionRecord in records)
                    m_productionRecords.Add(productionRecord);
            }
            catch (System.Xml.XmlException e)
            {
                Miscellaneous.TryToSaveInvalidFile(filePath, e, "ProductionLog");
            }
            catch (System.IO.IOException e)
            {
                Miscellaneous.TryToSaveInvalidFile(filePath, e, "ProductionLog");
            }
        }

        public void Save(string filePath)
        {
            try
            {
                // For a new file the folder is created first. A bare file name has an empty folder
                // name, which CreateDirectory rejects; the catch below logs that, and nothing is
                // written.
                if (!System.IO.File.Exists(filePath))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
                }

                Brarimex.Utilities.Serializer serializer = new Brarimex.Utilities.Serializer(filePath, "tips.ui.productionLog", true);
                serializer.BeginSection("productionRecords");
                foreach (ProductionRecord productionRecord in m_productionRecords)
                {
                    productionRecord.Save(serializer);
                }
                serializer.EndSection();
                serializer.Save();
            }
            catch (System.Exception e)
            {
                Brarimex.Utilities.Logger.AddLog(e, "ProductionLog", "Unable to save {0}", new object[] { filePath });
            }
        }
    }
}
