/*
 * Wraps FtpWebRequest to copy whole folders between a local disk and an FTP server, and to list
 * and delete remote folders. Every remote path is appended to the server root given to the
 * constructor, and each command goes out as its own request built by CreateWebRequrest. Folder
 * downloads and deletes send LIST, guess a Unix or Windows layout for the reply, parse its lines
 * into FtpFileStruct entries, then walk them, recursing into subfolders and sending one RETR or
 * DELE per file. Uploads cover only the files directly inside a local folder. File requests turn
 * keep-alive off for the last listing entry or last uploaded file, while MKD and RMD always turn
 * it off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Garvaren.Management
{
    class Ftp
    {
        /// <summary>
        /// Server root, ending in "/" after the constructor, to which every relative remote path is
        /// appended.
        /// </summary>
        private string m_server;
        private string m_username;
        private string m_password;
        /// <summary>
        /// Request timeout in milliseconds (100000, that is 100 seconds), applied to every request.
        /// </summary>
        private int m_timeout;

        public enum FtpFileListStyle
        {
            UnixStyle,
            WindowsStyle,
            Unknown
        }

        /// <summary>
        /// One parsed listing line. Flags, Owner and Group are filled only from Unix-style lines;
        /// Windows-style lines set only CreateTime, IsDirectory and Name.
        /// </summary>
        public struct FtpFileStruct
        {
            public string Flags;
            public string Owner;
            public string Group;
            public bool IsDirectory;
            public DateTime CreateTime;
            public string Name;
        }

        /// <summary>
        /// The added "/" lets callers pass relative paths, so a root "root" and a path "data" give
        /// "root/data".
        /// </summary>
        public Ftp(string server, string username, string password)
        {
            m_server = server;
            if (!m_server.EndsWith("/"))
            {
                m_server += "/";
            }
            m_username = username;
            m_password = password;
            m_timeout = 100000;
        }

        /// <summary>
        /// Builds one request for a URI and FTP method with the stored credentials and timeout;
        /// binary mode keeps file bytes unchanged in RETR and STOR.
        /// </summary>
        private FtpWebRequest CreateWebRequrest(string uri, string method, bool keepAlive)
        {
            FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(uri);
            ftpWebRequest.Credentials = new NetworkCredential(m_username, m_password);
            ftpWebRequest.Timeout = m_timeout;
            ftpWebRequest.UseBinary = true;
            ftpWebRequest.Method = method;
            ftpWebRequest.KeepAlive = keepAlive;

            return ftpWebRequest;
        }

        /// <summary>
        /// Mirrors a remote folder, relative to the server root, into a local folder. Subfolder
        /// names are appended without a separator, which the recursive call then adds. destDir is
        /// never created here but only by DownloadFile, so a remote tree with no files below it
        /// produces no local folder.
        /// </summary>
        public void DownloadDirectory(string sourceDir, string destDir)
        {
            if (!sourceDir.EndsWith("/"))
            {
                sourceDir += "/";
            }
            // The result is null when the LIST fails for any reason other than "file unavailable".
            // The folder is then skipped.
            List<FtpFileStruct> ftpFileStructs = GetDirectoryListing(sourceDir);
            if (ftpFileStructs == null)
            {
                return;
            }
            if (!destDir.EndsWith("\\"))
            {
                destDir += "\\";
            }

            int listingIndex = 0;
            string serverAddress = m_server + sourceDir;
            foreach (FtpFileStruct ftpFileStruct in ftpFileStructs)
            {
                ++listingIndex;
                if (ftpFileStruct.IsDirectory)
                {
                    // Subfolder names whose combined local path resolves outside destDir are
                    // skipped.
                    if (IsPathInsideFolder(destDir, ftpFileStruct.Name))
                    {
                        DownloadDirectory(sourceDir + ftpFileStruct.Name, destDir + ftpFileStruct.Name);
                    }
                    continue;
                }
                // listingIndex counts every entry, folders included, so keep-alive is off only
                // when the final entry is a file; e.g. with 3 entries the third gives 3 != 3,
                // false.
                bool keepAlive = ftpFileStructs.Count != listingIndex;
                DownloadFile(serverAddress, ftpFileStruct.Name, destDir, keepAlive);
            }
        }

        /// <summary>
        /// Sends LIST on a folder relative to the server root and parses the reply. Lines are split
        /// on "\n" only; a trailing "\r" is removed by the Trim in each record parser. Returns null
        /// on any failure except 550, including exceptions thrown while parsing Windows-style
        /// lines.
        /// </summary>
        public List<FtpFileStruct> GetDirectoryListing(string sourceDir)
        {
            List<FtpFileStruct> ftpFileStructList = null;
            try
            {
                FtpWebResponse ftpWebResponse = (FtpWebResponse)CreateWebRequrest(m_server + sourceDir, "LIST", true).GetResponse();
                Stream responseStream = ftpWebResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
                string[] records = streamReader.ReadToEnd().Trim('\n').Split('\n');
                streamReader.Close();
                responseStream.Close();
                ftpWebResponse.Close();
                ftpFileStructList = ParseListDirectoryDetails(records);
            }
            catch (WebException ex)
            {
                FtpWebResponse errorResponse = ex.Response as FtpWebResponse;
                // Status 550 (file unavailable) becomes an empty list, so callers treat the folder
                // as having no entries.
                if (errorResponse != null && errorResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    ftpFileStructList = new List<FtpFileStruct>();
                }
            }
            catch (Exception)
            {
            }

            return ftpFileStructList;
        }

        /// <summary>
        /// Downloads one file into destDir, creating that folder when the path is non-empty. A
        /// filename that does not resolve inside destDir returns before any request. Unlike the
        /// listing methods, failures reach the caller, after the partial file is removed.
        /// </summary>
        public void DownloadFile(string serverAddress, string filename, string destDir, bool keepAlive)
        {
            if (!serverAddress.EndsWith("/"))
            {
                serverAddress += "/";
            }
            if (destDir.Length > 0)
            {
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }
            }
            if (!destDir.EndsWith("\\"))
            {
                destDir += "\\";
            }

            string destinationFilePath = string.Format("{0}{1}", destDir, filename);
            FileStream fileStream = null;
            try
            {
                if (!IsPathInsideFolder(destDir, filename))
                {
                    return;
                }
                FtpWebResponse ftpWebResponse = (FtpWebResponse)CreateWebRequrest(serverAddress + filename, "RETR", keepAlive).GetResponse();
                Stream responseStream = ftpWebResponse.GetResponseStream();
                fileStream = new FileStream(destinationFilePath, FileMode.Create);
                int bytesRead = 0;
                // Copies in 2048-byte chunks until Read returns 0. On failure the catch below
                // removes any half-written file and passes the exception on.
                byte[] buffer = new byte[2048];

                while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fileStream.Write(buffer, 0, bytesRead);
                }

                fileStream.Close();
                responseStream.Close();
                ftpWebResponse.Close();
            }
            catch (Exception)
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    File.Delete(destinationFilePath);
                }
                throw;
            }
        }

        /// <summary>
        /// Creates the remote folder, then uploads each file directly inside sourceDir; local
        /// subfolders are not uploaded. CreateRemoteDirectory swallows every exception, so an
        /// existing remote folder does not stop the upload.
        /// </summary>
        public void UploadDirectory(string sourceDir, string destDir)
        {
            CreateRemoteDirectory(destDir);
            string serverDir = m_server + destDir;
            string[] fileOrDirPaths = Directory.GetFiles(sourceDir);

            int fileCount = 0;

            foreach (string fileOrDirPath in fileOrDirPaths)
            {
                ++fileCount;
                // Keep-alive is off only for the last file; e.g. with 4 files the fourth gives 4
                // != 4, false.
                bool keepAlive = fileOrDirPaths.Length != fileCount;

                UploadFile(serverDir, fileOrDirPath, keepAlive);
            }
        }

        /// <summary>
        /// Stores one local file under its own file name in the remote folder serverAddress, a full
        /// URI. Every exception is passed on to the caller.
        /// </summary>
        public void UploadFile(string serverAddress, string filePath, bool keepAlive)
        {
            if (!serverAddress.EndsWith("/"))
            {
                serverAddress += "/";
            }

            string fileName = Path.GetFileName(filePath);

            FtpWebRequest ftpWebRequest = null;
            try
            {
                try
                {
                    ftpWebRequest = CreateWebRequrest(serverAddress + fileName, "STOR", keepAlive);
                }
                catch (Exception)
                {
                    throw;
                }

                FileInfo fileInfo = new FileInfo(filePath);
                // The whole file is read into memory. Convert.ToInt32 throws for files of 2 GB or
                // more, and that exception is passed on to the caller, as every failure here is.
                byte[] buffer = new byte[fileInfo.Length];
                FileStream fileStream = fileInfo.OpenRead();
                fileStream.Read(buffer, 0, Convert.ToInt32(fileInfo.Length));
                fileStream.Close();

                Stream requestStream = null;

                try
                {
                    // Opening the request stream connects to the server, so a refusal at this
                    // point arrives as a WebException.
                    requestStream = ftpWebRequest.GetRequestStream();
                }
                catch (WebException ex)
                {
                    string statusDescription = ((FtpWebResponse)ex.Response).StatusDescription;
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }

                if (requestStream != null)
                {
                    try
                    {
                        requestStream.Write(buffer, 0, buffer.Length);
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    FtpWebResponse ftpWebResponse = null;
                    try
                    {
                        // Getting the response after the request stream is closed waits for the
                        // server to confirm the stored file, and a failed transfer throws here.
                        ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    ftpWebResponse.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends MKD for a path relative to the server root; every exception is swallowed.
        /// </summary>
        public void CreateRemoteDirectory(string directory)
        {
            try
            {
                FtpWebRequest ftpWebRequest = CreateWebRequrest(m_server + directory, "MKD", false);
                FtpWebResponse ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
                ftpWebResponse.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns raw listing lines into entries, using one layout guessed for the whole listing.
        /// Blank lines are skipped, as are "." and ".." entries, and an Unknown layout gives an
        /// empty list.
        /// </summary>
        private List<FtpFileStruct> ParseListDirectoryDetails(string[] recordList)
        {
            List<FtpFileStruct> ftpFileStructList = new List<FtpFileStruct>();
            FtpFileListStyle ftpFileListStyle = GuessFileListStyle(recordList);
            if (ftpFileListStyle != FtpFileListStyle.Unknown)
            {
                foreach (string record in recordList)
                {
                    if (record != "")
                    {
                        FtpFileStruct directoryFileStruct = new FtpFileStruct();
                        // Presetting ".." lets a Unix line that fails to parse drop out through
                        // the filter below. Windows-style parse errors are not caught here and
                        // reach the caller.
                        directoryFileStruct.Name = "..";
                        switch (ftpFileListStyle)
                        {
                            case FtpFileListStyle.UnixStyle:
                                try
                                {
                                    directoryFileStruct = ParseFileStructFromUnixStyleRecord(record);
                                }
                                catch (Exception)
                                {
                                }
                                break;
                            case FtpFileListStyle.WindowsStyle:
                                directoryFileStruct = ParseFileStructFromWindowsStyleRecord(record);
                                break;
                        }

                        if (directoryFileStruct.Name != "." && directoryFileStruct.Name != "..")
                        {
                            ftpFileStructList.Add(directoryFileStruct);
                        }
                    }
                }
            }

            return ftpFileStructList;
        }

        /// <summary>
        /// Parses a DOS-style line: 8 characters of date, 7 of time such as "hh:mmAM", then either
        /// "&lt;DIR&gt;" and the name, or the size and the name. Date and time are parsed with the
        /// current culture.
        /// </summary>
        private FtpFileStruct ParseFileStructFromWindowsStyleRecord(string Record)
        {
            FtpFileStruct ftpFileStruct = new FtpFileStruct();
            string dateTimeString1 = Record.Trim();

            string dateTimeString2 = dateTimeString1.Substring(0, 8);
            dateTimeString1 = dateTimeString1.Substring(8, dateTimeString1.Length - 8).Trim();
            string dateTimeString3 = dateTimeString1.Substring(0, 7);
            dateTimeString1 = dateTimeString1.Substring(7, dateTimeString1.Length - 7).Trim();
            ftpFileStruct.CreateTime = System.DateTime.Parse(dateTimeString2 + " " + dateTimeString3);

            if (dateTimeString1.Substring(0, 5) == "<DIR>")
            {
                ftpFileStruct.IsDirectory = true;
                dateTimeString1 = dateTimeString1.Substring(5, dateTimeString1.Length - 5).Trim();
            }
            else
            {
                // Splitting into at most 2 parts drops the size and keeps names containing spaces
                // whole.
                string[] strArray = dateTimeString1.Split(new char[] { ' ' }, 2);
                ftpFileStruct.IsDirectory = false;
                dateTimeString1 = strArray[1];
            }
            ftpFileStruct.Name = dateTimeString1;

            return ftpFileStruct;
        }

        /// <summary>
        /// Returns the layout of the first line whose start matches either pattern, passing over
        /// lines that match neither, such as a short header. Unix needs 10 mode characters like
        /// "drwxr-xr-x"; Windows needs an "nn-nn-nn" start. With no match, Unknown is returned.
        /// </summary>
        public FtpFileListStyle GuessFileListStyle(string[] recordList)
        {
            FtpFileListStyle ftpFileListStyle = FtpFileListStyle.Unknown;
            foreach (string record in recordList)
            {
                if (record.Length > 10 && Regex.IsMatch(record.Substring(0, 10), "(-|d)(-|r)(-|w)(-|x)(-|r)(-|w)(-|x)(-|r)(-|w)(-|x)"))
                {
                    ftpFileListStyle = FtpFileListStyle.UnixStyle;
                    break;
                }
                if (record.Length > 8 && Regex.IsMatch(record.Substring(0, 8), "[0-9][0-9]-[0-9][0-9]-[0-9][0-9]"))
                {
                    ftpFileListStyle = FtpFileListStyle.WindowsStyle;
                    break;
                }
            }

            return ftpFileListStyle;
        }

        /// <summary>
        /// Parses a Unix-style line: mode, link count, owner, group, size, a three-part time stamp,
        /// then the name, which keeps any spaces.
        /// </summary>
        private FtpFileStruct ParseFileStructFromUnixStyleRecord(string record)
        {
            FtpFileStruct ftpFileStruct = new FtpFileStruct();

            string dateTimeString = record.Trim();
            // Flags keeps the first 9 mode characters; only the first, 'd', is used, to mark
            // folders.
            ftpFileStruct.Flags = dateTimeString.Substring(0, 9);
            ftpFileStruct.IsDirectory = ftpFileStruct.Flags[0] == 'd';
            // Skipping 11 characters passes the 10 mode characters and the space after them; the
            // next cut discards the link count, and the one after the group discards the size.
            dateTimeString = dateTimeString.Substring(11).Trim();
            CutSubstringFromStringWithTrim(ref dateTimeString, ' ', 0);
            ftpFileStruct.Owner = CutSubstringFromStringWithTrim(ref dateTimeString, ' ', 0);
            ftpFileStruct.Group = CutSubstringFromStringWithTrim(ref dateTimeString, ' ', 0);
            CutSubstringFromStringWithTrim(ref dateTimeString, ' ', 0);
            // Searching for the space from index 8 takes the whole time stamp: in "Mmm dd hh:mm
            // name" the spaces sit at 3, 6 and 12, so the cut returns "Mmm dd hh:mm".
            ftpFileStruct.CreateTime = DateTime.Parse(CutSubstringFromStringWithTrim(ref dateTimeString, ' ', 8));
            ftpFileStruct.Name = dateTimeString;

            return ftpFileStruct;
        }

        /// <summary>
        /// Accepts name only if its full path lies strictly below folder, compared without case.
        /// E.g. folder "C:\dl" with "sub" gives "C:\dl\sub", accepted; "..\x" gives "C:\x",
        /// rejected; "" gives "C:\dl\" itself, rejected by the length test. Paths GetFullPath
        /// cannot resolve count as outside.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string name)
        {
            try
            {
                string folderPath = Path.GetFullPath(folder);
                if (!folderPath.EndsWith("\\"))
                {
                    folderPath += "\\";
                }
                string fullPath = Path.GetFullPath(folderPath + name);
                return fullPath.Length > folderPath.Length &&
                    fullPath.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the text of s before the first c at or after startIndex and replaces s with the
        /// trimmed rest; e.g. "1 owner grp" returns "1" and leaves "owner grp". When c is absent,
        /// IndexOf gives -1 and Substring throws.
        /// </summary>
        private string CutSubstringFromStringWithTrim(ref string s, char c, int startIndex)
        {
            int length = s.IndexOf(c, startIndex);
            string returnString = s.Substring(0, length);
            s = s.Substring(length).Trim();

            return returnString;
        }

        /// <summary>
        /// Lists only the subfolder names of a remote folder; unlike GetDirectoryListing, any
        /// failure, a missing folder included, yields an empty list rather than null.
        /// </summary>
        public System.Collections.ArrayList GetDirectories(string sourceDir)
        {
            System.Collections.ArrayList directoryList = new System.Collections.ArrayList();

            if (!sourceDir.EndsWith("/"))
            {
                sourceDir += "/";
            }
            try
            {
                FtpWebResponse ftpWebResponse = (FtpWebResponse)CreateWebRequrest(m_server + sourceDir, "LIST", true).GetResponse();
                Stream responseStream = ftpWebResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
                string[] records = streamReader.ReadToEnd().Trim('\n').Split('\n');
                streamReader.Close();
                responseStream.Close();
                ftpWebResponse.Close();

                List<FtpFileStruct> ftpDirs = ParseListDirectoryDetails(records);

                foreach (FtpFileStruct ftpFileStruct in ftpDirs)
                {
                    if (ftpFileStruct.IsDirectory)
                    {
                        directoryList.Add(ftpFileStruct.Name);
                    }
                }

            }
            catch (Exception)
            {
            }

            return directoryList;
        }

        /// <summary>
        /// Deletes a remote folder depth first: subfolders recurse, files get DELE, then the folder
        /// itself gets RMD. A null listing stops before anything is deleted at that level, and DELE
        /// and RMD failures are ignored.
        /// </summary>
        public void DeleteDirectory(string deleteDir)
        {
            if (!deleteDir.EndsWith("/"))
            {
                deleteDir += "/";
            }
            List<FtpFileStruct> ftpFileStructs = GetDirectoryListing(deleteDir);
            if (ftpFileStructs == null)
            {
                return;
            }

            int listingIndex = 0;
            string serverAddress = m_server + deleteDir;
            foreach (FtpFileStruct ftpFileStruct in ftpFileStructs)
            {
                ++listingIndex;
                if (ftpFileStruct.IsDirectory)
                {
                    DeleteDirectory(deleteDir + ftpFileStruct.Name);
                    continue;
                }
                // As in DownloadDirectory, keep-alive is off only when the last listing entry is a
                // file.
                bool keepAlive = ftpFileStructs.Count != listingIndex;
                DeleteFile(serverAddress, ftpFileStruct.Name, keepAlive);
            }

            try
            {
                FtpWebRequest ftpWebRequest = CreateWebRequrest(serverAddress, "RMD", false);
                FtpWebResponse ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
                ftpWebResponse.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends DELE for one file under serverAddress, a full URI; any failure is ignored.
        /// </summary>
        public void DeleteFile(string serverAddress, string filename, bool keepAlive)
        {
            if (!serverAddress.EndsWith("/"))
            {
                serverAddress += "/";
            }
            try
            {
                FtpWebResponse ftpWebResponse = (FtpWebResponse)CreateWebRequrest(serverAddress + filename, "DELE", keepAlive).GetResponse();

                Stream responseStream = ftpWebResponse.GetResponseStream();
                responseStream.Close();
                ftpWebResponse.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
