/*
 * Builds the CSV table of quick-test results, which are stored results with no subject. The
 * results come either from a filtered list and date-range label that the caller supplies, or from
 * every stored quick test under the default label. Each result is wrapped in a
 * TrialResultViewModel to get its display strings and unit-dependent forces, and then it is
 * written as one row. The date-range label also appears in the email subject and body.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Pages.TrialResultPage;
using HHDApp.SelectionHelpers;

namespace HHDApp.Export
{
    public class ExportTabularQuickTests : ExportTabularTabletBase
    {
        readonly IEnumerable<HHDResult> quickTestsToExport;
        /// <summary>
        /// The "All Dates" default survives only with the parameterless constructor. The other
        /// constructor overwrites it, and a null label interpolates as an empty string in the
        /// subject and body.
        /// </summary>
        readonly string dateRangeString = "All Dates";

        public ExportTabularQuickTests(IEnumerable<HHDResult> filteredQuickTests, string dateRangeString)
        {
            this.quickTestsToExport = filteredQuickTests;
            this.dateRangeString = dateRangeString;
        }

        /// <summary>
        /// Covers exporting every quick test at once and keeps the default date-range label.
        /// </summary>
        public ExportTabularQuickTests()
        {
            // Quick tests are the results with no SubjectId; ToList takes a snapshot before
            // filtering.
            this.quickTestsToExport = this.data.Results.ToList().Where(r => !r.SubjectId.HasValue);
        }
        protected override string FileName => "QuickTests";
        protected override string EmailSubject => $"DynoData QuickTest results for {dateRangeString}";
        protected override string EmailBody => $"Here are the quick test results for {dateRangeString}";

        protected override string CreateCsv()
        {
            var result = new StringBuilder();
            // Force columns take their unit label from the current app setting at export time.
            result.AppendLine("Description,Date,Muscle Group,Setting,Peak Force" + this.ForceUnitsString + ",Average Force" + this.ForceUnitsString + ",Peak Force (kPa),Average Force (kPa),Peak Time (s)");
            foreach (var quickTest in this.quickTestsToExport)
            {
                // A view model is built for each row, so the row's strings and converted forces
                // are computed from this.data at export time.
                var quickTestVm = new TrialResultViewModel(quickTest, this.data, false);
                // Text fields that may contain commas are quoted, while the date and the numbers
                // are not. SettingUsed is dereferenced directly, so every exported result must
                // resolve to a setting or the export throws.
                result.AppendLine(WrapInQuotes(quickTestVm.QuickTestDescription) + ","
                    + quickTestVm.DateTimeString + ","
                    + WrapInQuotes(quickTestVm.MuscleGroupName) + ","
                    + WrapInQuotes(quickTestVm.SettingUsed.Name) + ","
                    + quickTestVm.PeakForceNonKpa?.ToString(CultureInfo.InvariantCulture) + ","
                    + quickTestVm.AverageForceNonKpa?.ToString(CultureInfo.InvariantCulture) + ","
                    + quickTestVm.PeakForceKpa?.ToString(CultureInfo.InvariantCulture) + ","
                    + quickTestVm.AverageForceKpa?.ToString(CultureInfo.InvariantCulture) + ","
                    + quickTestVm.PeakForceTime.ToString(CultureInfo.InvariantCulture));
            }

            return result.ToString();
        }
    }
}
