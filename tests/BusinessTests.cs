using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace BackupAPI.Tests
{
    /// <summary>
    /// Business decides availability once per process, so each test points PROGRAMFILES(X86) at a
    /// folder and re-runs its type initializer. The tests stay in this one class so xunit runs them
    /// one after the other.
    /// </summary>
    public class BusinessTests
    {
        /// <summary>
        /// Points PROGRAMFILES(X86) at a new temp folder, re-runs Business's check and returns the
        /// path it looks in for SpareCore.dll.
        /// </summary>
        private static string PointAtNewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("PROGRAMFILES(X86)", folder);
            Reload();
            return (string)typeof(Business).GetField("_assemblyPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static void Reload()
        {
            typeof(Business).TypeInitializer.Invoke(null, null);
        }

        [Fact]
        public void UnavailableWhenTheAssemblyIsMissingOrLacksTheType()
        {
            string path = PointAtNewFolder();
            Assert.False(Business.IsBackupStatusAvailable);
            Action[] getters =
            {
                () => Business.GetFilesInfo(out _, out _, out _),
                () => Business.GetStorageInfo(out _, out _),
                () => Business.GetAccountStatus(out _, out _),
                () => Business.GetLastBackupDate(out _),
            };
            foreach (Action getter in getters)
            {
                Exception e = Assert.Throws<Exception>(getter);
                Assert.Equal("Assembly not loaded!", e.Message);
                Assert.Contains(path, Assert.IsType<FileNotFoundException>(e.InnerException).Message);
            }

            // A DLL that does not hold BackupAPI.BackupStatus
            path = PointAtNewFolder();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(typeof(Business).Assembly.Location, path);
            Reload();
            Assert.False(Business.IsBackupStatusAvailable);
        }
    }
}
