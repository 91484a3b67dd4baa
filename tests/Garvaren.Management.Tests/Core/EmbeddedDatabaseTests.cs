/*
 * Tests the embedded database path of GarvarenManager against real files in the environment's
 * databases and jobs folders. A code file is written in the database editor's format, a definition
 * is saved over it and verified, and its records are read back by offset through DelimitedFile.
 * Another test checks that a UTF-8 byte order mark before the first record does not shift the
 * records. The export test sends a job with two reserved records to a temporary USB folder. It
 * then checks the definition's remaining count, that verification fails once every record is used,
 * and the byte layout of the exported extract.
 */
using System;
using System.IO;
using System.Text;
using Garvaren.Management;
using Garvaren.Management.RecordSource;
using Garvaren.Management.UI;
using Garvaren.Variables;
using LorneZo.Jobs;
using Garvaren.Management.Tests.UI;
using Xunit;

namespace Garvaren.Management.Tests.Core
{
    public class EmbeddedDatabaseTests
    {
        /// <summary>
        /// Reading ManagementHost.Environment runs ManagementHost's static constructor, which
        /// points the exe config at the tests' file and builds the environment.
        /// </summary>
        private readonly GarvarenEnvironment m_environment = ManagementHost.Environment;
        private readonly GarvarenManager m_manager = new GarvarenManager();

        // The database editor's output: one 20-digit code per CR LF line, here 7, 14, 21, ...
        private string WriteCodes(string name, int count)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 1; i <= count; i++)
                text.AppendFormat("{0:D20}\r\n", 7 * i);
            string file = m_environment.DatabasesPath + name + ".csv";
            File.WriteAllText(file, text.ToString());
            return file;
        }

        [Fact]
        public void SavedDefinitionVerifiesAndItsRecordsRead()
        {
            string codes = WriteCodes("test_codes", 5);
            string definitionName = "test_codes" + m_environment.DatabaseDefinitionFileExt;
            using (ModalBoxCloser boxes = new ModalBoxCloser())
            {
                // ModalBoxCloser closes any message box the save or the verify raises; an empty
                // Messages list shows that none opened.
                Assert.True(m_manager.SaveEmbeddedDefinitionFile(m_environment.DatabasesPath + definitionName, codes, "", "codes", 5));
                Assert.True(m_manager.VerifyEmbeddedDatabase(definitionName));
                Assert.Empty(boxes.Messages);
            }

            EmbeddedDbDefinition definition = new EmbeddedDbDefinition();
            Assert.True(definition.Load(m_environment.DatabasesPath + definitionName));
            RecordSourceSchema schema = new RecordSourceSchema();
            schema.FieldDelimiter = FieldDelimiter.Comma;
            schema.RecordDelimiter = RecordDelimiter.CrLf;
            schema.RecordSourceType = RecordSourceTypes.RecordSourceTypeDelimited;
            // The definition names the code file in OriginalDatabaseName, so parsing it must find
            // the five lines written above.
            DelimitedFile records = new DelimitedFile(definition.OriginalDatabaseName, schema);
            // Offsets are built before GetRecord is used. Records count from 1, so record 3 is 7 *
            // 3 = 21, returned with its CR LF.
            Assert.True(records.ParseRecordsToGenerateOffsets());
            Assert.Equal(5, records.RecordCount);
            Assert.Equal("00000000000000000021\r\n", records.GetRecord(3));
            File.Delete(codes);
            File.Delete(m_environment.DatabasesPath + definitionName);
        }

        [Fact]
        public void RecordsAfterAByteOrderMarkRead()
        {
            string codes = WriteCodes("test_marked", 3);
            // Rewriting with Encoding.UTF8 puts its three-byte byte order mark in front. Record 2
            // must still read as 14, not shifted by those bytes.
            File.WriteAllText(codes, File.ReadAllText(codes), Encoding.UTF8);
            RecordSourceSchema schema = new RecordSourceSchema();
            schema.FieldDelimiter = FieldDelimiter.Comma;
            schema.RecordDelimiter = RecordDelimiter.CrLf;
            schema.RecordSourceType = RecordSourceTypes.RecordSourceTypeDelimited;
            DelimitedFile records = new DelimitedFile(codes, schema);
            Assert.True(records.ParseRecordsToGenerateOffsets());
            Assert.Equal("00000000000000000014\r\n", records.GetRecord(2));
            File.Delete(codes);
        }

        [Fact]
        public void ExportReservesRecordsAndTheRestStayAvailable()
        {
            string codes = WriteCodes("test_lot", 5);
            string database = "test_lot" + m_environment.DatabaseDefinitionFileExt;
            m_manager.SaveEmbeddedDefinitionFile(m_environment.DatabasesPath + database, codes, "", "lot", 5);
            EmbeddedDbDefinition definition = new EmbeddedDbDefinition();
            definition.Load(m_environment.DatabasesPath + database);

            string job = "test_lotjob";
            string jobFolder = m_environment.JobsPath + job;
            Directory.CreateDirectory(jobFolder);
            // A minimal job file plus a properties file marking the job as using this embedded
            // database make up the job folder the export reads.
            File.WriteAllText(jobFolder + "\\" + job + ".ijs", "<job/>");
            JobProperties properties = new JobProperties();
            properties.UseEmbeddedDatabase = true;
            properties.DatabaseName = database;
            properties.Save(jobFolder + m_environment.JobPropertiesFileName);
            string usbDrive = ManagementHost.NewFolder("test_usb");
            // What Initialize sets up for an export.
            GarvarenFileTransfer.CreateInstance();
            VariableManager.CreateInstance();
            // Job name, underscore, then LastExportedJobSuffix as at least four lowercase hex
            // digits; a suffix of 26 would give test_lotjob_001a.
            string exportedJob = String.Format("{0}_{1:x4}", job, VariableManager.LastExportedJobSuffix);

            using (ModalBoxCloser boxes = new ModalBoxCloser())
            {
                // The final 2 is the count of records the export takes, matching the reservation
                // made below.
                Assert.True(m_manager.ExportJobWithDatabase("", new LocationInformation(usbDrive, false, true, false), job, database, definition, 2));
                // The setup view's reservation once the export succeeded.
                definition.LastRecordUsed += 2;
                definition.Save();
                Assert.True(m_manager.VerifyEmbeddedDatabase(database));
                Assert.Empty(boxes.Messages);

                definition.Load(m_environment.DatabasesPath + database);
                // Five records less the two reserved leaves 3. Using those too leaves none, so
                // verification fails and reports it in exactly one message box.
                Assert.Equal(3, definition.AvailableRecords);
                definition.LastRecordUsed += 3;
                definition.Save();
                Assert.False(m_manager.VerifyEmbeddedDatabase(database));
                Assert.Single(boxes.Messages);
            }

            // The exported job carries the two reserved records: NUL, then SOH code CR LF FF each.
            byte[] extract = File.ReadAllBytes(usbDrive + m_environment.USBJobsPath + exportedJob + "\\test_lot.ijdb");
            // One leading NUL plus 24 bytes per record (SOH, 20 digits, CR, LF, FF). The first
            // code therefore starts at offset 2 and the second at 1 + 24 + 1 = 26.
            Assert.Equal(1 + 2 * 24, extract.Length);
            Assert.Equal("00000000000000000007", Encoding.ASCII.GetString(extract, 2, 20));
            Assert.Equal("00000000000000000014", Encoding.ASCII.GetString(extract, 26, 20));
            Directory.Delete(usbDrive, true);
            Directory.Delete(jobFolder, true);
            File.Delete(codes);
            File.Delete(m_environment.DatabasesPath + database);
        }
    }
}
