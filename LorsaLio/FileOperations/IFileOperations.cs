using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorsaLio.FileOperations
{
    public interface IFileOperations
    {
        /// <summary>
        /// Gets a directory listing and returns it as a List of strings
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        List<string> GetDirectoryListing(StorageLocation location);
        /// <summary>
        /// Same as the StorageLocation overload but for any directory path.
        /// </summary>
        List<string> GetDirectoryListing(string locationFullPath);
        /// <summary>
        /// Returns the file's lines, one string per line.
        /// </summary>
        List<string> Read(StorageLocation location, string filename);
        List<string> Read(string fullPath);
        void WriteAllText(StorageLocation location, string filename, string text);
        /// <summary>
        /// Returns false when the write fails instead of throwing.
        /// </summary>
        bool WriteAllText(string fullPath, string text);
        bool DoesFileExist(string fullPath);
        /// <summary>
        /// Copies a file from its source file to the destinationFileName and location
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="location"></param>
        /// <param name="destinationFileName"></param>
        /// <returns>The full path of file copied to</returns>
        Task<string> CopyFile(string sourceFile, StorageLocation location, string destinationFileName, bool overwrite = true);
        /// <summary>
        /// Zips a list of files into a directory. It will overwrite a directory if it is already there. 
        /// </summary>
        /// <param name="filesToZipFullPaths"></param>
        /// <param name="zipFileToCreateFullPath"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        bool ZipFiles(List<string> filesToZipFullPaths, string zipFileToCreateFullPath, string password);
        /// <summary>
        /// Password must match the one given to ZipFiles.
        /// </summary>
        void UnzipFile(string fileToUnzip, string password, string extractionPath);
        void DeleteFile(string fileFullPath);

        /// <summary>
        /// Removes the directory and its contents.
        /// </summary>
        void DeleteDirectory(string directoryFullPath);
        /// <summary>
        /// Deletes all External Files
        /// </summary>
        /// <returns></returns>
        int DeleteExternalFiles();

        /// <summary>
        /// Joins the directory for the location with the file name; the file need not exist.
        /// </summary>
        string GetFullPath(StorageLocation location, string fileName);
        string GetDirectoryPath(StorageLocation location);

        /// <summary>
        /// Asynchronous, since access to external storage may first need a permission.
        /// </summary>
        Task<string> GetFullPathExternal(string fileName);
    }

    /// <summary>
    /// Values are fixed numbers so stored or passed values keep their meaning if members are
    /// reordered.
    /// </summary>
    public enum StorageLocation
    {
        Internal = 0,
        External = 1,
        /// <summary>
        /// Read-only location bundled with the app; writes are not expected to go here.
        /// </summary>
        ResourceOrAsset = 2
    }
}
