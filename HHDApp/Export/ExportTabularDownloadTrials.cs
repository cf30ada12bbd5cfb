/*
 * Builds the CSV table for trials downloaded from the device, with one row per view model in the
 * supplied collection, and gives the export base class the file name, email subject and body to
 * use. The constructor only stores the collection, and all the work happens in the CreateCsv
 * override.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Pages.TrialDownloadResultPage;
using HHDApp.Pages.TrialResultPage;
using HHDApp.SelectionHelpers;

namespace HHDApp.Export
{
    public class ExportTabularDownloadTrials : ExportBase
    {
        /// <summary>
        /// The collection is read lazily at CreateCsv time, so it shows the live results list as it
        /// is when exporting.
        /// </summary>
        readonly IEnumerable<TrialDownloadResultViewModel> trialList;

        public ExportTabularDownloadTrials(IEnumerable<TrialDownloadResultViewModel> trials)
        {
            this.trialList = trials;
        }

        protected override string FileName => "DownloadTrialsTable";
        protected override string EmailSubject => "DynoData downloaded Trials Table";
        protected override string EmailBody => "Here are the downloaded trials.";

        protected override string CreateCsv()
        {
            var result = new StringBuilder();
            // Both unit-specific and kPa columns are always written, whatever unit each trial
            // uses.
            result.AppendLine("Test ID,Setting,Peak Force" + this.ForceUnitsString + ",Average Force" + this.ForceUnitsString + ",Peak Force (kPa),Average Force (kPa),Peak Time (s),Time Stamp");
            // Rows follow the collection's enumeration order, and an empty collection produces a
            // file with only the header line.
            foreach (var trial in this.trialList)
            {
                // A null nullable force makes the ?. expression null, which concatenates as an
                // empty field, so the column count stays the same. InvariantCulture always writes
                // a dot as the decimal separator, so 12.5 never becomes "12,5" and splits a field.
                // Only SettingString is quoted.
                result.AppendLine(trial.TestNumber.ToString() + ","
                    + WrapInQuotes(trial.SettingString) + ","
                    + trial.PeakForceNonKpa?.ToString(CultureInfo.InvariantCulture) + ","
                    + trial.AverageForceNonKpa?.ToString(CultureInfo.InvariantCulture) + ","
                    + trial.PeakForceKpa?.ToString(CultureInfo.InvariantCulture) + ","
                    + trial.AverageForceKpa?.ToString(CultureInfo.InvariantCulture) + ","
                    + trial.PeakForceTime.ToString(CultureInfo.InvariantCulture) + ","
                    + trial.DateTimeString);
            }

            return result.ToString();
        }
    }
}
