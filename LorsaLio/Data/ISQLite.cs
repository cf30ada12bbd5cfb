using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorsaLio.Data
{
    public interface ISQLite
    {
        /// <summary>
        /// Full path of the main database file on the device.
        /// </summary>
        string DatabaseFullPath { get; }

        /// <summary>
        /// gets the (main) connection. It retrieves the main if the current connection is not 
        /// the main connection.
        /// </summary>
        /// <returns></returns>
        Task<SQLiteConnection> GetConnection();

        /// <summary>
        /// gets the external connection from the External directory and
        /// returns it if only one file is present. If there is more than
        /// one file present then a NULL is returned. If no file is present
        /// then a NULL is returned.
        /// </summary>
        /// <returns></returns>
        Task<SQLiteConnection> GetExternalConnectionIfPresent(); // SQLiteConnection is nullable!

        /// <summary>
        /// For emailing the database. Copies the database from the Internal to the External storage and
        /// renames the external copy with a .backup into the rest of the copy that has been
        /// renamed with a .Backup
        ///
        /// Returns a list of the file full paths of the backup
        /// </summary>
        /// <param name="tabletAndDateString"></param>
        /// <returns>List<string> of file names</returns>
        Task<List<string>> CopyForEmailing(string tabletAndDateString);

        /// <summary>
        /// Restores a database to external storage
        /// </summary>
        /// <param name="backupFileFullPath"></param>
        /// <returns></returns>
        Task RestoreBackupDatabase(List<string> backupFileFullPath);

        /// <summary>
        /// Drops the cached connection so the next GetConnection opens a new one, as needed after
        /// deleting or restoring the database.
        /// </summary>
        void ClearConnection();

        /// <summary>
        /// Deletes all External Database files
        /// </summary>
        /// <returns></returns>
        int DeleteExternalDatabaseCopies(); // returns the number of files deleted.


        /// <summary>
        /// Close the connection with ClearConnection first so no open handle keeps the file in use.
        /// </summary>
        void DeleteDatabase();
    }
}
