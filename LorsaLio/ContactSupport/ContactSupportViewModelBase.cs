/*
 * Base for contact-support view models that fill a SubmissionObject from the support library and
 * send it. The constructor has the subclass create the object, then adds the application name,
 * version, message and tags, and wires SubmitCommand and CancelCommand. CreateAndAddFile writes
 * text files into FilesToSubmit. HandleSubmitClicked validates the fields, zips those files into
 * one attachment and submits; on success it pops the page through ButtonsHandled, and afterwards
 * it deletes the zip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorsaLio.AppStructure;
using LorsaLio.FileOperations;
using LicContactSupport;
using Xamarin.Forms;

namespace LorsaLio.ContactSupport
{
    public abstract class ContactSupportViewModelBase : BaseViewModel
    {
        /// <summary>
        /// Zip files made for submissions. DeleteTempFiles removes them from disk but keeps the
        /// entries, and its Exists check skips files already deleted.
        /// </summary>
        private readonly List<string> tempFilesList = new List<string>();
        private SubmissionObject mySubmissionObject;

        /// <summary>
        /// Files written by CreateAndAddFile; they are zipped into each submission and not deleted
        /// here.
        /// </summary>
        protected List<string> FilesToSubmit { get; set; } = new List<string>();

        protected ContactSupportViewModelBase(string applicationMessage)
        {
            // The abstract method is called from the base constructor, so the override runs before
            // the subclass constructor body and cannot rely on fields that body sets.
            CreateSubmissionObject();
            if (MySubmissionObject != null)
            {
                var appInfo = DependencyService.Get<IApplicationInformation>();
                MySubmissionObject.ApplicationName = appInfo.ProductName;
                MySubmissionObject.ApplicationVersion = appInfo.ProductVersion;

                // Check if provided, else no message
                if (!string.IsNullOrWhiteSpace(applicationMessage))
                {
                    MySubmissionObject.ApplicationMessage = applicationMessage;
                }
                else
                {
                    MySubmissionObject.ApplicationMessage = "No Application Message";
                }

                // Add Common Tags
                if (ContactSupportTags.CommonTags != null && ContactSupportTags.CommonTags.Count > 0)
                {
                    // Tag order is common tags, the product name tag, the platform tag, then
                    // non-common tags; empty lists and a blank product name are skipped.
                    MySubmissionObject.AddTags(ContactSupportTags.CommonTags.ToArray());
                }

                // Add Product Specific Common Tag
                if (!string.IsNullOrWhiteSpace(ContactSupportTags.ProductNameTag))
                {
                    MySubmissionObject.AddTags(ContactSupportTags.ProductNameTag);
                }

                // Add Platform Common Tag
                MySubmissionObject.AddTags(appInfo.PlatformTag);

                // Non-Common Tags
                if (ContactSupportTags.NonCommonTags != null && ContactSupportTags.NonCommonTags.Count > 0)
                {
                    MySubmissionObject.AddTags(ContactSupportTags.NonCommonTags.ToArray());
                }
            }

            //Initialize commands in the view model for better separation between front and back end
            SubmitCommand = new Command(o => HandleSubmitClicked());
            // SubmitCommand discards the Task and result of HandleSubmitClicked; both commands
            // pass through the same multiple-press check.
            CancelCommand = new Command(o => HandleCancelClicked());
        }

        public ContactSupportPageBase BoundPage { get; set; }

        public SubmissionObject MySubmissionObject
        {
            get => mySubmissionObject;
            set => SetProperty(ref mySubmissionObject, value);
        }

        public abstract string MainText { get; }

        public System.Windows.Input.ICommand SubmitCommand { get; }

        public System.Windows.Input.ICommand CancelCommand { get; }

        /// <summary>
        /// Being async void, callers continue before the pop completes; does nothing when
        /// Navigation was never set.
        /// </summary>
        protected virtual async void ButtonsHandled()
        {
            if (Navigation != null)
            {
                await Navigation.Pop(true);
            }
        }

        protected abstract void CreateSubmissionObject();

        /// <summary>
        /// Writes to the first free name, trying name.txt, then name(1).txt, name(2).txt and so on.
        /// For example, with report.txt and report(1).txt present, the file is written as
        /// report(2).txt. An empty path from GetFullPathExternal counts as free, ends the loop and
        /// returns without writing.
        /// </summary>
        public async Task CreateAndAddFile(string fileNameRequestWithoutExtension, string fileText)
        {
            var fileOperator = DependencyService.Get<IFileOperations>();

            var fileNameCreated = false;
            var resultingFullPath = string.Empty;
            var counter = 0;
            while (!fileNameCreated)
            {
                var desiredFileName = string.Empty;
                if (counter == 0)
                {
                    desiredFileName = fileNameRequestWithoutExtension + ".txt";
                }
                else
                {
                    desiredFileName = fileNameRequestWithoutExtension + "(" + counter + ").txt";
                }

                resultingFullPath = await fileOperator.GetFullPathExternal(desiredFileName);

                if (!System.IO.File.Exists(resultingFullPath))
                {
                    fileNameCreated = true;
                }
                counter++;
            }

            if (string.IsNullOrEmpty(resultingFullPath))
            {
                return;
            }

            fileOperator.WriteAllText(resultingFullPath, fileText);
            FilesToSubmit.Add(resultingFullPath);
        }

        public Task DeleteTempFiles()
        {
            try
            {
                if (tempFilesList != null && tempFilesList.Any())
                {
                    foreach (var file in tempFilesList)
                    {
                        Console.WriteLine("About to delete: " + file);
                        if (System.IO.File.Exists(file))
                        {
                            System.IO.File.Delete(file);
                            Console.WriteLine("Deleted: " + file);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in DeleteTempFiles: " + e);
            }

            return Task.CompletedTask;

        }

        /// <summary>
        /// Returns true only when the library reports success. When the multiple-press check, keyed
        /// the same as cancel, returns true, this returns false at once. A hidden submission skips
        /// field validation and user notices and does not hide the page.
        /// </summary>
        public async Task<bool> HandleSubmitClicked(bool isHiddenSubmission = false)
        {
            //Make sure button doesn't get called twice in a row
            if (ApplicationHelpers.CheckForMultiplePresses("ContactSupportPage", 1000))
            {
                return false;
            }

            if (!isHiddenSubmission && !IsAllInformationValid())
            {
                return false;
            }

            var connectionVerifier = DependencyService.Get<IVerifyInternetConnection>();
            if (connectionVerifier != null && !connectionVerifier.IsInternetConnected)
            {
                if(!isHiddenSubmission)
                {
                    ApplicationHelpers.NotifyUser("Not connected to internet.");
                }

                return false;
            }

            // Needed to account for orientation change bug on iOS without modal page being visible.
            if (!isHiddenSubmission)
            {
                BoundPage.IsVisible = false;
            }

            // Clearing first keeps attachments from an earlier attempt off this submission; only
            // the zip is attached, never the individual files.
            MySubmissionObject.ClearFiles();
            if (FilesToSubmit.Any())
            {
                foreach(var file in FilesToSubmit)
                {
                    Console.WriteLine("Found file: " + file);
                }

                IFileOperations fileOperator = DependencyService.Get<IFileOperations>();
                // A GUID name keeps each attempt's zip distinct. If zipping fails, the submission
                // still goes ahead, with no attachment.
                string zipFileName = await fileOperator.GetFullPathExternal(String.Format("{0}.zip", Guid.NewGuid()));
                bool zipSuccessful = fileOperator.ZipFiles(FilesToSubmit, zipFileName, "ZIP_PASSWORD_PLACEHOLDER");

                if (zipSuccessful)
                {
                    MySubmissionObject.AddFiles(zipFileName);
                    tempFilesList.Add(zipFileName);
                    Console.WriteLine("Added zip file: "+zipFileName);
                }
                else
                {
                    Console.WriteLine("Zip failed.");
                }
            }

            var validationResult = await MySubmissionObject.Submit();

            var wasSuccessful = false;
            if (validationResult.Result == ValidationResult.ValidationResults.Success)
            {
                Console.WriteLine("Successful Submission");
                ButtonsHandled();
                wasSuccessful = true;
            }
            else
            {
                Console.WriteLine("Failed Submission");
                // Shows the page hidden above again and passes the library's message to the user.
                BoundPage.IsVisible = true;

                ApplicationHelpers.NotifyUser(validationResult.Message);
                wasSuccessful = false;
            }

            try
            {
                // Runs after both success and failure; DeleteTempFiles already catches and logs
                // its own exceptions.
                await DeleteTempFiles();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in call to DeleteTempFiles: "+e);
            }

            return wasSuccessful;
        }

        private void HandleCancelClicked()
        {
            //Make sure button doesn't get called twice in a row
            if (ApplicationHelpers.CheckForMultiplePresses("ContactSupportPage", 1000))
            {
                return;
            }

            ButtonsHandled();
        }

        /// <summary>
        /// Name, email and phone must all be non-blank, and then the email must parse; the first
        /// failure shows its message and returns false.
        /// </summary>
        private bool IsAllInformationValid()
        {
            //No empty strings
            if (string.IsNullOrWhiteSpace(MySubmissionObject.CustomerName) 
                || string.IsNullOrWhiteSpace(MySubmissionObject.CustomerEmail) 
                || string.IsNullOrWhiteSpace(MySubmissionObject.CustomerPhone)
            )
            {
                ApplicationHelpers.NotifyUser("Fill in missing fields and re-submit.");
                return false;
            }

            //Email is valid
            if (!IsStringEmail(MySubmissionObject.CustomerEmail))
            {
                ApplicationHelpers.NotifyUser("Please enter valid e-mail address.");
                return false;
            }

            return true;
        }

        private bool IsStringEmail(string stringToCheck)
        {
            try
            {
                // MailAddress throws FormatException for an address it cannot parse; blank input
                // never reaches here because the caller checks for it first.
                _ = new System.Net.Mail.MailAddress(stringToCheck).Address;
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }
    }
}
