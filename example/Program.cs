/*
 * Reports the backup product's state on the console through Business. When the status object is
 * available, it prints file counts, storage, account and last backup date; otherwise it makes one
 * getter call only to print why loading failed.
 */
using System;
using BackupAPI;

namespace Example
{
    /// <summary>
    /// Asks the installed backup product how its backup stands, as a caller of BackupAPI would
    /// </summary>
    class Program
    {
        static void Main()
        {
            Console.WriteLine("IsBackupStatusAvailable: " + Business.IsBackupStatusAvailable);
            if (Business.IsBackupStatusAvailable)
            {
                // Business hands back pending first and backed up second, the reverse of the order
                // in IBackupStatus.GetFilesStatus.
                Business.GetFilesInfo(out int pending, out int backedUp, out int failed);
                Console.WriteLine("Files pending: " + pending + ", backed up: " + backedUp + ", failed: " + failed);
                Business.GetStorageInfo(out long used, out long capacity);
                Console.WriteLine("Bytes used: " + used + ", capacity: " + capacity);
                Business.GetAccountStatus(out string message, out bool isActive);
                Console.WriteLine("Account status: " + message + ", active: " + isActive);
                Business.GetLastBackupDate(out DateTime lastBackupDate);
                Console.WriteLine("Last backup: " + lastBackupDate.ToString("s"));
            }
            else
            {
                try
                {
                    // The result is unused; the call is made for the exception it throws when
                    // Business could not load the status object.
                    Business.GetLastBackupDate(out DateTime lastBackupDate);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message + " " + e.InnerException.Message);
                }
            }
        }
    }
}
