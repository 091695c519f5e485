/*
 * Writes debug messages to dated, size-capped log files in a DebugLog folder beside the entry
 * executable, and bundles those files for feedback. ValidateAndLog runs its steps under one lock:
 * it finds the folder, prunes files by total size and by future creation dates, reuses today's
 * newest file or creates a numbered one, then appends the message. The static countOfLogFile must
 * be set before CreateNewLogFile, which builds the file name from it. CurrentLogFile holds the
 * file that the next append goes to. DeleteLogsForParticularDays and MergeAllFilesForFeedback read
 * the same folder through GetFilesFromOfDirectory, newest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace DRAVANIX.Core
{
    public static class DRAVANIXLogManager
    {
        /// <summary>
        /// Counter written into the next created file's name; 0 starts a new day or folder, and a
        /// rollover sets it to the current file's counter plus one.
        /// </summary>
        private static int countOfLogFile = 0;

        /// <summary>
        /// Bytes at which today's current file is left and a new numbered file is started; this is
        /// separate from the user-set cap on the whole folder.
        /// </summary>
        private const int MaxLogFileSize = 25000;

        private const string LogFolderName = "DebugLog";

        private static FileInfo CurrentLogFile;

        private const string FileExtension = "*.log";

        /// <summary>
        /// Caches the executable's directory once GetDirectoryLocation resolves it; ValidateAndLog
        /// and GetFilesFromOfDirectory declare locals of the same name that hide it.
        /// </summary>
        private static string directoryPathOfExecutable = null;

        /// <summary>
        /// Serialises ValidateAndLog so that pruning, choosing CurrentLogFile and appending from
        /// several threads do not interleave.
        /// </summary>
        private static object fileLocker = new object();
        /// <summary>
        /// Executed Function validate date for current date, if file exist it will we appended with the message. 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="className"></param>
        /// <param name="methodNamestring"></param>
        /// <param name="classNamespace"></param>
        public static void ValidateAndLog(string message, string className = "", string methodNamestring = "", string classNamespace = "")
        {
            // When the setting is off the call returns at once and touches no files.
            if (DRAVANIXUserSettings.Default.IsDebugLogEnabled)
            {
                lock (fileLocker)
                {
                    // The setting is in kilobytes and caps the total size of all log files, so a
                    // value of 500 gives 512000 bytes.
                    int maxLogFileSizeInBytes = DRAVANIXUserSettings.Default.MaximumLogFileSize * 1024;
                    string directoryPathOfExecutable = GetDirectoryLocation();
                    if (directoryPathOfExecutable != null)
                    {
                        // A match needs the executable folder joined with "DebugLog" by the
                        // platform's separator, which is the form Directory.GetDirectories returns.
                        if (Directory.GetDirectories(directoryPathOfExecutable).Any(x => x.Equals(Path.Combine(directoryPathOfExecutable, LogFolderName))))
                        {
                            List<FileInfo> filesInDirectory = Directory.GetFiles(directoryPathOfExecutable + "\\" + LogFolderName, FileExtension).Select(logFile => new FileInfo(logFile)).ToList();
                            // Newest first, so index 0 is the file to append to and the last entry
                            // is the oldest, which DeleteOldLogFile removes first.
                            filesInDirectory = filesInDirectory.OrderByDescending(x => x.CreationTime).ToList();
                            if (filesInDirectory.Any())
                            {
                                DeleteOldLogFile(filesInDirectory, maxLogFileSizeInBytes);
                                // Both prunes run before CurrentLogFile is chosen, so a deleted
                                // file is not picked as the append target.
                                DeleteInvalidFiles(filesInDirectory);
                                CurrentLogFile = filesInDirectory.FirstOrDefault();
                                // Only a file created today is reused; a newest file from an
                                // earlier day leads to a fresh file with counter 0.
                                if (CurrentLogFile != null && CurrentLogFile.CreationTime.Date.Equals(DateTime.Today))
                                {
                                    if (CurrentLogFile.Length >= MaxLogFileSize)
                                    {
                                        // The counter is the fifth dash-separated part of the
                                        // name. In "dravanix-2024-01-05-3.log" that part is 3, so
                                        // the next file gets 4. Names in another shape make this
                                        // throw.
                                        countOfLogFile = int.Parse(CurrentLogFile.Name.Split('-')[4].Split('.')[0]) + 1;
                                        CurrentLogFile = CreateNewLogFile(directoryPathOfExecutable);
                                    }
                                }
                                else
                                {
                                    countOfLogFile = 0;
                                    CurrentLogFile = CreateNewLogFile(directoryPathOfExecutable);
                                }
                            }
                            else
                            {
                                countOfLogFile = 0;
                                CurrentLogFile = CreateNewLogFile(directoryPathOfExecutable);
                            }
                        }
                        else
                        {
                            countOfLogFile = 0;
                            // The folder is missing on this path, so it is created before
                            // CreateNewLogFile writes into it.
                            Directory.CreateDirectory(directoryPathOfExecutable + "\\" + LogFolderName);
                            CurrentLogFile = CreateNewLogFile(directoryPathOfExecutable);
                        }
                        LogMessage(className, methodNamestring, classNamespace, message);
                    }
                }
            }
        }

        /// <summary>
        /// Files whose creation day lies after the current time are deleted from disk and removed
        /// from the caller's list, which ValidateAndLog reads next.
        /// </summary>
        private static void DeleteInvalidFiles(List<FileInfo> filesInDirectory)
        {
            List<FileInfo> filesToDelete = new List<FileInfo>();
            try
            {
                if (filesInDirectory != null && filesInDirectory.Any())
                {
                    foreach (FileInfo logFile in filesInDirectory)
                    {
                        if (logFile.CreationTime.Date > DateTime.Now)
                            filesToDelete.Add(logFile);
                    }
                    if (filesToDelete.Any())
                    {
                        // Deleting through a separate list avoids changing filesInDirectory while
                        // it is being enumerated; an exception from any delete is caught here and
                        // stops the remaining deletes.
                        filesToDelete.ForEach(f =>
                        {
                            f.Delete();
                            filesInDirectory.Remove(f);
                        });
                    }

                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes the oldest files, taken from the end of a newest-first list, until the summed
        /// lengths fit maxLogFileSize. With files of 300000, 200000 and 100000 bytes and a limit of
        /// 512000, the total 600000 is too large, so the 100000-byte file goes and 500000 ends the
        /// loop. The list is changed in place, so the caller sees only the kept files; an empty
        /// list sums to 0 and ends the loop.
        /// </summary>
        public static void DeleteOldLogFile(List<FileInfo> filesInDirectory, int maxLogFileSize)
        {
            var fileSize = filesInDirectory.Aggregate(0, (current, logFileInfo) => (int)logFileInfo.Length + current);
            while (fileSize > maxLogFileSize)
            {
                filesInDirectory.Last().Delete();
                filesInDirectory.RemoveAt(filesInDirectory.Count - 1);
                fileSize = filesInDirectory.Aggregate(0, (current, logFileInfo) => (int)logFileInfo.Length + current);
            }
        }

        /// <summary>
        /// Creates an empty file named from today's date and the current countOfLogFile, then
        /// returns its FileInfo.
        /// </summary>
        private static FileInfo CreateNewLogFile(string directoryPathOfExecutable)
        {
            string extensionOfLogFile = ".log";
            string prefixOfLogFile = "\\" + LogFolderName + "\\dravanix-";
            string dateOfLogFile = DateTime.Today.ToString("yyyy-MM-dd");
            string splitter = "-";
            // Produces names such as "<exe dir>\DebugLog\dravanix-2024-01-05-0.log". File.Create
            // empties an existing file with that name.
            string nameOfLogFile = directoryPathOfExecutable + prefixOfLogFile + dateOfLogFile + splitter + countOfLogFile + extensionOfLogFile;
            // The using block closes the handle at once, so later File.AppendAllText calls can
            // open the file.
            using (File.Create(nameOfLogFile)) { }
            return new FileInfo(nameOfLogFile);
        }

        /// <summary>
        /// Deletes log files whose creation day is on or before today minus daysToKeepLogs; with 7,
        /// a file created exactly seven days ago is deleted. A missing folder gives null and
        /// nothing is deleted.
        /// </summary>
        public static void DeleteLogsForParticularDays(int daysToKeepLogs)
        {
            var fileToKeepLimtingDate = DateTime.Today.AddDays(-daysToKeepLogs);
            List<FileInfo> fileInfoLog = GetFilesFromOfDirectory(LogFolderName);
            if (fileInfoLog != null && fileInfoLog.Any())
            {
                foreach (var file in fileInfoLog)
                {
                    if (file.CreationTime.Date <= fileToKeepLimtingDate)
                    {
                        File.Delete(file.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a feedback zip in DebugLog. A dated subfolder receives a copy of the client log
        /// from the user's application data, if that log exists, and one file holding every
        /// top-level log concatenated newest first. The subfolder is then zipped and the zip path
        /// returned.
        /// </summary>
        public static string MergeAllFilesForFeedback()
        {
            string folderPath = GetDirectoryLocation() + "\\" + LogFolderName;
            string folderpathForMerge = folderPath + "\\FeedBack_" + GetCurrentDateTimeForDebugLogs();
            if (!Directory.Exists(folderpathForMerge))
            {
                // CreateDirectory also creates DebugLog if it is absent, so
                // GetFilesFromOfDirectory below finds the folder and returns a list rather than
                // null.
                Directory.CreateDirectory(folderpathForMerge);
            }

            string mergedLogFilePath = folderpathForMerge + "\\" + "FeedBack_" + GetCurrentDateTimeForDebugLogs() + ".log";
            string zipPath = folderPath + "\\" + "FeedBack_" + GetCurrentDateTimeForDebugLogs() + ".zip";

            // to copy vpn logs from user profile folder
            var qbellLogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DRAVANIX\\qbeltLogs\\qbelt_client.log";
            if (File.Exists(qbellLogFilePath))
            {
                string fileDestPath = folderpathForMerge + "\\qbelt_client.log";
                // Overwrites any copy left by an earlier run on the same day.
                File.Copy(qbellLogFilePath, fileDestPath, true);
            }

            // for merging logFiles
            List<FileInfo> fileInfoLog = GetFilesFromOfDirectory(LogFolderName);
            // The merged file lives in the subfolder, and the file search covers only the top
            // level of DebugLog, so the merged output is never read back into itself.
            using (var output = File.Create(mergedLogFilePath))
            {
                foreach (var file in fileInfoLog)
                {
                    using (var input = File.OpenRead(file.FullName))
                    {
                        input.CopyTo(output);
                    }
                }
            }

            // Create a zip file from the directory and files
            if (File.Exists(zipPath))
                File.Delete(zipPath);
            // The zip is placed beside the folder being zipped, not inside it; an older zip with
            // the same day's name is removed first because CreateFromDirectory fails when the
            // target exists.
            ZipFile.CreateFromDirectory(folderpathForMerge, zipPath);
            // return zip absolute file path
            return zipPath;
        }

        /// <summary>
        /// Appends the message to the current log file.
        /// </summary>
        /// <param name="className"></param>
        /// <param name="methodName"></param>
        /// <param name="classNamespace"></param>
        /// <param name="message"></param>
        private static void LogMessage(string className, string methodName, string classNamespace, string message)
        {
            // Relies on CurrentLogFile having been set by ValidateAndLog in the same locked call.
            File.AppendAllText(CurrentLogFile.FullName, message + Environment.NewLine);
        }

        /// <summary>
        /// Returns the folder's .log files sorted newest first by creation time, or null when the
        /// entry directory is unknown or has no subfolder of that name.
        /// </summary>
        public static List<FileInfo> GetFilesFromOfDirectory(string logFolderName)
        {
            string directoryPathOfExecutable = GetDirectoryLocation();
            if (directoryPathOfExecutable != null && Directory.GetDirectories(directoryPathOfExecutable).Any(x => x.Equals(Path.Combine(directoryPathOfExecutable, logFolderName))))
            {
                return Directory.GetFiles(directoryPathOfExecutable + "\\" + logFolderName, FileExtension).Select(logFile => new FileInfo(logFile)).ToList().OrderByDescending(x => x.CreationTime).ToList();
            }

            return null;
        }

        /// <summary>
        /// Resolves the entry assembly's folder on the first call and reuses the cached value
        /// afterwards.
        /// </summary>
        private static string GetDirectoryLocation()
        {
            if (string.IsNullOrWhiteSpace(directoryPathOfExecutable))
                directoryPathOfExecutable = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            return directoryPathOfExecutable;
        }

        /// <summary>
        /// Date only, so every feedback run on the same day writes to the same folder and zip
        /// names.
        /// </summary>
        private static string GetCurrentDateTimeForDebugLogs()
        {
            return DateTime.Now.ToString("yyyy-MM-dd");
        }
    }
}
