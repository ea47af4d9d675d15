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
        /// The runtime hands back an assembly already loaded under the same name, so the stand-in
        /// keeps one folder for the whole run and only its status file changes.
        /// </summary>
        private static readonly string StandInFolder = NewFolder();

        private const string Status =
            "filesBackedUp=11\nfilesPendingForBackup=22\nfilesFailedToBackup=3\n" +
            "storageBytesUsed=5000000000\nstorageBytesCapacity=7000000000\n" +
            "StatusMessage=Plan aktiv\nisActive=true\nlastBackupDate=2026-11-30T22:15:00\n";

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Points PROGRAMFILES(X86) at the folder, re-runs Business's check and returns the path it
        /// looks in for SpareCore.dll.
        /// </summary>
        private static string PointAt(string folder)
        {
            Environment.SetEnvironmentVariable("PROGRAMFILES(X86)", folder);
            Reload();
            return (string)typeof(Business).GetField("_assemblyPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static void Reload()
        {
            typeof(Business).TypeInitializer.Invoke(null, null);
        }

        private static void Lay(string dll, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(dll, path, true);
        }

        /// <summary>
        /// Lays the built stand-in and its status file where Business looks, and lets Business load it.
        /// </summary>
        private static void LayStandIn()
        {
            string path = PointAt(StandInFolder);
            Lay(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SpareCore.dll"), path);
            File.WriteAllText(Path.ChangeExtension(path, ".status"), Status);
            Reload();
        }

        [Fact]
        public void UnavailableWhenTheAssemblyIsMissingOrLacksTheType()
        {
            string path = PointAt(NewFolder());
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
            path = PointAt(NewFolder());
            Lay(typeof(Business).Assembly.Location, path);
            Reload();
            Assert.False(Business.IsBackupStatusAvailable);

            // A file that is no assembly, and a BackupAPI.BackupStatus that is no IBackupStatus
            path = PointAt(NewFolder());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "no assembly");
            Reload();
            Assert.False(Business.IsBackupStatusAvailable);
            path = PointAt(NewFolder());
            Lay(typeof(BusinessTests).Assembly.Location, path);
            Reload();
            Assert.False(Business.IsBackupStatusAvailable);
        }

        [Fact]
        public void GetFilesInfoHandsBackPendingBeforeBackedUp()
        {
            LayStandIn();
            Business.GetFilesInfo(out int pending, out int backedUp, out int failed);
            Assert.Equal(new[] { 22, 11, 3 }, new[] { pending, backedUp, failed });
        }

        [Fact]
        public void GetStorageInfoHandsBackUsedAndCapacity()
        {
            LayStandIn();
            Business.GetStorageInfo(out long used, out long capacity);
            Assert.Equal(new[] { 5000000000L, 7000000000L }, new[] { used, capacity });
        }

        [Fact]
        public void GetAccountStatusHandsBackMessageAndActive()
        {
            LayStandIn();
            Business.GetAccountStatus(out string message, out bool isActive);
            Assert.Equal("Plan aktiv", message);
            Assert.True(isActive);
        }

        [Fact]
        public void GetLastBackupDateHandsBackTheDate()
        {
            LayStandIn();
            Business.GetLastBackupDate(out DateTime date);
            Assert.Equal(new DateTime(2026, 11, 30, 22, 15, 0), date);
        }
    }
}

namespace BackupAPI
{
    /// <summary>Holds the API's type name without implementing IBackupStatus.</summary>
    public class BackupStatus
    {
    }
}
