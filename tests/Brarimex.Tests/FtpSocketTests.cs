using System;
using System.IO;
using System.Linq;
using Brarimex.FileTransfer;
using Xunit;

namespace Brarimex.Tests
{
    /// <summary>
    /// FtpSocket against the controller file service stand-in (stubs/FtpSocketServer) on loopback.
    /// </summary>
    public class FtpSocketTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "brarimex-ftp-" + Guid.NewGuid().ToString("N"));
        private readonly string m_root;
        private readonly FtpSocketServer.FileService m_service;
        private readonly FtpSocket m_ftp;

        public FtpSocketTests()
        {
            UiThread.Ensure();
            m_root = Path.Combine(m_dir, "controller");
            Directory.CreateDirectory(m_root);
            int port = UiThread.FreePort();
            m_service = new FtpSocketServer.FileService(m_root, port, false);
            UiThread.WaitForListener(port);
            m_ftp = new FtpSocket("127.0.0.1", port);
            m_ftp.Connect();
        }

        public void Dispose()
        {
            m_service.Shutdown();
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void FolderIsUploadedListedDownloadedAndDeleted()
        {
            Assert.True(m_ftp.IsConnected());
            string local = Path.Combine(m_dir, "Job1");
            Directory.CreateDirectory(local);
            byte[] big = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();   // three chunks
            File.WriteAllBytes(Path.Combine(local, "job.ijs"), big);
            File.WriteAllText(Path.Combine(local, "notes.txt"), "");

            Assert.True(m_ftp.UploadDirectory(local, @"\Jobs\Job1", true));

            FtpSocketMessages.FtpFileInfo[] listing = m_ftp.GetDirectoryListing(@"\Jobs");
            Assert.Equal(new[] { "Job1" }, listing.Where(f => f.Directory).Select(f => f.Name));
            listing = m_ftp.GetDirectoryListing(@"\Jobs\Job1");
            Assert.Equal(new[] { "job.ijs", "notes.txt" }, listing.Select(f => f.Name).OrderBy(n => n));

            string copy = Path.Combine(m_dir, "copy");
            Assert.True(m_ftp.DownloadDirectory(@"\Jobs", copy));
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(copy, "Job1", "job.ijs")));
            Assert.Equal(0, new FileInfo(Path.Combine(copy, "Job1", "notes.txt")).Length);

            Assert.False(m_ftp.IsApplicationRunning("#NETCF_AGL_BASE_", "UI", false));

            m_ftp.DeleteDirectory(@"\Jobs\Job1");
            Assert.True(UiThread.WaitFor(() => !Directory.Exists(Path.Combine(m_root, "Jobs", "Job1")), 5000));
            Assert.Empty(m_ftp.GetDirectoryListing(@"\Jobs"));
        }

        [Fact]
        public void DownloadOfAMissingFileFails()
        {
            string target = Path.Combine(m_dir, "target");
            Directory.CreateDirectory(target);
            Assert.False(m_ftp.DownloadFile(@"\Jobs\none.ijs", target));
            Assert.Empty(Directory.GetFiles(target));
            Assert.True(m_ftp.IsConnected());
        }

        [Fact]
        public void NothingListensOnAClosedPort()
        {
            FtpSocket ftp = new FtpSocket("127.0.0.1", UiThread.FreePort());
            ftp.Connect();
            Assert.False(ftp.IsConnected());
        }
    }
}
