/*
 * Base for CSV exports. A subclass supplies the CSV text, file name, email subject and body, and
 * EmailResult writes that CSV to an external file and attaches it to an email. CreateCsv runs
 * again on every read of CsvString and on every EmailResult call, so nothing is cached between
 * them.
 */
using System;
using System.Threading.Tasks;
using HHDApp.Database.Repositories;
using HHDApp.SelectionHelpers;
using Plugin.Messaging;
using LorsaLio.FileOperations;
using Xamarin.Forms;

namespace HHDApp.Export
{
    public abstract class ExportBase
    {
        protected abstract string FileName { get; }
        protected abstract string EmailSubject { get; }
        protected abstract string EmailBody { get; }
        protected abstract string CreateCsv();

        public string CsvString
        {
            get
            {
                return this.CreateCsv();
            }
        }
        protected string ForceUnitsString
        {
            get
            {
                return $" ({ForceUnitsEnumHelper.GetAbbreviationForForceUnits(AppSettingRepository.Instance.ForceUnits)})";
            }
        }

        public async Task EmailResult()
        {
            var csvToExport = this.CreateCsv();

            //Create file to Email.
            var now = DateTime.Now;
            string nowDate = now.ToString("yyyyMMdd_HHmm");
            // The name gets a timestamp to the minute, as FileName_yyyyMMdd_HHmm.csv, so exports
            // made in different minutes get different files.
            string fileName = this.FileName + "_" + nowDate + ".csv";
            var fileOperator = DependencyService.Get<IFileOperations>();
            var filePath = await fileOperator.GetFullPathExternal(fileName);
            // With no usable path, nothing is written and no email is built.
            if (string.IsNullOrEmpty(filePath))
                return;
            fileOperator.WriteAllText(filePath, csvToExport);

            var emailer = CrossMessaging.Current.EmailMessenger;
            // If email cannot be sent, the file stays written but no message is opened.
            if (emailer.CanSendEmail)
            {
                var email = new EmailMessageBuilder()
                    .Subject(this.EmailSubject)
                    .Body(this.EmailBody)
                    .WithAttachment(filePath, "text/csv")
                    .Build();

                emailer.SendEmail(email);
            }
        }

        protected static string WrapInQuotes(string stringToWrap)
        {
            // Empty or whitespace text gives an empty field with no quotes. Otherwise newlines
            // become semicolons, so the value stays on one CSV row.
            if (string.IsNullOrWhiteSpace(stringToWrap))
            {
                return string.Empty;
            }
            stringToWrap = stringToWrap.Replace(Environment.NewLine, ";");
            return "\"" + stringToWrap + "\"";
        }
    }
}
