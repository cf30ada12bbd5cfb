/*
 * Contact-support view model for error reports. The constructor saves the exception text as a
 * numbered Error Log file to go with the submission. After submit or cancel, it either throws an
 * exception carrying that text or pops the page.
 */
using LorsaLio.FileOperations;
using LicContactSupport;
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace LorsaLio.ContactSupport
{
    public class ContactSupportViewModelException : ContactSupportViewModelBase
    {
        private readonly bool shouldCrashApp;
        private readonly string exceptionText;
        
        public ContactSupportViewModelException(string exceptionText, bool shouldCrashApp, string applicationMessage = "") : base(applicationMessage)
        {
            this.exceptionText = exceptionText;
            // SaveException is async void and not awaited, so the constructor returns before the
            // log file is written and added to FilesToSubmit.
            SaveException(exceptionText);
            this.shouldCrashApp = shouldCrashApp;
        }

        public override string MainText => "The program has behaved in an unexpected manner and has aborted the last action.  In order to better facilitate a solution to this issue, please submit this report to Contoso Ltd.  Thank you.";

        protected override void CreateSubmissionObject()
        {
            MySubmissionObject = SubmissionObject.GenerateErrorReport();
        }

        protected override async void ButtonsHandled()
        {
            //If we're supposed to crash the program when this is handled, crash
            if (shouldCrashApp)
            {
                // Thrown from an async void method, so it does not reach this method's caller; it
                // is raised on the synchronization context instead.
                throw new Exception(exceptionText);
            }
            else if (Navigation != null)
            {
                await Navigation.Pop(true);
            }
        }

        /// <summary>
        /// Picks the first unused Error Log N, counting from 1: with Error Log 1.txt and Error Log
        /// 2.txt present, the name is Error Log 3. The body is a timestamp, the product name and
        /// version, a separator, then the text. CreateAndAddFile writes it and tries that name
        /// first.
        /// </summary>
        private async void SaveException(string errorstr)
        {
            IFileOperations fileOperator = DependencyService.Get<IFileOperations>();
            int counter = 1;
            string fileNameWithoutExtension = string.Empty;

            var fileNameCreated = false;
            while(!fileNameCreated)
            {
                fileNameWithoutExtension = $"Error Log {counter}";
                var resultingFullPath = await fileOperator.GetFullPathExternal(fileNameWithoutExtension+".txt");
                if (!System.IO.File.Exists(resultingFullPath))
                {
                    fileNameCreated = true;
                }
                counter++;
            }

            if (String.IsNullOrEmpty(fileNameWithoutExtension))
            {
                Console.WriteLine("filename is empty");
                return;
            }
            else
            {
                Console.WriteLine("filename is: "+fileNameWithoutExtension);
            }

            var appInfo = DependencyService.Get<IApplicationInformation>();
            var strbldr = new StringBuilder();
            strbldr.AppendLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
            strbldr.AppendLine(appInfo.ProductName + " " + appInfo.ProductVersion);
            strbldr.AppendLine("-----");
            strbldr.AppendLine(errorstr);

            await CreateAndAddFile(fileNameWithoutExtension, strbldr.ToString());
        }

    }
}
