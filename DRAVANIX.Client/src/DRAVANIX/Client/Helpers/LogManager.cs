using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DRAVANIX.Client.Utilities;

namespace DRAVANIX.Client.Helpers
{
    /// <summary>
    /// Static logger with no locking: CurrentLogFile and countOfLogFile are shared by every caller,
    /// so concurrent calls can pick or create the same file.
    /// </summary>
    public static class LogManager
    {
        #region Private Members

        /// <summary>
        ///     creates number of log file for a day after reaching MAX_LOG_FILE_SIZE.
        /// </summary>
        private static int countOfLogFile;

        /// <summary>
        ///     Maximum size in byte.
        /// </summary>
        private const int MaxLogFileSize = 25000;

        private const string LogFolderName = "DebugLog";

        private static FileInfo CurrentLogFile;

        //file extension for file info
        private const string FileExtension = "*.log";
        private const string OpenSquqreBracket = "[";
        private const string CloseSquqreBracket = "]";
        private const string ThreadName = "thread : ";
        private const string Hypen = " - ";
        private const string Period = ".";
        private const string At = " at ";
        private const string OpenBracket = "(";
        private const string CloseBracket = ")";
        private const string ClassExtension = ".cs : ";

        #endregion

        #region Public Methods

        /// <summary>
        ///     Method to validate and log
        /// </summary>
        /// <param name="className">class name of method</param>
        /// <param name="methodNamestring">method name </param>
        /// <param name="classNamespace">namespace of class</param>
        /// <param name="message">message to log</param>
        public static void ValidateAndLog(string className, string methodNamestring, string classNamespace, string message)
        {
            // Setting is in kilobytes; multiplying by 1024 gives bytes, e.g. 500 becomes 512000.
            if (DRAVANIXSettings.Default.IsDebugLogEnabled)
            {
                //get Maximum size of Log File
                var maximumLogFileSize = DRAVANIXSettings.Default.MaximumLogFileSize * 1024;

                //get entry location of application.
                var applicationEntryPath = Assembly.GetEntryAssembly().Location;

                //get directory path of application entry location
                var directoryPathOfExecutable = Path.GetDirectoryName(applicationEntryPath);

                //checks whether the directory path or here bin folder is not null
                if (directoryPathOfExecutable != null)
                {
                    var logFolder = $"{directoryPathOfExecutable}\\{LogFolderName}";

                    //checks whether directory contains debugLog folder.
                    var debugLogDirectoryExist = Directory.GetDirectories(directoryPathOfExecutable).Any(x => x.Equals(logFolder));

                    // Compared with the exact string built above, so a folder name differing only
                    // in case or separator counts as missing and CreateDirectory runs again.
                    if (debugLogDirectoryExist)
                    {
                        //get latest log file if exist other wise create new log file and log messages in that log file
                        var files = Directory.GetFiles(logFolder, FileExtension).Select(logFile => new FileInfo(logFile)).ToList();

                        //Order the List by Date in descending Order.
                        files = files.OrderByDescending(x => x.CreationTime).ToList();

                        // Cleanup runs before choosing the current file, so the newest file stays
                        // unless it alone exceeds the folder limit.
                        if (files.Any())
                        {

                            //Delete old log file on the basis of Max folder size.
                            DeleteOldLogFile(files, maximumLogFileSize);

                            //get current log file from list.
                            CurrentLogFile = files.FirstOrDefault();

                            if (CurrentLogFile != null)
                            {
                                //get created time of file
                                var fileCreationTime = CurrentLogFile.CreationTime;

                                // A file from an earlier day is never appended to; each new day
                                // starts again at number 0.
                                if (fileCreationTime.Date.Equals(DateTime.Today))
                                {
                                    // MaxLogFileSize is a fixed 25000 bytes per file, separate
                                    // from the folder limit taken from settings.
                                    if (CurrentLogFile.Length >= MaxLogFileSize)
                                    {
                                        //file name is like dravanix-2016-11-23-0.log; split it on hypen (-),
                                        //take the value at index 4 without extension as the log file number
                                        //and continue with the next number.
                                        countOfLogFile = int.Parse(CurrentLogFile.Name.Split('-')[4].Split('.')[0]) + 1;
                                        CurrentLogFile = CreateNewLogFile(directoryPathOfExecutable);
                                    }
                                }
                                else
                                {
                                    // Resetting the count before creating a file makes the new
                                    // day's first name end in -0.log.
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
                            CurrentLogFile = CreateNewLogFile(directoryPathOfExecutable);
                        }
                    }
                    else
                    {
                        countOfLogFile = 0;
                        Directory.CreateDirectory(logFolder);
                        CurrentLogFile = CreateNewLogFile(directoryPathOfExecutable);
                    }
                    // Runs only after CurrentLogFile points to a file that exists for today.
                    LogMessage(className, methodNamestring, classNamespace, message);
                }
            }
        }

        /// <summary>
        ///     Method to delete log file.
        /// </summary>
        /// <param name="filesInDirectory">the file in directory.</param>
        /// <param name="maxLogFileSize">max log file size.</param>
        public static void DeleteOldLogFile(List<FileInfo> filesInDirectory, int maxLogFileSize)
        {
            //Sum all the file size in directory.
            var fileSize = filesInDirectory.Aggregate(0, (current, logFileInfo) => (int)logFileInfo.Length + current);
            // The list is sorted newest first, so Last() is the oldest file; each pass removes one
            // file and re-sums, e.g. files of 30, 20 and 15 KB against a 40 KB limit drop the 15
            // KB and then the 20 KB file.
            while (fileSize > maxLogFileSize)
            {
                //if logFileSize is greater than Maximum log file size delete the last log file.
                filesInDirectory.Last().Delete();
                // Removing the entry keeps the list in step with the folder, so the next sum and
                // Last() skip the deleted file.
                filesInDirectory.RemoveAt(filesInDirectory.Count - 1);

                //again sum all the file size in directory.
                fileSize = filesInDirectory.Aggregate(0, (current, logFileInfo) => (int)logFileInfo.Length + current);
            }
        }

        /// <summary>
        ///     Method to create new log file
        /// </summary>
        /// <param name="directoryPathOfExecutable">directory path of the executable.</param>
        /// <returns>Newly created file file</returns>
        private static FileInfo CreateNewLogFile(string directoryPathOfExecutable)
        {
            //name of the file 
            const string extension = ".log";
            // Must match LogFolderName, which ValidateAndLog uses to create the folder.
            const string logFileNamePrefix = "\\DebugLog\\dravanix-";
            var dateToday = DateTime.Today.ToString("yyyy-MM-dd");
            var hypen = "-";

            ////create name of file path with current date debug name and count of logfile for that day
            var logFilePath = directoryPathOfExecutable + logFileNamePrefix + dateToday + hypen + countOfLogFile + extension;

            //create new file
            using (File.Create(logFilePath))
            {
                // The using block closes the handle from File.Create so the later append can open
                // the file.
                return new FileInfo(logFilePath);
            }
        }

        /// <summary>
        ///     Method to delete logs from debug folder for a particular number of days.
        /// </summary>
        public static void DeleteLogsForParticularDays()
        {
            //number of days set from setting file.
            var keepLogsFordays = DRAVANIXSettings.Default.KeepLogsForDays;

            //date before of number of days in setting.
            var dateBeforeNumberOfDays = DateTime.Today.AddDays(-keepLogsFordays);

            //From method get list of all file in debug folder
            var filesInDirectory = GetFilesFromOfDirectory(LogFolderName);

            // Null means the log folder does not exist; nothing is deleted then.
            if (filesInDirectory != null && filesInDirectory.Any())
            {
                //each file in debug folder.
                foreach (var file in filesInDirectory)
                {
                    //if creation dat eis lesser than date of number of days in setting file, delete logs.
                    if (file.CreationTime.Date <= dateBeforeNumberOfDays)
                    {
                        File.Delete(file.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Log the messages.
        /// </summary>
        /// <param name="className">name of class.</param>
        /// <param name="methodName">name of method.</param>
        /// <param name="classNamespace">name of class Namespace.</param>
        /// <param name="message">name of message.</param>
        private static void LogMessage(string className, string methodName, string classNamespace, string message)
        {
            // Entry looks like [time]thread : 5 - Cls.Run at Ns.Cls.Run(Cls.cs : message); the
            // time uses the current culture's format.
            var content = OpenSquqreBracket + DateTime.Now + CloseSquqreBracket + ThreadName + Thread.CurrentThread.ManagedThreadId + Hypen +
                          className + Period + methodName + At +
                          classNamespace + Period + className + Period + methodName + OpenBracket + className +
                          ClassExtension + message + CloseBracket;
            // AppendAllText opens and closes the file for each entry, so nothing stays buffered
            // between calls.
            File.AppendAllText(CurrentLogFile.FullName, content + Environment.NewLine);
        }

        /// <summary>
        /// Returns files newest first by creation time, or null when the folder is absent, never an
        /// empty list for a missing folder.
        /// </summary>
        public static List<FileInfo> GetFilesFromOfDirectory(string logFolderName)
        {
            var applicationEntryPath = Assembly.GetEntryAssembly().Location;
            var directoryPathOfExecutable = Path.GetDirectoryName(applicationEntryPath);
            if (directoryPathOfExecutable != null && Directory.GetDirectories(directoryPathOfExecutable).Any(x => x.Equals(directoryPathOfExecutable + "\\" + logFolderName)))
            {
                return Directory.GetFiles(directoryPathOfExecutable + "\\" + logFolderName, FileExtension).Select(logFile => new FileInfo(logFile)).ToList().OrderByDescending(x => x.CreationTime).ToList();
            }
            return null;
        }

        #endregion
    }
}
