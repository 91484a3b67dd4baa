// Stand-in for the controller's file service: the server side of
// Brarimex.FileTransfer.FtpSocketMessages that 004's GarvarenFileTransfer reaches through FtpSocket
// on TCP 8980. It serves one root folder of this machine for real (upload, download, list, create
// and delete directories); controller paths such as \Jobs\a are taken below that root. The
// application-running check answers from the --app-running switch (no controller UI is here).
//
//   mono FtpSocketServer.exe <rootFolder> [port] [--app-running]
//
// Needs a display (the event bus opens a hidden window), e.g. under xvfb-run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Brarimex.Communications;
using Brarimex.IO;
using static Brarimex.FileTransfer.FtpSocketMessages;

namespace FtpSocketServer
{
    public class FileService
    {
        private string m_root;
        private bool m_applicationRunning;
        private BrarimexSocketServer m_server;
        private Dictionary<ISocketClient, long> m_downloadOffsets = new Dictionary<ISocketClient, long>();

        public FileService(string root, int port, bool applicationRunning)
        {
            m_root = Path.GetFullPath(root);
            m_applicationRunning = applicationRunning;
            m_server = new BrarimexSocketServer(port);
            m_server.ReceivedMessage += OnReceivedMessage;
        }

        public void Shutdown()
        {
            m_server.Shutdown();
            foreach (ISocketClient client in m_server.GetConnections())
                client.Disconnect(null);
        }

        /// <summary>
        /// Controller path to a path below the root: '\' becomes '/', leading separators are dropped.
        /// The controller's file system ignores case, so each part takes the spelling of an entry
        /// that already exists.
        /// </summary>
        private string MapPath(string cePath)
        {
            string path = m_root;
            foreach (string part in cePath.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] existing = Directory.Exists(path) ? Directory.GetFileSystemEntries(path) : new string[0];
                string match = Array.Find(existing, entry => string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase));
                path = match ?? Path.Combine(path, part);
            }
            return path;
        }

        private void OnReceivedMessage(object sender, EventArgs e)
        {
            ReceivedMessageEventArgs args = (ReceivedMessageEventArgs)e;
            BrarimexSocketClient client = (BrarimexSocketClient)args.Client;
            BrarimexBinaryReader reader = args.Data == null ? null : new BrarimexBinaryReader(new MemoryStream(args.Data), false);

            switch ((FtpSocketRequest)args.CommandID)
            {
                case FtpSocketRequest.UploadFile:
                    {
                        UploadFile request = new UploadFile();
                        request.Read(reader);
                        client.SendMessage((uint)FtpSocketRequest.UploadFileResponse, Upload(request));
                        break;
                    }
                case FtpSocketRequest.DownloadFile:
                    {
                        DownloadFile request = new DownloadFile();
                        request.Read(reader);
                        client.SendMessage((uint)FtpSocketRequest.DownloadFileResponse, Download(client, request));
                        break;
                    }
                case FtpSocketRequest.CreateDirectory:
                    {
                        CreateDirectory request = new CreateDirectory();
                        request.Read(reader);
                        Directory.CreateDirectory(MapPath(request.DirectoryPath));
                        break;
                    }
                case FtpSocketRequest.DeleteDirectory:
                    {
                        DeleteDirectory request = new DeleteDirectory();
                        request.Read(reader);
                        string path = MapPath(request.DirectoryPath);
                        if (Directory.Exists(path))
                            Directory.Delete(path, true);
                        break;
                    }
                case FtpSocketRequest.ListDirectoryDetails:
                    {
                        ListDirectoryDetails request = new ListDirectoryDetails();
                        request.Read(reader);
                        client.SendMessage((uint)FtpSocketRequest.ListDirectoryDetailsResponse, List(request.DirectoryPath));
                        break;
                    }
                case FtpSocketRequest.ApplicationRunning:
                    {
                        ApplicationRunning request = new ApplicationRunning();
                        request.Read(reader);
                        ApplicationRunningResponse response = new ApplicationRunningResponse();
                        response.ClassName = request.ClassName;
                        response.WindowName = request.WindowName;
                        response.Running = m_applicationRunning;
                        client.SendMessage((uint)FtpSocketRequest.ApplicationRunningResponse, response);
                        break;
                    }
                default:
                    // DownloadDirectory and DeleteFile are only acknowledged.
                    break;
            }
        }

        private UploadFileResponse Upload(UploadFile request)
        {
            UploadFileResponse response = new UploadFileResponse();
            try
            {
                string path = MapPath(request.DestPath);
                if (request.BeginOfFile)
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream file = new FileStream(path, request.BeginOfFile ? FileMode.Create : FileMode.Append, FileAccess.Write))
                {
                    file.Write(request.Data, 0, request.DataLength);
                }
                response.BytesWritten = request.DataLength;
                response.ErrorCode = (int)ErrorCodes.NoError;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Upload of {0} failed: {1}", request.DestPath, ex.Message);
                response.ErrorCode = (int)ErrorCodes.FileDoesNotExists;
            }
            return response;
        }

        private DownloadFileResponse Download(ISocketClient client, DownloadFile request)
        {
            DownloadFileResponse response = new DownloadFileResponse();
            response.EndOfFile = true;
            response.Data = new byte[0];

            string path = MapPath(request.SrcFile);
            if (!File.Exists(path))
                return response;

            long offset;
            lock (m_downloadOffsets)
            {
                if (request.BeginOfFile || !m_downloadOffsets.TryGetValue(client, out offset))
                    offset = 0;
            }

            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] buffer = new byte[MAX_FILE_TX_BUFFER_SIZE];
                file.Position = offset;
                int read = file.Read(buffer, 0, buffer.Length);
                offset += read;

                response.FilePath = request.SrcFile;
                response.TotalLength = file.Length;
                response.EndOfFile = offset >= file.Length;
                response.DataLength = read;
                response.Data = new byte[read];
                Array.Copy(buffer, response.Data, read);
            }

            lock (m_downloadOffsets)
            {
                m_downloadOffsets[client] = offset;
            }
            return response;
        }

        private DirectoryListing List(string cePath)
        {
            DirectoryListing listing = new DirectoryListing();
            listing.DirPath = cePath;
            string path = MapPath(cePath);
            if (Directory.Exists(path))
            {
                foreach (string dir in Directory.GetDirectories(path))
                    listing.Files.Add(new FtpFileInfo() { Directory = true, Name = Path.GetFileName(dir) });
                foreach (string file in Directory.GetFiles(path))
                    listing.Files.Add(new FtpFileInfo() { Directory = false, Name = Path.GetFileName(file) });
            }
            return listing;
        }

        /// <summary>
        /// ListDirectoryDetailsResponse on the wire (its file list is internal to Brarimex):
        /// path, Int32 count, then each FtpFileInfo.
        /// </summary>
        private class DirectoryListing : IBinaryReadWrite
        {
            public string DirPath = "";
            public List<FtpFileInfo> Files = new List<FtpFileInfo>();

            public void Read(BrarimexBinaryReader reader)
            {
                throw new NotSupportedException();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(DirPath);
                writer.Write(Files.Count);
                foreach (FtpFileInfo info in Files)
                    info.Write(writer);
            }
        }
    }

    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            List<string> positional = new List<string>();
            bool applicationRunning = false;
            foreach (string arg in args)
            {
                if (arg == "--app-running")
                    applicationRunning = true;
                else
                    positional.Add(arg);
            }
            if (positional.Count < 1)
            {
                Console.Error.WriteLine("usage: FtpSocketServer.exe <rootFolder> [port] [--app-running]");
                return 1;
            }
            int port = positional.Count > 1 ? int.Parse(positional[1]) : FPT_SOCKET_PORT;

            // The server registers with the event bus here, so the bus's hidden window belongs to
            // this thread, which runs the message loop below.
            FileService service = new FileService(positional[0], port, applicationRunning);
            Console.WriteLine("Controller file service stand-in: serving {0} on port {1}", Path.GetFullPath(positional[0]), port);
            Application.Run();
            service.Shutdown();
            return 0;
        }
    }
}
