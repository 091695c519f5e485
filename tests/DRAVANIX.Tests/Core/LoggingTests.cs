using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DRAVANIX.Core;
using DRAVANIX.Core.Logger;
using Xunit;

namespace DRAVANIX.Tests.Core
{
    // Job 22: the logger writes to the DebugLog folder beside the program while debug logging is on.
    public class LoggingTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dravanix-log-" + Guid.NewGuid().ToString("N"));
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
            Assert.False(Directory.Exists(Path.Combine(folder, "DebugLog")));

            DRAVANIXUserSettings.Default.IsDebugLogEnabled = true;
            Logger.Instance.LogError("tunnel {0} failed", "A");

            var file = LogFiles().Single();
            Assert.Equal("dravanix-" + DateTime.Today.ToString("yyyy-MM-dd") + "-0.log", Path.GetFileName(file));
            var text = File.ReadAllText(file);
            Assert.Contains("[ERROR]", text);
            Assert.Contains("tunnel A failed", text);
        }

        [Fact]
        public void FeedbackArchiveHoldsTheMergedLogs()
        {
            DRAVANIXUserSettings.Default.IsDebugLogEnabled = true;
            Logger.Instance.LogError("for feedback");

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
