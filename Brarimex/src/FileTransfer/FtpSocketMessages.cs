/*
 * Defines the message bodies sent over a socket to upload and download files, create, delete and
 * list directories, and check whether an application is running. Each nested class implements
 * IBinaryReadWrite: Write emits its fields through BrarimexBinaryWriter, and Read takes them back
 * in exactly the same order through BrarimexBinaryReader, so the two methods of a class must be
 * changed together. Requests pair with responses, such as UploadFile with UploadFileResponse and
 * DownloadFile with DownloadFileResponse. The FtpSocketRequest values name each kind of message,
 * and MAX_FILE_TX_BUFFER_SIZE caps every chunk of file data that Read accepts.
 */
namespace Brarimex.FileTransfer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Brarimex.IO;

    /// <summary>
    /// Socket messages for FTP client / server
    /// </summary>
    public class FtpSocketMessages
    {
        #region Constants
        /// <summary>
        /// Largest DataLength that UploadFile.Read and DownloadFileResponse.Read accept: a chunk of
        /// 8192 bytes passes, but 8193 throws InvalidDataException. Neither Write method checks
        /// this limit, so senders must keep each chunk within it.
        /// </summary>
        public const int MAX_FILE_TX_BUFFER_SIZE = 8192;
        public const int FPT_SOCKET_PORT = 8980;
        #endregion Constants

        #region Structures
        /// <summary>
        /// Used to send file data to client
        /// </summary>
        public class UploadFile : IBinaryReadWrite
        {
            private string m_destPath;
            /// <summary>
            /// Held as a long but carried as a 32-bit unsigned value, so it only round-trips for
            /// values in 0..4294967295.
            /// </summary>
            private long m_totalLength;
            private bool m_beginOfFile;
            private bool m_endOfFile;
            /// <summary>
            /// Number of raw bytes that follow on the wire. It must equal Data.Length when writing,
            /// because Write sends Data whole with no length prefix of its own.
            /// </summary>
            private int m_dataLength;
            private byte[] m_data;

            public string DestPath
            {
                get { return m_destPath; }
                set { m_destPath = value; }
            }

            public long TotalLength
            {
                get { return m_totalLength; }
                set { m_totalLength = value;  }
            }

            public bool BeginOfFile
            {
                get { return m_beginOfFile; }
                set { m_beginOfFile = value; }
            }

            public bool EndOfFile
            {
                get { return m_endOfFile; }
                set { m_endOfFile = value; }
            }

            public int DataLength
            {
                get { return m_dataLength; }
                set { m_dataLength = value; }
            }

            public byte[] Data
            {
                get { return m_data; }
                set { m_data = value; }
            }


            /// <summary>
            /// Data starts as null, so Data must be assigned before Write is called.
            /// BinaryWriter.Write throws ArgumentNullException on a null array, and this class has
            /// no null guard, unlike DownloadFileResponse.
            /// </summary>
            public UploadFile()
            {
                m_destPath = "";
                m_totalLength = 0;
                m_beginOfFile = false;
                m_endOfFile = false;
                m_dataLength = 0;
                m_data = null;
            }


            /// <summary>
            /// The wire layout is a length-prefixed string, then uint, bool, bool, int and raw
            /// bytes. Each bool takes one byte, and the int and uint are byte-swapped only if the
            /// reader has EnableNetworkToHost set to match the writer.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                m_destPath = reader.ReadString();
                // Read as unsigned and widened, so the stored value is never negative.
                m_totalLength = reader.ReadUInt32();
                m_beginOfFile = reader.ReadBoolean();
                m_endOfFile = reader.ReadBoolean();
                m_dataLength = reader.ReadInt32();
                // Checked before any bytes are read, so a corrupt or hostile length, such as -1 or
                // 100000, stops the read here instead of sizing the read from it.
                if (m_dataLength < 0 || m_dataLength > MAX_FILE_TX_BUFFER_SIZE)
                    throw new InvalidDataException("Invalid data length: " + m_dataLength);
                // BinaryReader.ReadBytes returns fewer bytes than requested if the stream ends
                // early, so Data.Length can be smaller than DataLength.
                m_data = reader.ReadBytes(m_dataLength);

            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_destPath);
                // The cast keeps only the low 32 bits of TotalLength. For example, 5000000000 is
                // sent as 705032704.
                writer.Write((uint)m_totalLength);
                writer.Write(m_beginOfFile);
                writer.Write(m_endOfFile);
                writer.Write(m_dataLength);
                // No length prefix is written here, because DataLength was already written just
                // before and Read uses it to know how many bytes to take.
                writer.Write(m_data, false);
            }
        }

        public class UploadFileResponse : IBinaryReadWrite
        {
            private int m_bytesWritten;
            private int m_errorCode;


            public int BytesWritten
            {
                get { return m_bytesWritten; }
                set { m_bytesWritten = value; }
            }

            public int ErrorCode
            {
                get { return m_errorCode; }
                set { m_errorCode = value; }
            }

            public UploadFileResponse()
            {
                m_bytesWritten = 0;
                m_errorCode = 0;
            }

            /// <summary>
            /// The layout is two ints, BytesWritten then ErrorCode, each byte-swapped when the
            /// stream's byte-order flag is on.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                m_bytesWritten = reader.ReadInt32();
                m_errorCode = reader.ReadInt32();

            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_bytesWritten);
                writer.Write(m_errorCode);
            }
        }

        /// <summary>
        /// Delete a directory on the client
        /// </summary>
        public class DeleteDirectory : IBinaryReadWrite
        {
            /// <summary>
            /// This class has no constructor, so this field is null until it is set or read.
            /// Writing a null string through BinaryWriter throws, so DirectoryPath must be assigned
            /// before Write.
            /// </summary>
            private string m_directoryPath;

            public string DirectoryPath
            {
                get { return m_directoryPath; }
                set { m_directoryPath = value; }
            }


            public void Read(BrarimexBinaryReader reader)
            {
                m_directoryPath = reader.ReadString();
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_directoryPath);
            }
        }

        /// <summary>
        /// Create a directory on the client
        /// </summary>
        public class CreateDirectory : IBinaryReadWrite
        {
            /// <summary>
            /// This class has no constructor, so this field is null until it is set or read, and
            /// DirectoryPath must be assigned before Write.
            /// </summary>
            private string m_directoryPath;

            public string DirectoryPath
            {
                get { return m_directoryPath; }
                set { m_directoryPath = value; }
            }


            public void Read(BrarimexBinaryReader reader)
            {
                m_directoryPath = reader.ReadString();
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_directoryPath);
            }
        }
        
        /// <summary>
        /// Downloads a file
        /// </summary>
        public class DownloadFile : IBinaryReadWrite
        {
            /// <summary>
            /// The layout is just a length-prefixed path followed by a one-byte flag. The request
            /// carries no offset or chunk size.
            /// </summary>
            private string m_srcFile;
            private bool m_beginOfFile;

            public string SrcFile
            {
                get { return m_srcFile; }
                set { m_srcFile = value; }
            }
            public bool BeginOfFile
            {
                get { return m_beginOfFile; }
                set { m_beginOfFile = value; }
            }

            public DownloadFile()
            {
                m_srcFile = "";
                m_beginOfFile = false;
            }

            /// <summary>
            /// Must read the same two fields, in the same order, that Write emits.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                m_srcFile = reader.ReadString();
                m_beginOfFile = reader.ReadBoolean();
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_srcFile);
                writer.Write(m_beginOfFile);
            }
        }

        /// <summary>
        /// Same layout as UploadFile without the BeginOfFile byte: path, uint total length,
        /// one-byte end flag, int length, then raw data.
        /// </summary>
        public class DownloadFileResponse : IBinaryReadWrite
        {
            private string m_filePath;
            /// <summary>
            /// Carried as a 32-bit unsigned value, so it only round-trips for 0..4294967295.
            /// </summary>
            private long m_totalLength;
            private bool m_endOfFile;
            private int m_dataLength;
            private byte[] m_data;

            public string FilePath
            {
                get { return m_filePath; }
                set { m_filePath = value; }
            }

            public long TotalLength
            {
                get { return m_totalLength; }
                set { m_totalLength = value; }
            }

            public bool EndOfFile
            {
                get { return m_endOfFile; }
                set { m_endOfFile = value; }
            }

            /// <summary>
            /// Length of data being transmitted
            /// </summary>
            public int DataLength
            {
                get { return m_dataLength; }
                set { m_dataLength = value; }
            }
            /// <summary>
            /// Data being transmitted
            /// </summary>
            public byte[] Data
            {
                get { return m_data; }
                set { m_data = value; }
            }

            public DownloadFileResponse()
            {
                m_filePath = "";
                m_totalLength = 0;
                m_endOfFile = false;
                m_dataLength = 0;
                m_data = null;
            }

            public void Read(BrarimexBinaryReader reader)
            {
                m_filePath = reader.ReadString();
                m_totalLength = reader.ReadUInt32();
                m_endOfFile = reader.ReadBoolean();
                m_dataLength = reader.ReadInt32();
                // Same bound as UploadFile.Read: lengths below 0 or above 8192 throw before any
                // data bytes are read.
                if (m_dataLength < 0 || m_dataLength > MAX_FILE_TX_BUFFER_SIZE)
                    throw new InvalidDataException("Invalid data length: " + m_dataLength);
                m_data = reader.ReadBytes(m_dataLength);

            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_filePath);
                // The cast keeps only the low 32 bits of TotalLength.
                writer.Write((uint)m_totalLength);
                writer.Write(m_endOfFile);
                writer.Write(m_dataLength);
                // A null Data is skipped, so a message with DataLength 0 and no data is valid. If
                // DataLength is nonzero while Data is null, the reader would take that many bytes
                // from whatever follows.
                if (m_data != null)
                    writer.Write(m_data, false);
            }
 
        }
        
        /// <summary>
        /// List infromation for files in a directory
        /// </summary>
        public class ListDirectoryDetails : IBinaryReadWrite
        {
            private string m_dirPath;

            public string DirectoryPath
            {
                get { return m_dirPath; }
                set { m_dirPath = value; }
            }

            public ListDirectoryDetails()
            {
                m_dirPath = "";
            }

            public void Read(BrarimexBinaryReader reader)
            {
                m_dirPath = reader.ReadString();
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_dirPath);
            }
        }

        /// <summary>
        /// One entry of a directory listing: a one-byte directory flag followed by a
        /// length-prefixed name.
        /// </summary>
        public class FtpFileInfo : IBinaryReadWrite
        {
            private bool m_directory;
            private string m_name;

            public bool Directory
            {
                get { return m_directory; }
                set { m_directory = value; }
            }
            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            public FtpFileInfo()
            {
                m_directory = false;
                m_name = "";
            }

            public void Read(BrarimexBinaryReader reader)
            {
                m_directory = reader.ReadBoolean();
                m_name = reader.ReadString();
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_directory);
                writer.Write(m_name);
            }
        }
        /// <summary>
        /// The layout is the directory path, then an int count, then that many FtpFileInfo entries
        /// back to back.
        /// </summary>
        public class ListDirectoryDetailsResponse : IBinaryReadWrite
        {
            private string m_dirPath;
            private List<FtpFileInfo> m_files;

            /// <summary>
            /// Getter only. Callers build a listing by adding FtpFileInfo objects to this list
            /// before calling Write.
            /// </summary>
            internal List<FtpFileInfo> Files
            {
                get { return m_files; }
            }

            /// <summary>
            /// Directory that file information is for
            /// </summary>
            public string DirPath
            {
                get { return m_dirPath; }
                set { m_dirPath = value; }
            }

            public ListDirectoryDetailsResponse()
            {
                m_dirPath = "";
                m_files = new List<FtpFileInfo>();
            }

            public void Read(BrarimexBinaryReader reader)
            {
                m_dirPath = reader.ReadString();
                
                int fileCount = reader.ReadInt32();
                // A negative count is rejected. A positive count has no upper bound here, so a
                // count such as 2 just reads two flag-and-name entries in turn.
                if (fileCount < 0)
                    throw new InvalidDataException("Invalid file count: " + fileCount);
                // Cleared first, so reading into a reused instance replaces the old entries
                // instead of appending to them.
                m_files.Clear();
                for (int i = 0; i < fileCount; i++)
                {
                    FtpFileInfo fileInfo = new FtpFileInfo();
                    fileInfo.Read(reader);
                    m_files.Add(fileInfo);
                }
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_dirPath);
                // The count goes before the entries so that Read knows how many FtpFileInfo
                // objects to parse.
                writer.Write(m_files.Count);
                foreach (FtpFileInfo fileInfo in m_files)
                    fileInfo.Write(writer);
            }
        }


        /// <summary>
        /// Check for running application
        /// </summary>
        public class ApplicationRunning : IBinaryReadWrite
        {
            /// <summary>
            /// These fields are read-only from outside. They are set only by the three-argument
            /// constructor or by Read.
            /// </summary>
            private string m_className;
            private string m_windowName;
            private bool m_closeIfRunning;

            public string ClassName
            {
                get { return m_className; }
            }
            public string WindowName
            {
                get { return m_windowName; }
            }
            public bool CloseIfRunning
            {
                get { return m_closeIfRunning; }
            }

            public ApplicationRunning()
            {
                m_className = "";
                m_windowName = "";
                m_closeIfRunning = false;
            }

            public ApplicationRunning(string className, string windowName, bool closeIfRunning)
            {
                m_className = className;
                m_windowName = windowName;
                m_closeIfRunning = closeIfRunning;
            }

            /// <summary>
            /// The layout is two length-prefixed strings, then one flag byte, matching the order in
            /// Write.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                m_className = reader.ReadString();
                m_windowName = reader.ReadString();
                m_closeIfRunning = reader.ReadBoolean();
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_className);
                writer.Write(m_windowName);
                writer.Write(m_closeIfRunning);
            }
        }
        public class ApplicationRunningResponse : IBinaryReadWrite
        {
            private string m_className;
            private string m_windowName;
            private bool m_running;
            private bool m_closed;


            public string ClassName
            {
                get { return m_className; }
                set { m_className = value; }
            }
            public string WindowName
            {
                get { return m_windowName; }
                set { m_windowName = value; }
            }
            public bool Running
            {
                get { return m_running; }
                set { m_running = value; }
            }
            public bool Closed
            {
                get { return m_closed; }
                set { m_closed = value; }
            }

            public ApplicationRunningResponse()
            {
                m_className = "";
                m_windowName = "";
                m_running = false;
                m_closed = false;
            }

 
            /// <summary>
            /// The layout is two length-prefixed strings, then the Running and Closed flag bytes,
            /// in that order.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                m_className = reader.ReadString();
                m_windowName = reader.ReadString();
                m_running = reader.ReadBoolean();
                m_closed = reader.ReadBoolean();
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_className);
                writer.Write(m_windowName);
                writer.Write(m_running);
                writer.Write(m_closed);
            }
        }
        #endregion Structures

        #region Enumerations
        public enum ErrorCodes
        {
            /// <summary>
            /// FirstError and LastError are aliases that share the values of NoError (0) and
            /// FileDoesNotExists (1), marking the ends of the range 0..1.
            /// </summary>
            FirstError = 0,
            NoError = 0,
            FileDoesNotExists = 1,
            LastError = 1
        }

        /// <summary>
        /// The request is sent to the client in the header of the packet.
        /// </summary>
        public enum FtpSocketRequest
        {
            /// <summary>
            /// FirstRequest and LastRequest alias UploadFile (1000) and ApplicationRunningResponse
            /// (1011) to bound the range. A new code placed after 1011 needs LastRequest moved with
            /// it.
            /// </summary>
            FirstRequest = 1000,
            UploadFile = 1000,
            UploadFileResponse = 1001,
            DownloadDirectory = 1002,
            DownloadFile = 1003,
            DownloadFileResponse = 1004,
            CreateDirectory = 1005,
            DeleteDirectory = 1006,
            ListDirectoryDetails = 1007,
            ListDirectoryDetailsResponse = 1008,
            DeleteFile = 1009,
            ApplicationRunning = 1010,
            ApplicationRunningResponse = 1011,
            LastRequest = 1011
        }
        #endregion Enumerations
    }
}
