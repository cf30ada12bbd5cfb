/*
 * Provides the app's SQLite database on Android. A nullable setting chooses internal or external
 * app storage, and the file name is built from the configured base name and extension. One static
 * connection is cached for all instances: GetConnection opens it lazily, asking for storage
 * permission when the database is external, and ClearConnection or DeleteDatabase drop it so the
 * next call reopens. CopyForEmailing and RestoreBackupDatabase move the main file together with
 * its -shm and -wal companions, using FileOperationsAndroid for paths and copies.
 */
using SQLite;
using System;
using Xamarin.Forms;
using LorsaLio.Data;
using System.Threading.Tasks;
using System.IO;
using LorsaLio.AppStructure;
using LorsaLio.FileOperations;
using Debug = System.Diagnostics.Debug;
using System.Collections.Generic;

using Android.OS;
using LorsaLio.Droid.FileOperations;

namespace LorsaLio.Droid.Data
{
    public class SQLiteAndroid : ISQLite
    {
        /// <summary>
        /// Static, so every instance shares one connection. GetConnection sets it, and
        /// ClearConnection and DeleteDatabase reset it.
        /// </summary>
        static SQLiteConnection myConnection;
        public string DatabaseFullPath => Path.Combine(DocPath, DatabaseName);

        /// <summary>
        /// Resolving this path may create the parent of the storage folder as a side effect.
        /// </summary>
        protected string DocPath => FileOperationsAndroid.GetAndCreateFilePath(DatabaseLocation);

        static StorageLocation DatabaseLocation
        {
            get
            {
                // A null setting counts as false, so the database stays internal unless the flag
                // is set to true.
                if (ApplicationSpecific.PlaceDatabaseInExternalStorage.HasValue 
                    && ApplicationSpecific.PlaceDatabaseInExternalStorage.Value)
                {
                    return StorageLocation.External;
                }
                return StorageLocation.Internal;
            }
        }

        static string DatabaseName => ApplicationSpecific.DatabaseNameBase + ApplicationSpecific.DatabaseNameExtension;

        /// <summary>
        /// Two calls made at the same time can each create a connection; the first one kept is
        /// returned to both and the other is closed. A null result, when permission is refused, is
        /// not cached, so the next call asks again.
        /// </summary>
        public async Task<SQLiteConnection> GetConnection()
        {
            var toReturn = myConnection;
            if (toReturn is null)
            {
                toReturn = await CreateConnection(DatabaseName);
                // The new connection is stored only if the field is still null. A non-null return
                // means another call stored its connection first.
                var kept = System.Threading.Interlocked.CompareExchange(ref myConnection, toReturn, null);
                if (kept != null)
                {
                    // toReturn is null when permission was refused, and the ?. then skips the
                    // close.
                    toReturn?.Close();
                    toReturn = kept;
                }
            }
            return toReturn;
        }

        public Task<SQLiteConnection> GetExternalConnectionIfPresent()
        {
            return null;
        }

        public async Task<List<string>> CopyForEmailing(string tabletAndDateString)
        {
            // The caller's text goes between the base name and the extension, so each copy carries
            // it in its file name.
            string fileName = ApplicationSpecific.DatabaseNameBase + tabletAndDateString + ApplicationSpecific.DatabaseNameExtension;
            var fileService = new FileOperationsAndroid();

            var returnList = new List<string>();
            // In SQLite WAL mode, committed changes can sit in the -wal file and its -shm index
            // beside the database. They are copied when present so the copy holds the full data,
            // and the main file's path is added last to the returned list.
            if (File.Exists(DatabaseFullPath + "-shm"))
            {
                string finalLocation = await fileService.CopyFile(DatabaseFullPath + "-shm", StorageLocation.External, fileName + "-shm", true);
                returnList.Add(finalLocation);
            }
            if (File.Exists(DatabaseFullPath + "-wal"))
            {
                string finalLocation = await fileService.CopyFile(DatabaseFullPath + "-wal", StorageLocation.External, fileName + "-wal", true);
                returnList.Add(finalLocation);
            }
            // Overwrite is true, so an earlier copy with the same name is replaced.
            string toReturn = await fileService.CopyFile(DatabaseFullPath, StorageLocation.External, fileName, true);
            returnList.Add(toReturn);
            return returnList;
        }

        public async Task RestoreBackupDatabase(List<string> backupFileFullPaths)
        {
            try
            {
                System.Console.WriteLine("Entering RestoreBackupDatabase");
                DataHelpers.ClearConnection();
                // The "yyyyMMdd_HHmm" stamp has minute resolution. Two restores in the same minute
                // use the same name, and the second overwrites the first because CopyFile
                // overwrites by default.
                var mostRecentDbName = ApplicationSpecific.DatabaseNameBase + DateTime.Now.ToString("yyyyMMdd_HHmm") + ApplicationSpecific.DatabaseNameExtension;
                FileOperationsAndroid fileService = new FileOperationsAndroid();
                // Every -shm and -wal file in the database folder is deleted, not only this
                // database's. The restored main file is then not paired with the old database's
                // journal.
                var databaseDirectoryFiles = Directory.GetFiles(fileService.GetDirectoryPath(DatabaseLocation));
                foreach (var curFile in databaseDirectoryFiles)
                {
                    System.Console.WriteLine("Found file in database path files: " + curFile);
                    if (curFile.EndsWith("-shm") || curFile.EndsWith("-wal"))
                    {
                        File.Delete(curFile);
                    }
                }

                // Keeps the current database under the timestamped name before it is deleted. If
                // the file is missing, CopyFile returns an empty string and nothing is saved.
                await fileService.CopyFile(DatabaseFullPath, DatabaseLocation, mostRecentDbName);
                DeleteDatabase();
                foreach (var curFileToCopy in backupFileFullPaths)
                {
                    // The destination is chosen by suffix. Any path not ending in -shm or -wal
                    // overwrites the main file, so when several such paths are given, the last one
                    // wins.
                    if (curFileToCopy.EndsWith("-shm"))
                    {
                        File.Copy(curFileToCopy, DatabaseFullPath + "-shm", true);
                    }
                    else if (curFileToCopy.EndsWith("-wal"))
                    {
                        File.Copy(curFileToCopy, DatabaseFullPath + "-wal", true);
                    }
                    else
                    {
                        File.Copy(curFileToCopy, DatabaseFullPath, true);
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                // Logs the failure and rethrows it, so the caller still sees that the restore did
                // not complete.
                throw;
            }
        }

        public void ClearConnection()
        {
            // Closing before clearing lets the next GetConnection open a fresh connection to
            // whatever file is then on disk.
            myConnection?.Close();
            myConnection = null;
        }

        public void DeleteDatabase()
        {
            FileOperationsAndroid fileService = new FileOperationsAndroid();
            fileService.DeleteFile(Path.Combine(DocPath, DatabaseName));
            // Dropping the cached reference makes the next GetConnection create a new database
            // file, because the Create flag is set.
            myConnection = null;
        }

        public int DeleteExternalDatabaseCopies()
        {
            System.Console.WriteLine("Entering DeleteExternalDatabaseCopies");
            FileOperationsAndroid fileService = new FileOperationsAndroid();
            var fileList = fileService.GetDirectoryListing(StorageLocation.External);
            int totalDeletedFiles = 0;
            foreach (var curFileName in fileList)
            {
                // Only names ending in the database extension are deleted and counted. An entry
                // containing the live database's full path is skipped. Its -shm and -wal files
                // don't end in the extension, so they also stay. For example, three copies plus
                // the live file return 3.
                if (curFileName.EndsWith(ApplicationSpecific.DatabaseNameExtension) && !curFileName.Contains(DatabaseFullPath))
                {
                    fileService.DeleteFile(curFileName);
                    totalDeletedFiles++;
                }
            }
            System.Console.WriteLine("Leaving DeleteExternalDatabaseCopies");
            return totalDeletedFiles;
        }

        protected async Task<SQLiteConnection> CreateConnection(string fileName)
        {
            if (DatabaseLocation == StorageLocation.External)
            {
                // Permission is asked each time a connection is created in external mode, since a
                // null result is never cached.
                bool verified = await NavigationPageHelper.Instance.RequestPermission(new Xamarin.Essentials.Permissions.StorageWrite(),
                    "Storage Permission Required", "Database is stored in external storage.");
                if (!verified)
                {
                    return null;
                }
            }
            // Create makes the file if it is missing. FullMutex opens the connection in serialized
            // mode, so the one shared connection can be used from several threads.
            return new SQLiteConnection(Path.Combine(DocPath, fileName),
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
        }
    }
}
