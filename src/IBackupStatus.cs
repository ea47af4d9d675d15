using System;

namespace BackupAPI
{
    /// <summary>
    /// The status object that the backup product's SpareCore.dll hosts as BackupAPI.BackupStatus
    /// </summary>
    public interface IBackupStatus
    {
        /// <summary>
        /// Gets the files status
        /// </summary>
        /// <param name="filesBackedUp">How many files already backed up</param>
        /// <param name="filesPendingForBackup">How many files left to backup</param>
        /// <param name="filesFailedToBackup">How many files failed to backup</param>
        void GetFilesStatus(out int filesBackedUp, out int filesPendingForBackup, out int filesFailedToBackup);

        /// <summary>
        /// Gets the storage status
        /// </summary>
        /// <param name="storageBytesUsed">How much backup uses</param>
        /// <param name="storageBytesCapacity">How much total backup has (0 if unlimited)</param>
        void GetStorageStatus(out long storageBytesUsed, out long storageBytesCapacity);

        /// <summary>
        /// Gets the account status
        /// </summary>
        /// <param name="StatusMessage">account status not in english</param>
        /// <param name="isActive">True if plan is active</param>
        void GetAccountStatus(out string StatusMessage, out bool isActive);

        /// <summary>
        /// Gets the last backup date
        /// </summary>
        DateTime GetLastBackupDate();
    }
}
