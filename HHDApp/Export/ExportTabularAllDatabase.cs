/*
 * Builds one CSV holding the subject export followed by the quick-tests export, reusing those two
 * exporters' CsvString output under its own file name and email text.
 */
using System.Text;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Pages.TrialResultPage;
using HHDApp.SelectionHelpers;

namespace HHDApp.Export
{
    public class ExportTabularAllDatabase : ExportTabularTabletBase
    {
        protected override string FileName => "ExportAllData";
        protected override string EmailSubject => "DynoData all-data export";
        protected override string EmailBody => "Here is all the DynoData.";

        protected override string CreateCsv()
        {
            ExportTabularSubject subject = new ExportTabularSubject();
            var subjectCsv = subject.CsvString;
            ExportTabularQuickTests quickTests = new ExportTabularQuickTests();
            var quickTestsCsv = quickTests.CsvString;

            var result = new StringBuilder();
            result.Append(subjectCsv);
            // A line break separates the quick-tests section from the subject section.
            result.AppendLine();
            result.Append(quickTestsCsv);
            return result.ToString();
        }
    }
}
