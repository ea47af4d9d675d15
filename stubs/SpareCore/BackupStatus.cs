// Stand-in for the backup product's SpareCore.dll, whose host program is not here. Each call reads
// the product's state from SpareCore.status beside this DLL: one name=value a line, the names being
// IBackupStatus's parameter names, lastBackupDate in ISO 8601.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace BackupAPI
{
    public class BackupStatus : IBackupStatus
    {
        /// <summary>
        /// Reads SpareCore.status beside this assembly into a name to value map
        /// </summary>
        private static Dictionary<string, string> ReadStatus()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string statusPath = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".status");
            foreach (string line in File.ReadAllLines(statusPath))
            {
                int equals = line.IndexOf('=');
                if (equals >= 0)
                    values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return values;
        }

        public void GetFilesStatus(out int filesBackedUp, out int filesPendingForBackup, out int filesFailedToBackup)
        {
            Dictionary<string, string> status = ReadStatus();
            filesBackedUp = int.Parse(status["filesBackedUp"], CultureInfo.InvariantCulture);
            filesPendingForBackup = int.Parse(status["filesPendingForBackup"], CultureInfo.InvariantCulture);
            filesFailedToBackup = int.Parse(status["filesFailedToBackup"], CultureInfo.InvariantCulture);
        }

        public void GetStorageStatus(out long storageBytesUsed, out long storageBytesCapacity)
        {
            Dictionary<string, string> status = ReadStatus();
            storageBytesUsed = long.Parse(status["storageBytesUsed"], CultureInfo.InvariantCulture);
            storageBytesCapacity = long.Parse(status["storageBytesCapacity"], CultureInfo.InvariantCulture);
        }

        public void GetAccountStatus(out string StatusMessage, out bool isActive)
        {
            Dictionary<string, string> status = ReadStatus();
            StatusMessage = status["StatusMessage"];
            isActive = bool.Parse(status["isActive"]);
        }

        public DateTime GetLastBackupDate()
        {
            return DateTime.Parse(ReadStatus()["lastBackupDate"], CultureInfo.InvariantCulture);
        }
    }
}
