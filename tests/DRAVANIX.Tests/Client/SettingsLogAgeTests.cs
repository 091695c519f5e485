/*
 * Checks that DRAVANIXLogManager.DeleteLogsForParticularDays removes old files from the DebugLog
 * folder under the manager's executable directory. Before each test that directory is redirected
 * through reflection to a fresh temporary folder; afterwards it is reset, and the folder is
 * deleted.
 */
using System;
using System.IO;
using System.Reflection;
using DRAVANIX.Core;
using Xunit;

namespace DRAVANIX.Tests.Client
{
    // The log age the settings keep; the client applies it at start.
    public class SettingsLogAgeTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dravanix-age-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// GetField returns null if this private static field is renamed, and the constructor then
        /// throws a NullReferenceException.
        /// </summary>
        private readonly FieldInfo directoryField = typeof(DRAVANIXLogManager).GetField("directoryPathOfExecutable", BindingFlags.NonPublic | BindingFlags.Static);

        public SettingsLogAgeTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "DebugLog"));
            directoryField.SetValue(null, folder);
        }

        public void Dispose()
        {
            // The field is static, so clearing it keeps later tests from using the deleted folder.
            directoryField.SetValue(null, null);
            Directory.Delete(folder, true);
        }

        private string LogFile(string name, int daysOld)
        {
            string path = Path.Combine(folder, "DebugLog", name);
            File.WriteAllText(path, "x");
            // Both the creation and the last-write time are set, so the test holds whichever one
            // the manager reads; noon keeps each file well inside its day.
            DateTime time = DateTime.Today.AddDays(-daysOld).AddHours(12);
            File.SetCreationTime(path, time);
            File.SetLastWriteTime(path, time);
            return path;
        }

        [Fact]
        public void LogsOlderThanTheDaysKeptAreDeleted()
        {
            string old = LogFile("dravanix-old-0.log", 7);
            string recent = LogFile("dravanix-recent-0.log", 6);
            string today = LogFile("dravanix-today-0.log", 0);

            // With ages of 7, 6 and 0 days and 7 days kept, only the 7-day-old file goes: a file
            // exactly the count old is deleted, and one a day younger stays.
            DRAVANIXLogManager.DeleteLogsForParticularDays(7);

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(today));
        }
    }
}
