namespace Brarimex.FileTransfer
{
    using System;
    using System.IO;
    using Brarimex.Communications;
    using Brarimex.IO;
    using static Brarimex.FileTransfer.FtpSocketMessages;

    /// <summary>
    /// Client of the controller's file service (FtpSocketMessages over the framed socket). One
    /// request is outstanding at a time and each reply is awaited for RESPONSE_TIMEOUT.
    /// Remote paths are controller paths joined with '\'.
    /// </summary>
    public class FtpSocket
    {
        private const int RESPONSE_TIMEOUT = 10 * 1000;

        private BrarimexSocketClient m_client;
        private object m_requestLock = new object();

        public FtpSocket(string ipAddress, int port)
        {
            m_client = new BrarimexSocketClient(ipAddress, port);
        }

        /// <summary>
        /// One connection attempt of two seconds; check IsConnected afterwards.
        /// </summary>
        public void Connect()
        {
            m_client.Connect();
        }

        /// <summary>
        /// Connected and the reader still running (a dropped connection ends the reader).
        /// </summary>
        public bool IsConnected()
        {
            return m_client.IsConnected() && m_client.ReaderAlive;
        }

        #region Files
        /// <summary>
        /// Sends the file in chunks of at most MAX_FILE_TX_BUFFER_SIZE bytes, each acknowledged by
        /// an UploadFileResponse.
        /// </summary>
        public bool UploadFile(string localFile, string remotePath)
        {
            using (FileStream file = new FileStream(localFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long totalLength = file.Length;
                byte[] buffer = new byte[MAX_FILE_TX_BUFFER_SIZE];
                bool beginOfFile = true;
                bool endOfFile = false;

                while (!endOfFile)
                {
                    int read = file.Read(buffer, 0, buffer.Length);
                    endOfFile = file.Position >= totalLength;

                    UploadFile chunk = new UploadFile();
                    chunk.DestPath = remotePath;
                    chunk.TotalLength = totalLength;
                    chunk.BeginOfFile = beginOfFile;
                    chunk.EndOfFile = endOfFile;
                    chunk.DataLength = read;
                    chunk.Data = new byte[read];
                    Array.Copy(buffer, chunk.Data, read);

                    byte[] data = Request(FtpSocketRequest.UploadFile, chunk, FtpSocketRequest.UploadFileResponse);
                    if (data == null)
                        return false;

                    UploadFileResponse response = new UploadFileResponse();
                    response.Read(CreateReader(data));
                    if (response.ErrorCode != (int)ErrorCodes.NoError)
                        return false;

                    beginOfFile = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fetches the remote file chunk by chunk into localDir, under the remote file's name.
        /// A missing remote file (empty FilePath) or a missing reply gives false.
        /// </summary>
        public bool DownloadFile(string remoteFile, string localDir)
        {
            int nameStart = Math.Max(remoteFile.LastIndexOf('\\'), remoteFile.LastIndexOf('/')) + 1;
            string localFile = JoinLocal(localDir, remoteFile.Substring(nameStart));

            FileStream file = null;
            try
            {
                DownloadFile request = new DownloadFile();
                request.SrcFile = remoteFile;
                request.BeginOfFile = true;

                while (true)
                {
                    byte[] data = Request(FtpSocketRequest.DownloadFile, request, FtpSocketRequest.DownloadFileResponse);
                    if (data == null)
                        return false;

                    DownloadFileResponse response = new DownloadFileResponse();
                    response.Read(CreateReader(data));
                    if (string.IsNullOrEmpty(response.FilePath))
                        return false;

                    if (file == null)
                        file = new FileStream(localFile, FileMode.Create, FileAccess.Write);
                    file.Write(response.Data, 0, response.DataLength);

                    if (response.EndOfFile)
                        return true;

                    request.BeginOfFile = false;
                }
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }
        #endregion

        #region Directories
        /// <summary>
        /// Entries of a remote directory; empty when no reply comes.
        /// </summary>
        public FtpFileInfo[] GetDirectoryListing(string remoteDir)
        {
            ListDirectoryDetails request = new ListDirectoryDetails();
            request.DirectoryPath = remoteDir;

            byte[] data = Request(FtpSocketRequest.ListDirectoryDetails, request, FtpSocketRequest.ListDirectoryDetailsResponse);
            if (data == null)
                return new FtpFileInfo[0];

            ListDirectoryDetailsResponse response = new ListDirectoryDetailsResponse();
            response.Read(CreateReader(data));
            return response.Files.ToArray();
        }

        /// <summary>
        /// Copies a remote directory and everything below it into localDir.
        /// </summary>
        public bool DownloadDirectory(string remoteDir, string localDir)
        {
            Directory.CreateDirectory(localDir);

            bool success = true;
            foreach (FtpFileInfo info in GetDirectoryListing(remoteDir))
            {
                string remotePath = JoinRemote(remoteDir, info.Name);
                if (info.Directory)
                    success = DownloadDirectory(remotePath, JoinLocal(localDir, info.Name)) && success;
                else
                    success = DownloadFile(remotePath, localDir) && success;
            }
            return success;
        }

        /// <summary>
        /// Uploads the files directly in localDir (not its subdirectories) to remoteDir.
        /// </summary>
        public bool UploadDirectory(string localDir, string remoteDir, bool createDestDir)
        {
            if (createDestDir)
            {
                CreateDirectory request = new CreateDirectory();
                request.DirectoryPath = remoteDir;
                m_client.SendMessage((uint)FtpSocketRequest.CreateDirectory, request);
            }

            foreach (string file in Directory.GetFiles(localDir))
            {
                if (!UploadFile(file, JoinRemote(remoteDir, Path.GetFileName(file))))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes a remote directory and its contents. No reply is awaited.
        /// </summary>
        public void DeleteDirectory(string remoteDir)
        {
            DeleteDirectory request = new DeleteDirectory();
            request.DirectoryPath = remoteDir;
            m_client.SendMessage((uint)FtpSocketRequest.DeleteDirectory, request);
        }
        #endregion

        /// <summary>
        /// Asks the controller whether a window of the given class and name is open.
        /// </summary>
        public bool IsApplicationRunning(string className, string windowName, bool closeIfRunning)
        {
            ApplicationRunning request = new ApplicationRunning(className, windowName, closeIfRunning);

            byte[] data = Request(FtpSocketRequest.ApplicationRunning, request, FtpSocketRequest.ApplicationRunningResponse);
            if (data == null)
                throw new TimeoutException("No reply to the application running request");

            ApplicationRunningResponse response = new ApplicationRunningResponse();
            response.Read(CreateReader(data));
            return response.Running;
        }

        #region Helpers
        private byte[] Request(FtpSocketRequest request, IBinaryReadWrite message, FtpSocketRequest response)
        {
            byte[] data = null;
            lock (m_requestLock)
            {
                if (!m_client.SendMessageAndGetResponse((uint)request, message, (uint)response, RESPONSE_TIMEOUT, ref data))
                    return null;
            }
            return data;
        }

        // Received data keeps the frame's trailing ETX, so it is read field by field.
        private static BrarimexBinaryReader CreateReader(byte[] data)
        {
            return new BrarimexBinaryReader(new MemoryStream(data), false);
        }

        private static string JoinRemote(string dir, string name)
        {
            if (dir.EndsWith("\\") || dir.EndsWith("/"))
                return dir + name;
            return dir + "\\" + name;
        }

        private static string JoinLocal(string dir, string name)
        {
            if (dir.EndsWith("\\") || dir.EndsWith("/"))
                return dir + name;
            return dir + Path.DirectorySeparatorChar + name;
        }
        #endregion
    }
}
