/*
 * Checks the logger's debug-log files. They are written only while IsDebugLogEnabled is set, named
 * by date and a sequence number, moved on to a new file when one fills, and pruned oldest first
 * against MaximumLogFileSize. MergeAllFilesForFeedback bundles them into a zip. Each test points
 * the log manager's private static directoryPathOfExecutable field at its own temp folder by
 * reflection. Dispose turns debug logging off, clears the field and deletes the folder, since both
 * the settings and the field are shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DRAVANIX.Core;
using DRAVANIX.Core.Logger;
using Xunit;

namespace DRAVANIX.Tests.Core
{
    // The logger writes to the DebugLog folder beside the program while debug logging is on.
    public class LoggingTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dravanix-log-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static field, so SetValue is called with a null target; its value decides where the
        /// DebugLog folder is made.
        /// </summary>
        private readonly FieldInfo directoryField = typeof(DRAVANIXLogManager).GetField("directoryPathOfExecutable", BindingFlags.NonPublic | BindingFlags.Static);

        public LoggingTests()
        {
            Directory.CreateDirectory(folder);
            directoryField.SetValue(null, folder);
        }

        public void Dispose()
        {
            DRAVANIXUserSettings.Default.IsDebugLogEnabled = false;
            directoryField.SetValue(null, null);
            Directory.Delete(folder, true);
        }

        private string[] LogFiles() => Directory.GetFiles(Path.Combine(folder, "DebugLog"), "*.log");

        [Fact]
        public void ErrorIsWrittenToTodaysLogFileOnlyWhileDebugLogIsEnabled()
        {
            DRAVANIXUserSettings.Default.IsDebugLogEnabled = false;
            Logger.Instance.LogError("not written {0}", "1");
            // With logging off not even the folder appears; the first enabled write creates it.
            Assert.False(Directory.Exists(Path.Combine(folder, "DebugLog")));

            DRAVANIXUserSettings.Default.IsDebugLogEnabled = true;
            Logger.Instance.LogError("tunnel {0} failed", "A");

            var file = LogFiles().Single();
            // Today's date plus sequence number 0 names the first file of the day.
            Assert.Equal("dravanix-" + DateTime.Today.ToString("yyyy-MM-dd") + "-0.log", Path.GetFileName(file));
            var text = File.ReadAllText(file);
            Assert.Contains("[ERROR]", text);
            Assert.Contains("tunnel A failed", text);
        }

        [Fact]
        public void FullFileStartsTheNextOneAndOldFilesGoPastTheSizeBudget()
        {
            DRAVANIXUserSettings.Default.IsDebugLogEnabled = true;
            var line = new string('x', 1000);
            // 26 lines of 1000 characters each fill the first file, so by the following message a
            // second file ending in -1 exists and receives it.
            for (int i = 0; i < 26; i++)
                Logger.Instance.LogError(line);
            Logger.Instance.LogError("next file");

            // The names differ only in the sequence digit, so sorting puts the -0 file before the
            // -1 file.
            var files = LogFiles().OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            Assert.EndsWith("-1.log", files[1]);
            Assert.Contains("next file", File.ReadAllText(files[1]));

            // 25 KB in all: the full first file is the oldest and goes.
            DRAVANIXUserSettings.Default.MaximumLogFileSize = 25;
            // Pruning happens on a write, so the next LogError applies the lower budget; the
            // finally puts back 1024 so other tests keep the normal limit.
            try
            {
                Logger.Instance.LogError("after pruning");
            }
            finally
            {
                DRAVANIXUserSettings.Default.MaximumLogFileSize = 1024;
            }
            Assert.EndsWith("-1.log", LogFiles().Single());
        }

        [Fact]
        public void FeedbackArchiveHoldsTheMergedLogs()
        {
            DRAVANIXUserSettings.Default.IsDebugLogEnabled = true;
            Logger.Instance.LogError("for feedback");

            // Returns the path of the archive it builds; the test opens it and expects exactly one
            // .log entry inside.
            var zip = DRAVANIXLogManager.MergeAllFilesForFeedback();

            Assert.True(File.Exists(zip));
            using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
            using (var reader = new StreamReader(archive.Entries.Single(e => e.Name.EndsWith(".log")).Open()))
            {
                Assert.Contains("for feedback", reader.ReadToEnd());
            }
        }
    }
}
