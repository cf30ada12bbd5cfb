/*
 * Implements the platform file services for Android storage. Internal and bundled-asset files live
 * in the Personal folder, and external files live in the app's external files folder. External
 * access goes through a storage-permission prompt first. Bundled assets are copied out to local
 * storage on first request and reused afterwards. OpenPdfAndroid opens a PDF through a
 * FileProvider content URI in another app. ShowManualAndroid combines the permission prompt, a
 * copy from assets and that opener to display the manual, then deletes manuals listed as old.
 */
using Android.Content;
using AndroidX.Core.Content;
using Android.Widget;
using Ionic.Zip;
using LorsaLio.AppStructure;
using LorsaLio.FileOperations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Debug = System.Diagnostics.Debug;

namespace LorsaLio.Droid.FileOperations
{
    public class FileOperationsAndroid : IFileOperations
    {
        public List<string> GetDirectoryListing(StorageLocation location)
        {
            // The parent of the storage folder may be created first. The listing holds full paths
            // of files only, not subdirectories.
            string fullPath = GetAndCreateFilePath(location);

            var filesPresent = Directory.GetFiles(fullPath).ToList();
            return filesPresent;
        }
        public List<string> GetDirectoryListing(string locationFullPath)
        {
            // No folder is created here; a missing directory throws DirectoryNotFoundException.
            List<string> filesPresent = Directory.GetFiles(locationFullPath).ToList();
            return filesPresent;
        }

        public List<string> Read(StorageLocation location, string filename)
        {
            string storageDirectory = GetAndCreateFilePath(location);
            string readingFile = Path.Combine(storageDirectory, filename);
            return Read(readingFile);
        }
        public List<string> Read(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                // ToList reads every line now, which closes the file; ReadLines alone would keep
                // it open until enumerated. A missing file gives null, not an empty list.
                return File.ReadLines(fullPath).ToList();
            }
            return null;
        }

        public void WriteAllText(StorageLocation location, string filename, string text)
        {
            string storageDirectory = GetAndCreateFilePath(location);
            string writingFile = Path.Combine(storageDirectory, filename);
            // Unlike the full-path overload, errors here propagate to the caller.
            File.WriteAllText(writingFile, text);
        }
        public bool WriteAllText(string fullPath, string text)
        {
            try
            {
                File.WriteAllText(fullPath, text);
                return true;
            }
            catch(Exception)
            {
                // Any write failure is reported as false instead of an exception.
                return false;
            }
        }

        public bool DoesFileExist(string fileFullPath)
        {
            return File.Exists(fileFullPath);
        }

        public async Task<string> CopyFile(string sourceFile, StorageLocation location, string destinationFileName, bool overwrite = true)
        {
            if (!File.Exists(sourceFile))
            {
                // A missing source returns an empty string without touching the destination.
                return string.Empty;
            }

            string targetFileFullPath = string.Empty;
            if (location == StorageLocation.External)
            {
                // The External branch asks for storage permission through GetFullPathExternal.
                // Other locations build the path directly.
                targetFileFullPath = await GetFullPathExternal(destinationFileName);
            }
            else
            {
                string targetPath = GetAndCreateFilePath(location);
                targetFileFullPath = Path.Combine(targetPath, destinationFileName);
            }
            File.Copy(sourceFile, targetFileFullPath, overwrite);
            return targetFileFullPath;
        }

        public bool ZipFiles(List<string> filesToZipFullPaths, string zipFileToCreateFullPath, string password)
        {
            if (!filesToZipFullPaths.Any())
            {
                // An empty list returns false before any archive is created.
                return false;
            }
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.Password = password;
                    // DotNetZip applies Password and Encryption to entries added after they are
                    // set, so both come before AddFile. Each entry is then AES-256 encrypted with
                    // the password.
                    zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                    foreach (var file in filesToZipFullPaths)
                    {
                        if (File.Exists(file))
                        {
                            // An empty directory path puts the file at the archive root. Two
                            // inputs with the same file name then clash, DotNetZip throws, and the
                            // catch below handles it.
                            zip.AddFile(file, "");
                        }
                        else
                        {
                            // One missing file aborts the whole zip: nothing is saved, and the
                            // method returns false.
                            return false;
                        }
                    }

                    // -1 turns off parallel deflate, so compression runs on the calling thread.
                    zip.ParallelDeflateThreshold = -1;
                    zip.Save(zipFileToCreateFullPath);
                    return true;
                }
            }
            catch (Exception e)
            {
                ApplicationHelpers.NotifyUser("Zip Failed");
                // The user is told about the failure first. HandleException then decides: true
                // returns false, otherwise the exception is rethrown.
                if (ApplicationHelpers.HandleException(e))
                {
                    return false;
                }
                throw;
            }
        }


        public void UnzipFile(string fileToUnzip, string password, string extractionPath)
        {
            using (ZipFile zip = ZipFile.Read(fileToUnzip))
            {
                zip.Password = password;
                // The password is used for encrypted entries. Files already in the extraction path
                // are overwritten without a prompt.
                zip.ExtractAll(extractionPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
            }
        }

        public void DeleteFile(string fileFullPath)
        {
            if (File.Exists(fileFullPath))
            {
                File.Delete(fileFullPath);
            }
        }

        public void DeleteDirectory(string directoryFullPath)
        {
            if (Directory.Exists(directoryFullPath))
            {
                // Without the recursive flag, only an empty directory is removed; a non-empty one
                // throws IOException.
                Directory.Delete(directoryFullPath);
            }
        }


        public int DeleteExternalFiles()
        {
            var listing = GetDirectoryListing(StorageLocation.External);
            int toReturn = 0;
            foreach(string curFileFullpath in listing)
            {
                // The suffix match is case-sensitive. For example, "a.pdf" is deleted, while
                // "a.PDF" and "a.txt" are kept and not counted.
                var isCurExtensionKnown = curFileFullpath.EndsWith(".csv")
                    || curFileFullpath.EndsWith(".pdf")
                    || curFileFullpath.EndsWith(".zip");

                if (isCurExtensionKnown)
                {
                    DeleteFile(curFileFullpath);
                    toReturn++;
                }
            }
            return toReturn;
        }

        public async Task<string> GetFullPathExternal(string fileName)
        {
            try
            {
                // The fallback name is used only in the message that points the user to Settings.
                string appName = string.IsNullOrEmpty(ApplicationSpecific.AppName) ? "this App" : ApplicationSpecific.AppName;
                bool navPageVerified = await AppStructure.NavigationPageHelper.Instance.RequestPermission(new Xamarin.Essentials.Permissions.StorageWrite(),
                    "Storage Permission Required", "This operation requires access to external storage",
                    "Storage Permission Required", $"Go to Settings for {appName} and enable Storage permission");
                // A refused permission returns null instead of a path.
                if (!navPageVerified)
                {
                    return null;
                }
                return GetFullPath(StorageLocation.External, fileName);
            }
            catch(Exception)
            {
                throw;
            }
        }


        public string GetDirectoryPath(StorageLocation location)
        {
            return GetAndCreateFilePath(location);
        }

        public string GetFullPath(StorageLocation location, string fileName)
        {
            string storageDirectory = GetAndCreateFilePath(location);
            string final = Path.Combine(storageDirectory, fileName);

            // For ResourceOrAsset the path is in local storage, and the bundled asset is copied there on
            // first request.
            if (location != StorageLocation.ResourceOrAsset)
            {
                return final;
            }

            return CopyAssetOrResourceToStorage(final);
        }

        /// <summary>
        /// Internal and ResourceOrAsset share the Personal folder. Only the parent of a missing path is created,
        /// not the path itself.
        /// </summary>
        public static string GetAndCreateFilePath(StorageLocation location)
        {
            string path = string.Empty;

            switch (location)
            {
                case StorageLocation.External:
                    // GetExternalFilesDir(null) is the app's own folder on external storage.
                    path = Android.App.Application.Context.GetExternalFilesDir(null).Path;
                    break;
                case StorageLocation.Internal:
                case StorageLocation.ResourceOrAsset:
                    path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    break;
            }

            // A location not handled by the switch leaves the path empty, and the empty path is
            // returned unchanged.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                string parentPath  = System.IO.Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(parentPath))
                {
                    Directory.CreateDirectory(parentPath);
                }
            }
            return path;
        }

        private string CopyAssetOrResourceToStorage(string finalStorageLocation)
        {
            // An existing local copy is returned as is. The asset is copied only once, and later
            // changes to the local file are kept.
            if (File.Exists(finalStorageLocation))
            {
                return finalStorageLocation;
            }

            // The asset is looked up by file name alone; any folder part of the path is ignored.
            string docPathFileName = Path.GetFileName(finalStorageLocation);

            Stream inputStream = Android.App.Application.Context.Assets.Open(docPathFileName);
            Java.IO.FileOutputStream outputStream = new Java.IO.FileOutputStream(finalStorageLocation);

            byte[] data = new byte[8192];

            int bytesRead;
            // Copies in 8192-byte chunks until Read returns 0 at the end of the asset.
            while ((bytesRead = inputStream.Read(data, 0, 8192)) != 0)
            {
                outputStream.Write(data, 0, bytesRead);
            }

            outputStream.Flush();
            outputStream.Close();
            inputStream.Close();
            return finalStorageLocation;
        }
    }
}


namespace LorsaLio.Droid.FileOperations
{
    public class OpenPdfAndroid : IOpenPdf
    {
        public void OpenPdf(string fullPath, bool showChooser = false)
        {
            try
            {
                Context applicationContext = Android.App.Application.Context;
                // The authority is the package name plus "." plus the configured suffix. It must
                // match a FileProvider declared for the app, otherwise GetUriForFile throws and
                // the outer catch handles it.
                var pdfUri = FileProvider.GetUriForFile(applicationContext, applicationContext.ApplicationContext.PackageName + "." + ApplicationSpecific.FileProviderSuffix, new Java.IO.File(fullPath));

                Intent launcher = new Intent(Intent.ActionView);
                // SetFlags replaces all flags, so the read grant is added afterwards with
                // AddFlags. NoHistory keeps the viewer out of the back stack.
                launcher.SetFlags(ActivityFlags.NewTask | ActivityFlags.NoHistory);
                launcher.SetDataAndType(pdfUri, "application/pdf");
                // Lets the chosen viewer read the content URI without its own storage permission.
                launcher.AddFlags(ActivityFlags.GrantReadUriPermission);

                Intent chooserIntent;
                if (showChooser)
                {
                    // The chooser asks the user which app to use and needs its own NewTask flag
                    // because it is the intent actually started.
                    chooserIntent = Intent.CreateChooser(launcher, "Open File");
                    chooserIntent.SetFlags(ActivityFlags.NewTask);
                }
                else
                {
                    chooserIntent = launcher;
                }

                try
                {
                    ApplicationSpecific.MainActivity.StartActivity(chooserIntent);
                }
                catch (ActivityNotFoundException)
                {
                    // When no installed app handles PDFs, a toast is shown instead of an error.
                    Toast.MakeText(Android.App.Application.Context, "No PDF viewer available", ToastLength.Long).Show();
                }
            }
            catch(Exception e)
            {
                // Other failures go to HandleException. True swallows the error; otherwise it is
                // rethrown.
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }
    }
}

namespace LorsaLio.Droid.FileOperations
{
    public class ShowManualAndroid : Java.Lang.Object, IShowManual
    {
        /// <summary>
        /// Resolved once when the instance is constructed.
        /// </summary>
        private readonly string manualPath = Android.App.Application.Context.GetExternalFilesDir(null).Path;

        public void ShowManual()
        {
            // Does nothing when no current manual name is configured.
            if (!string.IsNullOrEmpty(ApplicationSpecific.CurrentManualName))
            {
                ShowManual(ApplicationSpecific.CurrentManualName);
            }
        }


        /// <summary>
        /// Being async void, this cannot be awaited by callers. The steps are: storage permission,
        /// a copy from assets if the file is missing, opening the PDF, then removing old manuals.
        /// </summary>
        public async void ShowManual(string manualFileName)
        {
            string appName = string.IsNullOrEmpty(ApplicationSpecific.AppName) ? "this App" : ApplicationSpecific.AppName;

            bool navPageVerified = await NavigationPageHelper.Instance.RequestPermission(new Xamarin.Essentials.Permissions.StorageWrite(),
                "Storage Permission Required", "Manual is stored in external storage.",
                "Storage Permission Required to Show Manual", $"Go to Settings for {appName} and enable Storage permission");
            if (!navPageVerified)
            {
                return;
            }

            Java.IO.File pdfManualFile = new Java.IO.File(manualPath, manualFileName);
            // An existing external copy is reused, so the asset is copied only when the file is
            // absent.
            if (!pdfManualFile.Exists())
            {
                CopyManualFromAssetsToExternalStorage(manualFileName);
            }
            OpenPdfAndroid pdfOpener = new OpenPdfAndroid();
            string finalFilePath = System.IO.Path.Combine(manualPath, manualFileName);
            pdfOpener.OpenPdf(finalFilePath);

            // Runs after the viewer is launched and removes every file named in OldManualNames
            // from the manual folder.
            DeleteOldManualIfPresent();
        }

        public void DeleteManual(string manualFileName = "")
        {
            // A blank argument falls back to the current manual name. If both are blank, nothing
            // is deleted.
            if (string.IsNullOrWhiteSpace(manualFileName))
            {
                manualFileName = ApplicationSpecific.CurrentManualName;
            }

            if (string.IsNullOrWhiteSpace(manualFileName))
            {
                return;
            }
            List<string> tempList = new List<string>();
            tempList.Add(manualFileName);
            DeleteManualsInList(tempList);
        }

        protected void DeleteOldManualIfPresent(List<string> customOldManualNames = null)
        {
            List<string> oldManualNames = ApplicationSpecific.OldManualNames;

            DeleteManualsInList(oldManualNames);
            DeleteManualsInList(customOldManualNames);
        }

        private void DeleteManualsInList(List<string> manualList)
        {
            // Null or empty lists are ignored, which lets DeleteOldManualIfPresent pass a null
            // custom list.
            if (manualList is null || !manualList.Any())
            {
                return;
            }

            foreach (var curDoc in manualList)
            {
                Java.IO.File oldManualFile = new Java.IO.File(manualPath, curDoc);

                //Delete old Docs if they exist.
                if (oldManualFile.Exists())
                {
                    oldManualFile.Delete();
                }
            }
        }

        private void CopyManualFromAssetsToExternalStorage(string manualName)
        {
            Java.IO.File pdfManualFile = new Java.IO.File(manualPath, manualName);
            Java.IO.File manualFileDirectory = new Java.IO.File(manualPath);
            if (!manualFileDirectory.Exists())
            {
                // Mkdir creates only the last folder level, not missing parents.
                manualFileDirectory.Mkdir();
            }

            // The asset name is the same as the manual's file name.
            Stream inputStream = Android.App.Application.Context.Assets.Open(manualName);
            Java.IO.FileOutputStream outputStream = new Java.IO.FileOutputStream(pdfManualFile);

            byte[] data = new byte[8192];

            int bytesRead;
            while ((bytesRead = inputStream.Read(data, 0, 8192)) != 0)
            {
                outputStream.Write(data, 0, bytesRead);
            }

            outputStream.Flush();
            outputStream.Close();
            inputStream.Close();
        }
    }
}
