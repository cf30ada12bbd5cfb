/*
 * Turns one trial into CSV row fragments: labelled summary fields, a blank row, a Time/Force
 * header and one row per data point. The leading fields depend on whether the trial is a
 * downloaded result or a stored result; any other type gets only the shared fields. Each fragment
 * ends in commas so that fragments from several trials can share one line.
 */
using System;
using System.Collections.Generic;
using HHDApp.Pages.TrialDownloadResultPage;
using HHDApp.Pages.TrialResultPage;
using HHDApp.Trial;

namespace HHDApp.Export
{
	public class TrialCsvItem
	{
		readonly List<string> rowList = new List<string>();

		public TrialCsvItem(TrialReviewViewModelBase trial)
		{
			var downloadedTrial = trial as TrialDownloadResultViewModel;
			var trialResult = trial as TrialResultViewModel;
			if (downloadedTrial != null)
			{
				rowList.Add(CreateItem("Test ID", downloadedTrial.TestNumber));
				rowList.Add(CreateItem("Setting", downloadedTrial.SettingString));
			}
			else if (trialResult != null)
			{
				if (trialResult.IsQuickTest)
				{
					rowList.Add(CreateItem("Description", trialResult.QuickTestDescription));
				}
				else
				{
					rowList.Add(CreateItem("Subject", trialResult.SubjectString));
				}
				rowList.Add(CreateItem("Muscle Group", trialResult.MuscleGroupName));
				rowList.Add(CreateItem("Setting", trialResult.SettingUsed.Name));
			}
			rowList.Add(CreateItem("Date/Time", trial.DateTimeString));
			rowList.Add(CreateItem("Peak Force (" + trial.ForceUnitsString + ")", trial.PeakForceInUnits));
			rowList.Add(CreateItem("Peak Time (s)", trial.PeakForceTime));
			rowList.Add(CreateItem("Average Force (" + trial.ForceUnitsString + ")", trial.AverageForceInUnits));
			rowList.Add(CreateItem("Total Time (s)", trial.TestTotalTime));
			// Spacer with the same three commas as a label/value pair.
			rowList.Add(",,,");
			rowList.Add(CreateItem("Time (s)", "Force(" + trial.ForceUnitsString + ")"));
			for (int i = 0; i < trial.DataPoints.Count; i++)
			{
				// Two trailing commas are appended to each point's text.
				rowList.Add($"{trial.TimeForceStringForIndex(i)},,");
			}
		}

		public int RowCount => rowList.Count;

		public string GetRow(int rowIndex)
		{
			// Past the end, a blank spacer is returned, so a shorter trial pads out to the row
			// count of the longest.
			if (rowIndex < RowCount)
			{
				return rowList[rowIndex];
			}
			return ",,,";
		}

		static string CreateItem(string label, object value)
		{
			// Quotes inside the label or value are not escaped, so a value containing a quote
			// would break the CSV field. Numbers are written with a decimal point whatever the
			// phone's language.
			return FormattableString.Invariant($"\"{label}\",\"{value}\",,");
		}
	}
}
