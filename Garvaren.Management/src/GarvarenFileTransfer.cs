using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Brarimex.FileTransfer;
using static Brarimex.FileTransfer.FtpSocketMessages;

// The tests drive the transfers and record sources as the setup view does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Garvaren.Management.Tests")]

namespace Garvaren.Management
{
    /// <summary>
    /// Class to manage file transfer for GarvarenManagement.
    /// </summary>
    class GarvarenFileTransfer
    {
        /// <summary>
        /// Holds the one instance. It stays null until CreateInstance is called, and until then
        /// Current returns null.
        /// </summary>
        static GarvarenFileTransfer m_fileTransfer = null;
        /// <summary>
        /// Open sockets keyed by CE IP address. Entries are added and replaced only by
        /// GetConnection.
        /// </summary>
        Dictionary<string, FtpSocket> m_connections;

        /// <summary>
        /// Creates the single instance if it does not exist yet.
        /// </summary>
        public static void CreateInstance()
        {
            // Later calls leave the existing instance and its cached connections untouched.
            if (m_fileTransfer == null)
            {
                m_fileTransfer = new GarvarenFileTransfer();
            }
        }

        /// <summary>
        /// The single instance.
        /// </summary>
        public static GarvarenFileTransfer Current { get { return m_fileTransfer; } }


        private GarvarenFileTransfer()
        {
            m_connections = new Dictionary<string, FtpSocket>();
        }

        /// <summary>
        /// Download configurations from Director to ce.
        /// </summary>
        public void DownloadConfigurations(string garvarenCEIPAddress, string garvarenCEName, string directorAppPath)
        {
            string msg = String.Format(Properties.Resources.DownloadingConfiguration, garvarenCEIPAddress);
            // The progress message is logged with the Error log type.
            Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", msg));

            string sourceDir = GarvarenEnvironment.GetDirectorConfigPath(directorAppPath);
            string destDir = GarvarenEnvironment.Current.ConfigurationsPath + garvarenCEName;
            DownloadDirectory(garvarenCEIPAddress, sourceDir, destDir);
        }

        /// <summary>
        /// Download directory from GARVAREN CE.
        /// </summary>
        /// <param name="garvarenCEIPAddress">
        /// GARVAREN CE ip address
        /// </param>
        /// <param name="sourceDir">
        /// directory path on CE
        /// </param>
        /// <param name="destDir">
        /// desitantion directory
        /// </param>
        public bool DownloadDirectory(string garvarenCEIPAddress, string sourceDir, string destDir)
        {
            bool operationSuccess = false;
            try
            {
                FtpSocket ftp = GetConnection(garvarenCEIPAddress);
                // If no connection could be made, the method returns false without throwing, and
                // GetConnection has already logged the failure.
                if (ftp.IsConnected())
                {
                    operationSuccess = ftp.DownloadDirectory(sourceDir, destDir);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into a false result, so callers only see the
                // boolean.
                string errorMessage = 
                    String.Format("Exception occurred in DownloadDirectory. IP:{0}, sourceDir:{1}, destDir:{2}\nException:{3}",
                        garvarenCEIPAddress, sourceDir, destDir, e.Message);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent( 
                            Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR,
                            "FileTransfer",
                            errorMessage));
                operationSuccess = false;
            }
            return operationSuccess;
        }


        /// <summary>
        /// Upload directory to GARVAREN CE.
        /// </summary>
        /// <param name="garvarenCEIPAddress">
        /// GARVAREN CE ip address
        /// </param>
        /// <param name="sourceDir">
        /// source directory on pc
        /// </param>
        /// <param name="destDir">
        /// destination directory on CE
        /// </param>
        /// <param name="firstClearDestDir">
        /// True if instead of overwriting the existing directory you want to first delete remote directory.
        /// </param>
        public bool UploadDirectory(string garvarenCEIPAddress, string sourceDir, string destDir, bool firstClearDestDir)
        {
            bool operationSuccess = false;
            FtpSocket ftp = GetConnection(garvarenCEIPAddress);
            if (ftp.IsConnected())
            {
                // With this flag set, the remote folder is deleted before the upload, so files
                // that exist only on the CE are removed rather than kept.
                if (firstClearDestDir)
                {
                    ftp.DeleteDirectory(destDir);
                }
                operationSuccess = UploadDirectoryFiles(ftp, sourceDir, destDir);
            }
            return operationSuccess;
        }


        /// <summary>
        /// Upload directory along with the child directories.
        /// </summary>
        /// <param name="ftp">
        /// ftp socket
        /// </param>
        /// <param name="sourceDir">
        /// soucre PC directory
        /// </param>
        /// <param name="destDir">
        /// detination CE directory
        /// </param>
        bool UploadDirectoryFiles(FtpSocket ftp, string sourceDir, string destDir)
        {
            // The current folder's files are uploaded first. Each child folder is then handled
            // recursively. Recursion stops at the first failure, and that failure is returned.
            bool operationSuccess = ftp.UploadDirectory(sourceDir, destDir, true);

            //get the child directories.
            string[] allSourceDirs = Directory.GetDirectories(sourceDir);
            if (allSourceDirs != null && allSourceDirs.Length > 0 && operationSuccess)
            {
                for (int i = 0; i < allSourceDirs.Length && operationSuccess; i++)
                {
                    string dirName = Path.GetFileName(allSourceDirs[i]);
                    // Child paths are joined with "/", while other code here uses "\\". The
                    // controller path dDir is created remotely by the upload itself.
                    string sDir = sourceDir + @"/" + dirName;
                    string dDir = destDir + @"/" + dirName;

                    operationSuccess = UploadDirectoryFiles(ftp, sDir, dDir);
                }
            }
            return operationSuccess;

        }


        /// <summary>
        /// Transfers a directory to another directory.
        /// </summary>
        /// <param name="sourceDir">source directory</param>
        /// <param name="destDir">destination directory</param>
        public void TransferDirectory(string sourceDir, string destDir)
        {
            try
            {
                // The destination is always removed first, so the result is an exact copy of the
                // source, not a merge. Anything already in destDir is lost, even if the copy later
                // fails.
                if (Directory.Exists(destDir)) 
                { 
                    Directory.Delete(destDir, true); 
                }

                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }


                this.TransferFiles(sourceDir, destDir);
            }
            catch (System.Exception ex)
            {
                UI.GARVARENMessageBox.ShowGARVARENMessageBox(ex.Message);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(
                            Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", ex.Message));
            }
        }


        /// <summary>
        /// Copies all files from one directory to another.
        /// </summary>
        /// <param name="sourceDir">source directory</param>
        /// <param name="destDir">destination directory</param>
        private void TransferFiles(string sourceDir, string destDir)
        {
            try
            {
                string[] allChildSourceDirs = Directory.GetDirectories(sourceDir);

                // Child folders are copied before the files at this level. An exception here is
                // reported to the user, and the whole call for this level stops, including the
                // copy of its files.
                if (allChildSourceDirs != null && allChildSourceDirs.Length > 0)
                {
                    for (int i = 0; i < allChildSourceDirs.Length; i++)
                    {
                        string dirName = Path.GetFileName(allChildSourceDirs[i]);
                        string sDir = sourceDir + @"/" + dirName;
                        string dDir = destDir + @"/" + dirName;

                        if (!Directory.Exists(dDir)) { Directory.CreateDirectory(dDir); }
                        this.TransferFiles(sDir, dDir);
                    }
                }

                // get all files from current folder
                string[] allSourceFiles = Directory.GetFiles(sourceDir);

                // transfer files
                foreach (string sourceFile in allSourceFiles)
                {
                    TransferFile(sourceFile, destDir);
                }

            }
            catch (System.Exception ex)
            {
                UI.GARVARENMessageBox.ShowGARVARENMessageBox(ex.Message);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(
                            Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", ex.Message));
            }
        }
        
        /// <summary>
        /// Copies single file to specified directory.
        /// </summary>
        /// <param name="sourceFile">path to file to be copied</param>
        /// <param name="destDir">destination directory</param>
        public void TransferFile(string sourceFile, string destDir)
        {
            FileStream fsExtractedFile = null;
            FileStream fsDestFile = null;
            try
            {
                // get extracted file's info
                FileInfo fileInfo = new FileInfo(sourceFile);
                // allocate space in a byte array
                byte[] content = new byte[fileInfo.Length];
                // read in the file
                fsExtractedFile = fileInfo.OpenRead();
                // A single Read call is expected to fill the whole buffer.
                fsExtractedFile.Read(content, 0, Convert.ToInt32(fileInfo.Length));

                // write out the file to specified destination directory
                string fileName = Path.GetFileName(sourceFile);
                // FileMode.Create overwrites a file of the same name in destDir.
                fsDestFile = new FileStream(destDir + "\\" + fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                fsDestFile.Write(content, 0, content.Length);
            }
            catch (System.Exception ex)
            {
                UI.GARVARENMessageBox.ShowGARVARENMessageBox(ex.Message);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(
                            Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", ex.Message));
            }
            finally
            {
                // Both streams are closed even when the read or write fails. A stream that was
                // never opened stays null and is skipped.
                if (fsExtractedFile != null)
                {
                    fsExtractedFile.Close();
                }
                if (fsDestFile != null)
                {
                    fsDestFile.Close();
                }
            }
        }

        /// <summary>
        /// Gets the names of the directories available in a directory on the ce.
        /// </summary>
        /// <param name="garvarenCEIPAddress">
        /// Ip address of ce
        /// </param>
        /// <param name="sourceDir">
        /// Path of configurations directory
        /// </param>
        /// <returns>names of the child directories</returns>
        public ArrayList GetDirectories(string garvarenCEIPAddress, string sourceDir)
        {
            ArrayList directories = new ArrayList();

            FtpSocket ftp = GetConnection(garvarenCEIPAddress);
            // An unreachable CE gives an empty list, not an exception, so an empty result can mean
            // either no folders or no connection.
            if (ftp.IsConnected())
            {
                FtpFileInfo[] allDirs = ftp.GetDirectoryListing(sourceDir);
                foreach (FtpFileInfo info in allDirs)
                {
                    if (info.Directory)
                    {
                        directories.Add(info.Name);
                    }
                }
            }
            return directories;
        }


        /// <summary>
        /// Imports(downloads) job from GARVAREN CE
        /// </summary>
        /// <param name="garvarenCEIPAddress">GARVAREN USER INTERFACE IP ADDRESS</param>
        /// <param name="sourceJobName">source CE job directory</param>
        public bool ImportJob(string garvarenCEIPAddress, string sourceJobName)
        {
            // JobsPath is joined by plain concatenation, so it must end with a separator.
            // CeJobsPath gets an explicit "\\".
            string targetJobPath = GarvarenEnvironment.Current.JobsPath + sourceJobName;
            string sourceJobPath = GarvarenEnvironment.Current.CeJobsPath + @"\" + sourceJobName;

            // The local job folder is created before the download, so it exists even if the
            // download fails.
            if (!Directory.Exists(targetJobPath)) { Directory.CreateDirectory(targetJobPath); }
            return DownloadDirectory(garvarenCEIPAddress, sourceJobPath, targetJobPath);
        }

        /// <summary>
        /// Exports(uploads) job to GARVAREN CE
        /// </summary>
        /// <param name="garvarenCEIPAddress">GARVAREN USER INTERFACE IP ADDRESS</param>
        /// <param name="sourceJobName">source job directory</param>
        public bool ExportJob(string garvarenCEIPAddress, string sourceJobName)
        {
            string destJobPath = GarvarenEnvironment.Current.CeJobsPath + @"\" + sourceJobName;
            string sourceJobPath = GarvarenEnvironment.Current.JobsPath + sourceJobName;
            // A job folder without at least one *.ijs file is refused, and nothing is uploaded.
            // GetFiles throws if the folder itself is missing.
            if (Directory.GetFiles(sourceJobPath,"*.ijs").Length == 0)
            {
                return false;
            }
            else
            {
                // The remote job folder is cleared first, so the CE ends up with exactly the local
                // job's files.
                return UploadDirectory(garvarenCEIPAddress, sourceJobPath, destJobPath, true);
            }
        }

        /// <summary>
        /// Exports(uploads) job to GARVAREN CE
        /// </summary>
        /// <param name="garvarenCEIPAddress">
        /// GARVAREN USER INTERFACE IP ADDRESS
        /// </param>
        /// <param name="sourceJobName">
        /// source job directory
        /// </param>
        /// <param name="sourceJobFolder">
        /// source job full directory path
        /// </param>
        public bool ExportJob(string garvarenCEIPAddress, string sourceJobName, string sourceJobFolder)
        {
            // This overload uses Path.Combine, so neither path needs a trailing separator.
            string destJobPath = Path.Combine(GarvarenEnvironment.Current.CeJobsPath, sourceJobName);
            string sourceJobPath = Path.Combine(sourceJobFolder, sourceJobName);
            if (Directory.GetFiles(sourceJobPath, "*.ijs").Length == 0)
            {
                return false;
            }
            else
            {
                return UploadDirectory(garvarenCEIPAddress, sourceJobPath, destJobPath, true);
            }
        }


        /// <summary>
        /// Deletes job from GARVAREN CE.
        /// </summary>
        /// <param name="garvarenCEIPAddress">
        /// Ipaddress for the GARVAREN CE.
        /// </param>
        /// <param name="jobName">jobname witout extension.</param>
        public void DeleteJob(string garvarenCEIPAddress, string jobName)
        {
            string remoteJobPath = GarvarenEnvironment.Current.CeJobsPath + @"\" + jobName;
            FtpSocket ftp = GetConnection(garvarenCEIPAddress);
            if (ftp.IsConnected())
            {
                ftp.DeleteDirectory(remoteJobPath);
            }
        }
        

        /// <summary>
        /// Deletes job from USB or PC.
        /// </summary>
        /// <param name="jobName">
        /// job name
        /// </param>
        /// <param name="isUSB">
        /// True to delete the job from the USB drive
        /// </param>
        /// <param name="destinationDrive">
        /// USB drive path
        /// </param>
        public void DeleteJob(string jobName, bool isUSB, string destinationDrive)
        {
            string jobFolder;
            if (isUSB)
            {
                // The USB path is drive plus USBJobsPath plus job name, joined with no separators
                // added. For example, "E:\" + "Jobs\" + "A" gives "E:\Jobs\A".
                jobFolder = destinationDrive + GarvarenEnvironment.Current.USBJobsPath + jobName;
            }
            else
            {
                jobFolder = GarvarenEnvironment.Current.JobsPath + jobName;                
            }

            // A missing folder is not an error. Otherwise the folder is deleted together with
            // everything inside it.
            if (Directory.Exists(jobFolder))
            {
                Directory.Delete(jobFolder, true);
            }
        }



        /// <summary>
        /// Updates GARVAREN CE and User Interface
        /// </summary>
        /// <param name="garvarenCEIPAddress">GARVAREN CE ip address</param>
        /// <param name="zipFileName">zip file holding the update</param>
        /// <param name="targetPlatform">target platform ID</param>
        public bool UpdateCESoftware(string garvarenCEIPAddress, string zipFileName, System.PlatformID targetPlatform)
        {
            bool operationSuccess = false;
            try
            {
                //Create temp directory.
                string tempPath = GarvarenEnvironment.Current.TempWorkingPath;
                // ClearTempWorkingDirectory below deletes and recreates this folder anyway. This
                // check only makes sure it exists before the splash screen appears.
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                // Lets pending window messages be processed before the splash screen is shown on
                // the UI thread.
                Application.DoEvents();
                SplashScreen.SplashScreen.ShowSplashScreen();
                SplashScreen.SplashScreen.SetStatus(Properties.Resources.IDS_UPDATING_SOFTWARE);

                //Unzip BIN folders to Temp folder.
                if (ClearTempWorkingDirectory())
                {
                    UnzipToWorkingDirectory(zipFileName, tempPath);
                }

                //Check if all folders exists or not.
                if (Directory.Exists(GarvarenEnvironment.Current.UIBinPath) &&
                    Directory.Exists(GarvarenEnvironment.Current.UIFirmwarePath) &&
                    Directory.Exists(GarvarenEnvironment.Current.UILicensePath))
                {
                    // The binaries are checked against the target platform before any remote
                    // folder is cleared. This way, a mismatched package leaves the CE untouched.
                    if (VerifyTargetPlatform(GarvarenEnvironment.Current.UIBinPath, targetPlatform))
                    {
                        //Upload Ce.bin to GARVAREN CE
                        UploadDirectory(garvarenCEIPAddress, GarvarenEnvironment.Current.UIBinPath
                                                , GarvarenEnvironment.Current.CeUIBinPath, true);

                        //Upload Firmware to GARVAREN CE
                        UploadDirectory(garvarenCEIPAddress, GarvarenEnvironment.Current.UIFirmwarePath
                                                , GarvarenEnvironment.Current.CeUIFirmwarePath, true);

                        //Upload License to GARVAREN CE
                        UploadDirectory(garvarenCEIPAddress, GarvarenEnvironment.Current.UILicensePath
                                                , GarvarenEnvironment.Current.CeUILicensePath, true);
                        Application.DoEvents();
                    }
                    else
                    {
                        UI.GARVARENMessageBox.ShowGARVARENMessageBox(Properties.Resources.TargetIsNotSupported);
                        Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(
                            Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", Properties.Resources.TargetIsNotSupported));
                    }
                }

                // Cleanup runs on the normal path only. If an exception is thrown, the temp folder
                // is left as it is and the splash screen stays open.
                ClearTempWorkingDirectory();
                SplashScreen.SplashScreen.CloseForm();

            }
            catch (Exception e)
            {
                String msg = string.Format(Properties.Resources.ExceptionWhileUpdating, garvarenCEIPAddress, zipFileName, e.Message);
                UI.GARVARENMessageBox.ShowGARVARENMessageBox(msg);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(
                            Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", msg));
            }

            return operationSuccess;
        }

        /// <summary>
        /// Exports job to drive
        /// </summary>
        /// <param name="destinationDrive">Destination Drive path</param>
        /// <param name="sourceJobName">source job name</param>
        public bool ExportJobToDrive(string destinationDrive, string sourceJobName)
        {
            string destJobPath = destinationDrive + GarvarenEnvironment.Current.USBJobsPath + sourceJobName;
            string sourceJobPath = GarvarenEnvironment.Current.JobsPath + sourceJobName;

            // Same *.ijs rule as ExportJob. The copy itself reports its own errors, so true only
            // means the copy was started.
            if (Directory.GetFiles(sourceJobPath, "*.ijs").Length == 0)
            {
                return false;
            }
            else
            {
                TransferDirectory(sourceJobPath, destJobPath);
                return true;
            }
        }

        /// <summary>
        /// Exports job to drive
        /// </summary>
        /// <param name="destinationDrive">
        /// Destination Drive path
        /// </param>
        /// <param name="sourceJobName">source job name</param>
        /// <param name="sourceJobFolder">source job directory path</param>
        public bool ExportJobToDrive(string destinationDrive, string sourceJobName, string sourceJobFolder)
        {
            string destJobPath = destinationDrive + GarvarenEnvironment.Current.USBJobsPath + sourceJobName;
            string sourceJobPath = Path.Combine(sourceJobFolder, sourceJobName);

            if (Directory.GetFiles(sourceJobPath, "*.ijs").Length == 0)
            {
                return false;
            }
            else
            {
                TransferDirectory(sourceJobPath, destJobPath);
                return true;
            }
        }

        /// <summary>
        /// Imports job from drive
        /// </summary>
        /// <param name="sourceDrive">source drive path</param>
        /// <param name="sourceJobName">job name</param>
        public void ImportJobToDrive(string sourceDrive, string sourceJobName)
        {
            string sourceJobPath = sourceDrive + GarvarenEnvironment.Current.USBJobsPath + sourceJobName;
            string destJobPath = GarvarenEnvironment.Current.JobsPath + sourceJobName;

            // TransferDirectory deletes the local job folder first, so an imported job replaces
            // any local job with the same name.
            TransferDirectory(sourceJobPath, destJobPath);
        }



        /// <summary>
        /// Restore the CE
        /// </summary>
        /// <param name="garvarenCEIPAddress">GARVAREN CE ip address</param>
        /// <param name="sourceFileName">backup zip file</param>
        public void RestoreCE(string garvarenCEIPAddress, string sourceFileName, DateTime backUpTime, string garvarenCEName,
            bool restoreConfigurations, bool restoreJobs, bool restoreLicense)
        {
            SplashScreen.SplashScreen.ShowSplashScreen();

            try
            {
                SplashScreen.SplashScreen.SetStatus(
                    string.Format(Properties.Resources.IDS_PREPARING_BACKUP_FROM, backUpTime.ToString(GarvarenEnvironment.Current.FormatCulture), garvarenCEName));

                // Clear temp working directory, it so it is empty
                if (ClearTempWorkingDirectory())
                {
                    // current backup file and temp. working directory
                    string tempWorkingDir = GarvarenEnvironment.Current.TempWorkingPath;
                    string backupdir = GarvarenEnvironment.Current.BackupPath;
                    string curBackupFile = sourceFileName;

                    // unzip the backup file to the temp. working directory
                    if (Directory.Exists(backupdir))
                    {
                        if (!Directory.Exists(tempWorkingDir))
                        {
                            Directory.CreateDirectory(tempWorkingDir);
                        }
                        UnzipToWorkingDirectory(curBackupFile, tempWorkingDir);
                    }

                    // notify the user of what it happening
                    SplashScreen.SplashScreen.SetStatus(string.Format(Properties.Resources.IDS_RESTORING_BACKUP_TO, 
                                                        backUpTime.ToString(GarvarenEnvironment.Current.FormatCulture), garvarenCEName));
                    // copy what is in the temp. working directory to the ce

                    string destDir = GarvarenEnvironment.Current.CeUIConfigurationsPath;
                    string sourceDir = GarvarenEnvironment.Current.TempWorkingPath + "Configurations";

                    // Each part is restored only if it was selected and is present in the archive.
                    // Its remote folder is cleared before upload, so the CE copy matches the
                    // backup exactly.
                    if (restoreConfigurations && Directory.Exists(sourceDir))
                        UploadDirectory(garvarenCEIPAddress, sourceDir, destDir, true);

                    destDir = GarvarenEnvironment.Current.CeJobsPath;
                    sourceDir = GarvarenEnvironment.Current.TempWorkingPath + "Jobs";

                    if (restoreJobs && Directory.Exists(sourceDir))
                        UploadDirectory(garvarenCEIPAddress, sourceDir, destDir, true);

                    destDir = GarvarenEnvironment.Current.CeUILicensePath;
                    sourceDir = GarvarenEnvironment.Current.TempWorkingPath + "License";

                    if (restoreLicense && Directory.Exists(sourceDir))
                        UploadDirectory(garvarenCEIPAddress, sourceDir, destDir, true);

                }

            }
            catch (Exception ex)
            {
                // On error, the splash screen is closed here and again below. The temp folder is
                // still cleared.
                SplashScreen.SplashScreen.CloseForm();
                MessageBox.Show(Properties.Resources.IDS_ERROR_RESTORE + "\r\n\r\n\"" + ex.Message + "\"", GarvarenEnvironment.Current.ProductName);
            }

            // clear the temp. working directory
            ClearTempWorkingDirectory();

            // close the form
            SplashScreen.SplashScreen.CloseForm();
        }



        /// <summary>
        /// Import zipped files from the specified zip file, and save them into the temp. working directory
        /// </summary>
        /// <param name="zipFile">zip file path</param>
        /// <param name="tempWorkingName">target directory</param>
        public void UnzipToWorkingDirectory(string zipFile, string tempWorkingName)
        {
            // get zip file as an input stream
            FileStream fsZipFile = File.Open(zipFile, FileMode.Open);
            ICSharpCode.SharpZipLib.Zip.ZipInputStream zipinput = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fsZipFile);

            // extract files from the zip file and write them
            // to the directory specified
            ICSharpCode.SharpZipLib.Zip.ZipEntry extractEntry;
            while ((extractEntry = zipinput.GetNextEntry()) != null)
            {
                // The entry name is split into its folder and file parts, and each is appended
                // directly to the target path. This assumes the target path ends with a separator:
                // "Temp\" plus "Jobs" gives "Temp\Jobs".
                string tempDir = Path.GetDirectoryName(extractEntry.Name);
                string fileName = Path.GetFileName(extractEntry.Name);

                // skip entries that would land outside the target directory
                if (!IsWithinDirectory(tempWorkingName, tempWorkingName + tempDir) ||
                    (!extractEntry.IsDirectory && !IsWithinDirectory(tempWorkingName, tempWorkingName + tempDir + "\\" + fileName)))
                {
                    continue;
                }
                
                // create path if it doesn't exist
                Directory.CreateDirectory(tempWorkingName + tempDir);

                // get extracted file from the zip 
                if (!extractEntry.IsDirectory)
                {
                    // FileMode.Create overwrites a file of the same name left by an earlier entry.
                    FileStream fsExtractedFile = new FileStream(tempWorkingName + tempDir + "\\" + fileName, FileMode.Create, FileAccess.Write, FileShare.Read);

                    // copy the extracted file to a temp. working directory
                    int size = 4096;
                    byte[] content = new byte[size];
                    int count = 0;
                    // The loop reads the current entry's data in 4096-byte blocks until Read
                    // returns 0, which marks the end of that entry, not of the archive.
                    // GetNextEntry then moves on to the next entry.
                    while (true)
                    {
                        count = zipinput.Read(content, 0, size);
                        if (count > 0)
                        {
                            fsExtractedFile.Write(content, 0, count);
                        }
                        else
                        {
                            break;
                        }
                    }

                    fsExtractedFile.Close();
                }// if 
            }// while

            // close in and out streams
            fsZipFile.Close();
            zipinput.Close();
        }

        /// <summary>
        /// Checks whether a path resolves to the base directory or a location below it.
        /// </summary>
        private static bool IsWithinDirectory(string baseDir, string path)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Both sides are made absolute and stripped of trailing separators before comparing,
            // so "C:\Temp\" and "C:\Temp" count as equal. An empty argument stands for the current
            // directory, because Path.GetFullPath rejects an empty string.
            string basePath = Path.GetFullPath(baseDir.Length == 0 ? Directory.GetCurrentDirectory() : baseDir).TrimEnd(separators);
            string fullPath = Path.GetFullPath(path.Length == 0 ? Directory.GetCurrentDirectory() : path).TrimEnd(separators);
            // Appending the separator before StartsWith keeps a sibling with a longer name from
            // matching. For example, "C:\TempX\a" is not inside "C:\Temp", because it does not
            // start with "C:\Temp\". The comparison ignores case, as Windows paths do.
            return fullPath.Equals(basePath, StringComparison.OrdinalIgnoreCase) ||
                   fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }



        /// <summary>
        /// Backup the CE
        /// </summary>
        /// <param name="garvarenCEIPAddress">GARVAREN CE ip address</param>
        /// <param name="destinationFileName">backup file name prefix</param>
        public void BackupCE(string garvarenCEIPAddress, string destinationFileName, Guid ceIndentifier)
        {
            // The backup runs only if the temp folder could be emptied. Otherwise the method does
            // nothing at all, and no splash screen or wait cursor appears.
            if (ClearTempWorkingDirectory())
            {
                Cursor.Current = Cursors.WaitCursor;

                // get remote dir, temp working dir, and local dir
                string sourceDir = GarvarenEnvironment.Current.CeUIConfigurationsPath;
                string parentDir = GarvarenEnvironment.Current.TempWorkingPath;
                string destDir = parentDir + "Configurations";

                // show splash screen
                SplashScreen.SplashScreen.ShowSplashScreen();

                try
                {
                    SplashScreen.SplashScreen.SetStatus(string.Format(Properties.Resources.IDS_RETRIEVING_CONFIGURATION, destinationFileName));

                    if (!Directory.Exists(parentDir))
                    {
                        Directory.CreateDirectory(parentDir);
                    }

                    // download the remote configurations directory
                    DownloadDirectory(garvarenCEIPAddress, sourceDir, destDir);


                    // get remote dir, temp working dir, and local dir
                    sourceDir = GarvarenEnvironment.Current.CeJobsPath;
                    destDir = parentDir + "Jobs";

                    SplashScreen.SplashScreen.SetStatus(string.Format(Properties.Resources.IDS_RETRIEVING_JOBS, destinationFileName));

                    if (!Directory.Exists(parentDir))
                    {
                        Directory.CreateDirectory(parentDir);
                    }

                    // download the remote jobs directory
                    DownloadDirectory(garvarenCEIPAddress, sourceDir, destDir);

                    // get remote dir, temp working dir, and local dir
                    sourceDir = GarvarenEnvironment.Current.CeUILicensePath;
                    destDir = parentDir + "License";

                    SplashScreen.SplashScreen.SetStatus(string.Format(Properties.Resources.IDS_RETRIEVING_LICENSE, destinationFileName));

                    if (!Directory.Exists(parentDir))
                    {
                        Directory.CreateDirectory(parentDir);
                    }

                    // download the remote license directory.
                    DownloadDirectory(garvarenCEIPAddress, sourceDir, destDir);

                    // tell the user the CE is now being backed up
                    SplashScreen.SplashScreen.SetStatus(string.Format(Properties.Resources.IDS_BACKING_UP, destinationFileName));


                    // save the temp. working directory as a zip file
                    DateTime dt = DateTime.Now;
                    string backupdir = GarvarenEnvironment.Current.BackupPath;

                    

                    // Builds a backup name from the prefix, the time down to the second and the CE
                    // identifier. For example, prefix "Line1" at 14:05:09 on 3 Feb 2011 gives
                    // "Line1_2011_02_03_14_05_09_<guid>.zip" inside BackupPath. The same DateTime
                    // is passed six times, once for each format item.
                    string destFileName = string.Format("{0}{1}_{2:yyyy}_{3:MM}_{4:dd}_{5:HH}_{6:mm}_{7:ss}_{8}.zip",
                        backupdir, destinationFileName, dt, dt, dt, dt, dt, dt, ceIndentifier.ToString());
                    if (!Directory.Exists(backupdir))
                    {
                        Directory.CreateDirectory(backupdir);
                    }

                    // Only the three downloaded folders are zipped. The archive is written
                    // directly under BackupPath.
                    if (Directory.Exists(parentDir))
                    {
                        ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipOutput = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(destFileName));

                        // SharpZipLib compression levels run from 0 (stored) to 9 (smallest).
                        zipOutput.SetLevel(5); // 5 out of 9, this is a good middle ground
                        // An empty relative name makes the top-level folders ("Configurations",
                        // "Jobs", "License") the roots of the archive. RestoreCE expects exactly
                        // these names under the temp working path after unzipping.
                        ZipDirectory(parentDir, "", zipOutput);
                        zipOutput.Finish();
                        zipOutput.Close();
                    }
                }
                catch (Exception ex)
                {
                    SplashScreen.SplashScreen.CloseForm();
                    MessageBox.Show(Properties.Resources.IDS_ERROR_BACKUP + "\r\n\r\n\"" + ex.Message + "\"", GarvarenEnvironment.Current.ProductName);
                }  

                // clear the temp. working directory
                ClearTempWorkingDirectory();

                // close the form
                SplashScreen.SplashScreen.CloseForm();

                Cursor.Current = Cursors.Default;
            }
        }



        /// <summary>
        /// Zip the directory structure specified to the output stream.
        /// </summary>
        /// <param name="tempWorkingName">directory to zip</param>
        /// <param name="directoryNameOnly">relative directory name inside the zip</param>
        /// <param name="s">zip output stream</param>
        private void ZipDirectory(string tempWorkingName, string directoryNameOnly, ICSharpCode.SharpZipLib.Zip.ZipOutputStream s)
        {
            // get subfolders and iterate through them
            string[] filenames = Directory.GetDirectories(tempWorkingName);
            if (filenames != null && filenames.Length > 0)
            {
                for (int i = 0; i < filenames.Length; i++)
                {
                    string relativeDir2 = Path.GetFileName(filenames[i]);
                    string tempDir = relativeDir2;

                    if (directoryNameOnly.Length > 0)
                    {
                        tempDir = directoryNameOnly + "\\" + relativeDir2;
                    }

                    // recursive call passing in current directory
                    ZipDirectory(tempWorkingName + "\\" + Path.GetFileName(filenames[i]), tempDir, s);


                }



            }

            // get all files from current folder
            filenames = Directory.GetFiles(tempWorkingName, "*.*");
            if (filenames != null && filenames.Length > 0)
            {
                for (int i = 0; i < filenames.Length; i++)
                {
                    // add files into zip
                    string fileName = Path.GetFileName(filenames[i]);
                    FileStream fileStream = File.OpenRead(tempWorkingName + "\\" + fileName);
                    // Each file is read into memory in full, because the CRC must be computed over
                    // the whole content before PutNextEntry writes the header. Memory use
                    // therefore grows with the largest file.
                    byte[] buffer = new byte[fileStream.Length];
                    fileStream.Read(buffer, 0, buffer.Length);

                    string fileNamePath = fileName;

                    if (directoryNameOnly.Length > 0)
                    {
                        fileNamePath = directoryNameOnly + "\\" + fileName;
                    }



                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fileNamePath);
                    entry.DateTime = DateTime.Now;
                    entry.Size = fileStream.Length;
                    fileStream.Close();

                    // use the CRC32 to check the integrity of the data on extraction
                    ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
                    crc.Reset();
                    crc.Update(buffer);
                    entry.Crc = crc.Value;
                    s.PutNextEntry(entry);

                    s.Write(buffer, 0, buffer.Length);

                    s.Flush();

                }
            }
        }


        /// <summary>
        /// Clear the contents of the specified directory
        /// </summary>
        /// <param name="directoryToClear">directory to delete</param>
        public static bool ClearDirectory(String directoryToClear)
        {
            bool operationSuccess = true;
            if (Directory.Exists(directoryToClear))
            {
                try
                {
                    Directory.Delete(directoryToClear, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Properties.Resources.IDS_UNABLE_TO_CLEAN_DIRECTORY + " " +
                                    directoryToClear + ".\r\n\r\n" + ex.Message, GarvarenEnvironment.Current.ProductName);
                    operationSuccess = false;
                }
            }
            return operationSuccess;
        }
        
        /// <summary>
        /// Clear what's in the temp working directory.
        /// </summary>
        public static bool ClearTempWorkingDirectory()
        {
            bool operationSuccess = true;
            string tempWorkingDirectory = GarvarenEnvironment.Current.TempWorkingPath;
            try
            {
                if (Directory.Exists(tempWorkingDirectory))
                {
                    Directory.Delete(tempWorkingDirectory, true);
                }

                if (!Directory.Exists(tempWorkingDirectory))
                {
                    Directory.CreateDirectory(tempWorkingDirectory);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.IDS_UNABLE_TO_CLEAN_TEMP_DIRECTORY + ", " +
                                tempWorkingDirectory + "\r\n\r\n" + ex.Message, GarvarenEnvironment.Current.ProductName);
                operationSuccess = false;
            }

            return operationSuccess;
        }
        



        /// <summary>
        /// Tries to get a ftp connection associated with some ip address.
        /// </summary>
        /// <param name="ipAddress">ip address of the ce</param>
        /// <returns>the connection</returns>
        private FtpSocket GetConnection(string ipAddress)
        {
            FtpSocket ftp = null;
            bool createConnection = true; 
            // The key is the address string exactly as given, so different spellings of the same
            // address get separate connections.
            if (m_connections.TryGetValue(ipAddress,out ftp))
            {
                createConnection = !ftp.IsConnected();
                if (createConnection)
                {
                    m_connections.Remove(ipAddress);
                }
            }
            if (createConnection)
            {
                // Every CE connection uses this fixed port.
                ftp = new FtpSocket(ipAddress, FPT_SOCKET_PORT);
                ftp.Connect();
                if (ftp.IsConnected())
                {
                    m_connections.Add(ipAddress,ftp);
                }
                else
                {
                    string errorMsg = String.Format("Unable to connect to {0}. Please make sure that Socket Server is running on UI", ipAddress);
                    Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(
                            Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", errorMsg));
                }
            }
            return ftp;
        }


        /// <summary>
        /// Test whether the socket server is running on CE
        /// </summary>
        /// <param name="ipAddress">ip address of the ce</param>
        /// <returns>true if connected</returns>
        internal bool IsConnected(System.Net.IPAddress ipAddress)
        {

            bool connected = false;
            FtpSocket ftp = GetConnection(ipAddress.ToString());
            if (ftp != null)
                connected = ftp.IsConnected();

            return connected;
        }
         


        /// <summary>
        /// Downloads a file from the ce to the computer.
        /// </summary>
        /// <param name="garvarenCEIPAddress">
        /// CE IP
        /// </param>
        /// <param name="sourceFile">
        /// Path of the file on garvaren
        /// </param>
        /// <param name="destDir">
        /// the path of the current directory on our system
        /// </param>
        /// <returns>true on success</returns>
        public bool DownloadFile(string garvarenCEIPAddress, string sourceFile, string destDir)
        {
            bool operationSuccess = false; 
            try
            {
                FtpSocket ftp = GetConnection(garvarenCEIPAddress);
                if (ftp.IsConnected())
                {
                    operationSuccess = ftp.DownloadFile(sourceFile, destDir);
                }
            }
            catch(Exception e)
            {
                string errorMessage =
                    String.Format("Exception occurred in DownloadFile. IP:{0}, sourceFile:{1}, destDir:{2}\nException:{3}",
                        garvarenCEIPAddress, sourceFile, destDir, e.Message);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent( 
                        Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", errorMessage));

                operationSuccess = false;
            }
            return operationSuccess;
        }

        
        /// <summary>
        /// Function to check if Removable Usb Device Exists or not.
        /// </summary>
        /// <returns>true if a ready removable drive exists</returns>
        public bool IsRemovableDriveExists()
        {
            bool result = false;
            
            DriveInfo[] drives = DriveInfo.GetDrives();
            
            foreach (DriveInfo drive in drives)
            {
                if (drive.IsReady && drive.DriveType == DriveType.Removable)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }



        /// <summary>
        /// Checks whether the user interface application is running on the ce.
        /// </summary>
        /// <param name="ipAddress">ip address of the ce</param>
        /// <param name="running">set to true if the application is running</param>
        /// <returns>true if the check could be made</returns>
        public bool CheckIfIPSCEUIRunning(string ipAddress, ref bool running)
        {
            bool result = false; 

            try
            {
                FtpSocket ftp = GetConnection(ipAddress);
                if (ftp.IsConnected())
                {
                    string str = "#NETCF_AGL_BASE_";
                    
                    string ceproductname = GarvarenEnvironment.Current.CeProductName;

                    running = ftp.IsApplicationRunning(str, ceproductname, false);
                    
                    result = true;
                    
                }
            }
            catch (Exception e)
            {
                string errorMessage =
                    String.Format("Exception occurred in CheckIfIPSCEUIRunning. IP:{0}\nException:{1}",
                        ipAddress,  e.Message);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent( 
                        Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", errorMessage));

                result = false;
            }
            return result;
        }



        /// <summary>
        /// Uploads a file to the garvaren CE.
        /// </summary>
        /// <param name="garvarenCEIPAddress">
        /// CE IP
        /// </param>
        /// <param name="sourceFile">
        /// Path of the file on our system
        /// </param>
        /// <param name="destDir">
        /// destination directory on the CE
        /// </param>
        /// <returns>true on success</returns>
        public bool UploadFile(string garvarenCEIPAddress, string sourceFile, string destDir)
        {
            bool operationSuccess = false;
            try
            {
                // A trailing "\\" is added so that the remote file path becomes destDir plus the
                // file name. For example, "\Jobs" and "a.ijs" give "\Jobs\a.ijs".
                if (!destDir.EndsWith("\\"))
                {
                    destDir += "\\";
                }
                string sourceFileName = Path.GetFileName(sourceFile);

                FtpSocket ftp = GetConnection(garvarenCEIPAddress);
                if (ftp.IsConnected())
                {
                    operationSuccess = ftp.UploadFile(sourceFile, destDir+sourceFileName);
                }
            }
            catch (Exception e)
            {
                string errorMessage =
                    String.Format("Exception occurred in DownloadFile. IP:{0}, sourceFile:{1}, destDir:{2}\nException:{3}",
                        garvarenCEIPAddress, sourceFile, destDir, e.Message);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent( 
                        Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", errorMessage));

                operationSuccess = false;
            }
            return operationSuccess;
        }



        /// <summary>
        /// Imports configurations from usb drive to configurations client. 
        /// Each configuration found on the usb drive replaces the local one.
        /// </summary>
        /// <param name="destinationDrive">
        /// Value of destination drive of the usb drive.
        /// </param>
        /// <return>
        /// true on success
        /// </return>
        public bool ImportConfigurationFromUSBDrive(string destinationDrive)
        {
            bool operationSuccess = true;
            try
            {
                //Get all directories in the usb drive of configurations.
                string usbConfigurationsPath = destinationDrive + GarvarenEnvironment.Current.USBConfigurationsPath;
                string localConfigurationsPath = GarvarenEnvironment.Current.ConfigurationsPath;
                // GetDirectories throws if the USB configurations folder is missing. That is
                // caught below and reported as an import failure.
                string[] usbConfigurations = Directory.GetDirectories(usbConfigurationsPath);
                if (usbConfigurations.Length == 0)
                {
                    UI.GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Properties.Resources.IDS_MISSING_USB_CONFIGURATION,
                                                       usbConfigurationsPath));
                    operationSuccess = false;
                }
                else
                {
                    //read all services from usb drive and replace or create new in local folder.
                    foreach (string service in usbConfigurations)
                    {
                        //Get service name.
                        string serviceName = Path.GetFileNameWithoutExtension(service);
                        string localServicePath = localConfigurationsPath + serviceName;
                        if (!localServicePath.EndsWith("\\"))
                        {
                            localServicePath += "\\";
                        }

                        //If services does not exist at local computer then no harm in doing 
                        //delete.
                        if (Directory.Exists(localServicePath))
                        {
                            Directory.Delete(localServicePath, true);
                        }

                        Directory.CreateDirectory(localServicePath);

                        //Copy all files in usb config service folder to local folder.
                        string[] allFiles = Directory.GetFiles(service);
                        foreach (string file in allFiles)
                        {
                            string fileName = Path.GetFileName(file);
                            // The target folder was just recreated empty, so File.Copy without
                            // overwrite cannot find an existing file.
                            File.Copy(file, localServicePath + fileName);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                string errorMessage = String.Format(Properties.Resources.ImportConfigurationException, e.Message);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(
                        Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", errorMessage));

                operationSuccess = false;
                UI.GARVARENMessageBox.ShowGARVARENMessageBox(errorMessage);
            }

            return operationSuccess;
        }

        /// <summary>
        /// Imports CE logs from usb drive to logs client.
        /// </summary>
        /// <param name="garvarenCEId">CE identifier</param>
        /// <param name="usbDrive">usb drive path</param>
        /// <returns>true on success</returns>
        public bool ImportLogsFromUSBDrive(string garvarenCEId, string usbDrive)
        {
            string usbLogPath = "";

            bool operationSuccess = true;
            try
            {
                //Usb logs path.
                usbLogPath = Path.Combine(usbDrive, GarvarenEnvironment.Current.USBLogsPath);
                usbLogPath = Path.Combine(usbLogPath, garvarenCEId);

                //If the sub directory of log directory does not exist
                //then create it.
                string localLogPath = Path.Combine(GarvarenEnvironment.Current.LogsPath, garvarenCEId);
                if (!Directory.Exists(localLogPath)) { Directory.CreateDirectory(localLogPath); }

                //check if any directories are there to import or not.
                string[] allDirectoriesToImport = Directory.GetDirectories(usbLogPath);
                if (allDirectoriesToImport.Length == 0)
                {
                    UI.GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Properties.Resources.IDS_MISSING_USB_LOGS, usbLogPath));
                    operationSuccess = false;
                }
                else
                {
                    //Logs are ready to import;
                    foreach (string dir in allDirectoriesToImport)
                    {
                        //Get directory name.
                        string directoryName = Path.GetFileNameWithoutExtension(dir);
                        string targetDirectoryPath = Path.Combine(localLogPath, directoryName);

                        //If directory does not exist then copie it to local folder.
                        if (!Directory.Exists(targetDirectoryPath))
                        {
                            TransferDirectory(dir, targetDirectoryPath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string errorMessage = String.Format(Properties.Resources.ImportLogsException, e.Message);
                Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(
                        Garvaren.Interface.Enums.GUILogType.LOG_LEVEL_ERROR, "FileTransfer", errorMessage));

                operationSuccess = false;
                // Any exception, not just a missing folder, is shown to the user as missing USB
                // logs. The real message goes only to the log.
                UI.GARVARENMessageBox.ShowGARVARENMessageBox(String.Format(Properties.Resources.IDS_MISSING_USB_LOGS, usbLogPath));
            }
            return operationSuccess;
        }

        /// <summary>
        /// Imports the logs from CE.
        /// </summary>
        /// <param name="garvarenCEIPAddress">GARVAREN CE ip address</param>
        /// <param name="garvarenCEGuid">CE identifier</param>
        /// <param name="garvarenCEName">CE name</param>
        /// <returns>true on success</returns>
        internal bool ImportLogs(string garvarenCEIPAddress, string garvarenCEGuid, string garvarenCEName)
        {
            string logsPath = Path.Combine(GarvarenEnvironment.Current.LogsPath, garvarenCEGuid);
            DateTime dateTime = DateTime.Now;
            // Each import gets its own time-stamped folder. For example, CE "Line1" at 14:05:09 on
            // 3 Feb 2011 gives "Line1_Logs_2011_02_03_14_05_09". Two imports in the same second
            // share a folder.
            string logsSubFolder = string.Format("{0}_Logs_{1}_{2:00}_{3:00}_{4:00}_{5:00}_{6:00}", garvarenCEName,
                dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);

            logsPath = Path.Combine(logsPath, logsSubFolder);

            if (!Directory.Exists(logsPath))
            {
                Directory.CreateDirectory(logsPath);
            }

            string ceLogsPath = GarvarenEnvironment.Current.CeLogsPath;
            return DownloadDirectory(garvarenCEIPAddress, ceLogsPath, logsPath);
        }

        /// <summary>
        /// Verifies the target platform for the CE update
        /// </summary>
        /// <param name="path">location of the CE.bin files</param>
        /// <param name="targetPlatform">target platform ID</param>
        /// <returns>true if the target platform is the same as the platform being updated</returns>
        private bool VerifyTargetPlatform(string path, PlatformID targetPlatform)
        {
            //Find the executable
            string[] files = Directory.GetFiles(path, "garvaren.*.exe");
            
            if (files.Length > 0)
            {
                try
                {
                    AssemblyChecker checker = new AssemblyChecker();

                    bool compiledForXP = checker.DesignedForEmbeddedXP(files[0]);

                    //Target is WinCE and the binaries are not compiled for XP
                    if (targetPlatform == PlatformID.WinCE && compiledForXP == false)
                    {
                        return true;
                    }
                    //Target is not WinCE and the binaries are compiled for XP
                    else if (targetPlatform != PlatformID.WinCE && compiledForXP == true)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }
    }
}
