using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace BackupAPI
{
    public class Business
    {
        #region Fields
        /// <summary>
        /// In a 32-bit process ProgramFiles already names the 32-bit folder; in a 64-bit process it
        /// names the 64-bit one, so the x86 folder is read from the environment instead. Either way
        /// the file is looked for under the 32-bit program folder.
        /// </summary>
        private static readonly string _assemblyPath = (System.IntPtr.Size == 4) ? string.Format(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\My Memory Center\\SpareCore.dll") : string.Format(
            Environment.ExpandEnvironmentVariables("%PROGRAMFILES(X86)%") + "\\My Memory Center\\SpareCore.dll");
        private static readonly string API_ID = "BackupAPI.BackupStatus";
        private static readonly string TEMP_APPDOMAIN = "tempLoad";

        private static bool _isBackupStatusAvailable = false;
        public static bool IsBackupStatusAvailable
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _isBackupStatusAvailable;
            }
        }

        private static IBackupStatus _backupStatus = null;

        #endregion
        #region Methods

        /// <summary>
        /// Gets the files information
        /// </summary>
        /// <param name="filesPendingForBackup">How many files left to backup</param>
        /// <param name="filesBackedUp">How many files already backed up</param>
        public static void GetFilesInfo(out int filesPendingForBackup, out int filesBackedUp, out int filesFailedToBackup)
        {
            throwIfNoAssembly();
            // The facade takes pending first and backed-up second, while the status object takes
            // them the other way round; keep this mapping when either signature changes.
            _backupStatus.GetFilesStatus(out filesBackedUp, out filesPendingForBackup, out filesFailedToBackup);
        }

        /// <summary>
        /// Gets the information about the storage
        /// </summary>
        /// <param name="storageBytesUsed">How much backup uses</param>
        /// <param name="storageBytesCapacity">How much total backup has (0 if unlimited)</param>
        public static void GetStorageInfo(out long storageBytesUsed, out long storageBytesCapacity)
        {
            throwIfNoAssembly();
            _backupStatus.GetStorageStatus(out storageBytesUsed, out storageBytesCapacity);
        }

        /// <summary>
        /// Gets the account status
        /// </summary>
        /// <param name="StatusMessage">account status not in english</param>
        /// <param name="isActive">True if plan is active</param>
        public static void GetAccountStatus(out string StatusMessage, out bool isActive)
        {
            throwIfNoAssembly();
            _backupStatus.GetAccountStatus(out StatusMessage, out isActive);
        }


        /// <summary>
        /// Gets the last backup date
        /// </summary>
        public static void GetLastBackupDate(out DateTime lastBackupDate)
        {
            throwIfNoAssembly();
            lastBackupDate = _backupStatus.GetLastBackupDate();
        }

        /// <summary>
        /// All availability is decided once, on first use of the class. If the file is missing, fails
        /// to load or lacks the type, the class stays unavailable for the life of the process and
        /// every getter throws.
        /// </summary>
        static Business()
        {
            _backupStatus = null;
            _isBackupStatusAvailable = false;

            bool spareCoreAssemblyExists = File.Exists(_assemblyPath);
            if (!spareCoreAssemblyExists)
            {
                return;
            }

            AssemblyName backupAPIAssemblyName = new AssemblyName();
            backupAPIAssemblyName.CodeBase = _assemblyPath;
            // Loading by CodeBase puts the assembly into the current domain, where it can never be
            // unloaded for the rest of the process. A file that fails to load leaves the class
            // unavailable.
            Assembly assembly = null;
            try
            {
                assembly = AppDomain.CurrentDomain.Load(backupAPIAssemblyName);
            }
            catch (Exception)
            {
                return;
            }
            // Passing false returns null instead of throwing when the type is absent, so a file
            // that does not host the API just leaves the class unavailable.
            Type backupStatusType = assembly.GetType(API_ID, false);
            if (backupStatusType != null)
            {
                // A type that does not implement IBackupStatus gives null and leaves the class
                // unavailable.
                _backupStatus = assembly.CreateInstance(API_ID) as IBackupStatus;
                _isBackupStatusAvailable = _backupStatus != null;
            }
            else
            {
                // This repeats the default set above, so the flag is true only when an instance
                // was created.
                _isBackupStatusAvailable = false;
            }
        }

        /// <summary>
        /// Every public getter calls this first, because _backupStatus is null whenever the flag is
        /// false.
        /// </summary>
        private static void throwIfNoAssembly()
        {
            if (!_isBackupStatusAvailable)
            {
                throw new Exception("Assembly not loaded!",
                    new FileNotFoundException("Could not load assembly in: " + _assemblyPath));
            }
        }


        /// <summary>
        /// Gets all files from a folder that have the .dll extension.
        /// </summary>
        /// <param name="folderPath">The folder path to get files from.</param>
        /// <returns>A string list containing all the .dll files found in the specified folder</returns>
        private static List<string> GetAssembliesInFolder(string folderPath)
        {
            List<string> files = new List<string>();

            // Any I/O error, such as a missing folder or denied access, yields an empty or partial
            // list instead of an exception.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(folderPath);

                FileInfo[] fileInfos = dir.GetFiles("*.dll");
                foreach (FileInfo fileInfo in fileInfos)
                    files.Add(fileInfo.FullName);
            }
            catch (Exception)
            {
            }

            return files;
        }

        /// <summary>
        /// Loads the assembly that contains the designated API class from the ProBackup Product into a specified AppDomain
        /// </summary>
        /// <param name="domain">AppDomain to load the assembly in</param>
        /// <param name="assemblyFilePath">Path to the assembly containing the API</param>
        /// <returns>The loaded assembly if all went fine, null otherwise</returns>
        private static Assembly LoadAssembly(AppDomain domain, string assemblyFilePath)
        {
            try
            {
                AssemblyName assemblyName = new AssemblyName();
                assemblyName.CodeBase = assemblyFilePath;

                // Returns null on any load failure, so callers only need a null check.
                Assembly assembly = domain.Load(assemblyName);
                return assembly;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Checks if an assembly containing BackupAPI API within the directory specified by a path
        /// </summary>
        /// <param name="assemblyDirectoryURL">Directory to check in</param>
        /// <returns>bool true if an API assembly exists in the provided directory, false otherwise</returns>
        private static bool AssemblyForBackupAPIExists(string assemblyDirectoryURL, out AssemblyName backupAPIAssemblyName)
        {
            AppDomainSetup setup = new AppDomainSetup();
            backupAPIAssemblyName = null;

            try
            {
                //get all dlls in directory
                List<string> assemblies = GetAssembliesInFolder(assemblyDirectoryURL);

                AppDomain domain;
                Assembly assembly;

                foreach (string assPath in assemblies)
                {
                    // Each candidate gets its own temporary domain so rejected assemblies can be
                    // unloaded. On a match the domain is left loaded and returned with.
                    domain = AppDomain.CreateDomain(TEMP_APPDOMAIN); //create a temporary domain to load the assembly in it

                    assembly = LoadAssembly(domain, assPath); // load the assembly
                    if (assembly != null)
                    {
                        Type backupStatusType = assembly.GetType(API_ID, false); //search for the type of the object in the assembly
                        if (backupStatusType != null) //2 conditions need to be met
                        {
                            // Returns a fresh, empty AssemblyName; the matched path is not copied
                            // into it.
                            backupAPIAssemblyName = new AssemblyName();
                            return true;
                        }
                        else
                        {
                            //type not found, unload the AppDomain
                            AppDomain.Unload(domain);
                            continue;
                        }
                    }
                    else
                    {
                        //assembly failed to load, unload the AppDomain
                        AppDomain.Unload(domain);
                        continue;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a domain that cannot be created or unloaded, is reported
                // as no API found.
                return false;
            }

            return false;
        }



        #endregion
    }
}
