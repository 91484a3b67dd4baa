/*
 * Tests round trips of job folders and controller backups through GarvarenFileTransfer against a
 * local FtpSocketServer.FileService on 127.0.0.1. ControllerFileService is an xunit class fixture:
 * it is built once for all tests of FileTransferTests and opens the file service over a fresh temp
 * folder. It also creates the GarvarenFileTransfer instance before any test reads
 * GarvarenFileTransfer.Current, and after the last test it shuts the service down and deletes the
 * folder. Each transfer test writes a job into the environment's JobsPath, sends it to the
 * controller, deletes the local copy, brings it back and compares the files, while ModalBoxCloser
 * collects any message boxes shown meanwhile.
 */
using System;
using System.IO;
using System.Linq;
using Brarimex.FileTransfer;
using Garvaren.Management;
using Garvaren.Management.Tests.UI;
using Xunit;

namespace Garvaren.Management.Tests.Core
{
    /// <summary>
    /// The controller file service stand-in serving a temp folder on 127.0.0.1 and the port
    /// GarvarenFileTransfer always uses.
    /// </summary>
    public sealed class ControllerFileService : IDisposable
    {
        /// <summary>
        /// Root ends in a separator, as NewFolder makes it, so file names are appended to it
        /// directly.
        /// </summary>
        public readonly string Root = ManagementHost.NewFolder("test_controller");
        private readonly FtpSocketServer.FileService m_service;

        public ControllerFileService()
        {
            m_service = new FtpSocketServer.FileService(Root, FtpSocketMessages.FPT_SOCKET_PORT, false);
            // Every test reads GarvarenFileTransfer.Current, so the instance is created here, once
            // for the test class.
            GarvarenFileTransfer.CreateInstance();
        }

        public void Dispose()
        {
            // The service is shut down before its folder is deleted.
            m_service.Shutdown();
            Directory.Delete(Root, true);
        }
    }

    public class FileTransferTests : IClassFixture<ControllerFileService>
    {
        private const string Controller = "127.0.0.1";
        /// <summary>
        /// These bytes are compared exactly after the round trip, so any byte changed on the way,
        /// including the 0 and 255, shows up as a mismatch.
        /// </summary>
        private static readonly byte[] Logo = { 66, 77, 0, 1, 2, 3, 255 };
        private readonly ControllerFileService m_controller;
        private readonly GarvarenEnvironment m_environment = ManagementHost.Environment;

        public FileTransferTests(ControllerFileService controller)
        {
            m_controller = controller;
        }

        /// <summary>
        /// The job folder is laid out as &lt;JobsPath&gt;&lt;name&gt;\&lt;name&gt;.ijs holding
        /// "&lt;job/&gt;" plus Images\logo.bmp holding Logo, and it is returned without a trailing
        /// separator.
        /// </summary>
        private string WriteJob(string name)
        {
            string folder = m_environment.JobsPath + name;
            Directory.CreateDirectory(folder + "\\Images");
            File.WriteAllText(folder + "\\" + name + ".ijs", "<job/>");
            File.WriteAllBytes(folder + "\\Images\\logo.bmp", Logo);
            return folder;
        }

        [Fact]
        public void FtpUploadThatCannotReachItsServerFails()
        {
            string file = Path.GetTempFileName();
            try
            {
                // Nothing listens on port 1 of this machine.
                Ftp ftp = new Ftp("ftp://127.0.0.1:1/", "user", "password");
                // ThrowsAny accepts any exception type; only that the upload fails is checked.
                Assert.ThrowsAny<Exception>(() => ftp.UploadFile("ftp://127.0.0.1:1/Jobs", file, false));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// This checks the same two files WriteJob wrote, byte for byte for the bitmap.
        /// </summary>
        private void AssertJob(string folder, string name)
        {
            Assert.Equal("<job/>", File.ReadAllText(folder + "\\" + name + ".ijs"));
            Assert.Equal(Logo, File.ReadAllBytes(folder + "\\Images\\logo.bmp"));
        }

        [Fact]
        public void ExportedJobFolderComesBackOnImport()
        {
            string job = "test_transfer";
            string folder = WriteJob(job);
            using (ModalBoxCloser boxes = new ModalBoxCloser())
            {
                // The local folder is deleted after the export, so only the import can bring the
                // files back.
                Assert.True(GarvarenFileTransfer.Current.ExportJob(Controller, job));
                Directory.Delete(folder, true);
                Assert.True(GarvarenFileTransfer.Current.ImportJob(Controller, job));
                // An empty list means neither transfer showed a message box.
                Assert.Empty(boxes.Messages);
            }
            AssertJob(folder, job);
            // The job's sub-folder is made on the controller, not below this program's working folder.
            Assert.Empty(Directory.GetFileSystemEntries(Environment.CurrentDirectory, "inc.jet*"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BackupZipRestoresTheController()
        {
            string job = "test_backup";
            string folder = WriteJob(job);
            string configurations = ManagementHost.NewFolder("test_configurations");
            File.WriteAllText(configurations + "Line1.xml", "<line/>");
            Guid controllerId = Guid.NewGuid();
            using (ModalBoxCloser boxes = new ModalBoxCloser())
            {
                // The job and a configuration folder are put on the controller first, so the
                // backup has both to hold.
                Assert.True(GarvarenFileTransfer.Current.ExportJob(Controller, job));
                Assert.True(GarvarenFileTransfer.Current.UploadDirectory(Controller, configurations, m_environment.CeUIConfigurationsPath, true));

                GarvarenFileTransfer.Current.BackupCE(Controller, "test", controllerId);
                // Single fails if no zip or more than one matches "test_*_<controllerId>.zip"; the
                // fresh Guid ties the file to this test's backup.
                string zip = Directory.GetFiles(m_environment.BackupPath, "test_*_" + controllerId + ".zip").Single();

                // The controller loses everything, then gets it back from the zip.
                Directory.Delete(m_controller.Root, true);
                Directory.CreateDirectory(m_controller.Root);
                // "Line1" matches the Line1.xml written to the configurations folder above.
                GarvarenFileTransfer.Current.RestoreCE(Controller, zip, DateTime.Now, "Line1", true, true, true);
                File.Delete(zip);

                // The local copies are removed, so the import and download that follow can only
                // succeed from the restored controller.
                Directory.Delete(folder, true);
                Directory.Delete(configurations, true);
                Assert.True(GarvarenFileTransfer.Current.ImportJob(Controller, job));
                Assert.True(GarvarenFileTransfer.Current.DownloadDirectory(Controller, m_environment.CeUIConfigurationsPath, configurations));
                Assert.Empty(boxes.Messages);
            }
            // The checks run after the using block, once the boxes have been collected.
            AssertJob(folder, job);
            Assert.Equal("<line/>", File.ReadAllText(configurations + "Line1.xml"));
            Directory.Delete(folder, true);
            Directory.Delete(configurations, true);
        }
    }
}
