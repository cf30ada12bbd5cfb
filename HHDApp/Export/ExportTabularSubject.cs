/*
 * Builds the subject results CSV: a header line, then one row per stored result, each formatted
 * through a trial result view model. One constructor exports a single subject's results and the
 * other exports every result that has a subject. The email subject and body name that subject or
 * "all subjects".
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using HHDApp.Database;
using HHDApp.Database.Models;
using HHDApp.Pages.TrialResultPage;

namespace HHDApp.Export
{
	public class ExportTabularSubject : ExportTabularTabletBase
	{
		readonly IEnumerable<HHDResult> subjectResultsToExport;
		readonly string subjectName = "all subjects";

		public ExportTabularSubject (Subject subject)
		{
			// Unlike the other constructor, this keeps the Where query without calling ToList on
			// the result.
			subjectResultsToExport = data.Results.Where(r => r.SubjectId == subject.Id);
			subjectName = subject.ToString();
		}

		public ExportTabularSubject ()
		{
			// Results whose SubjectId is null are left out.
			subjectResultsToExport = data.Results.ToList().Where(r => r.SubjectId != null).ToList();
		}

		protected override string FileName => "SubjectResults";

		protected override string EmailSubject => "DynoData results for " + subjectName + ".";

		protected override string EmailBody => "Here are the results for " + subjectName + ".";

		protected override string CreateCsv ()
		{
			var sb = new StringBuilder ();
			// ForceUnitsString is placed in the two non-kPa force headers; the nine headers match
			// the nine values written per row.
			sb.AppendLine("Subject,Date,Muscle Group,Setting," +
				"Peak Force" + ForceUnitsString + ",Average Force" + ForceUnitsString + 
				",Peak Force (kPa),Average Force (kPa),Peak Time (s)");
			foreach (var result in subjectResultsToExport)
			{
				var trVM = new TrialResultViewModel (result, data, false);
				// Text columns are quoted because names may contain commas; the numeric columns
				// (written with a decimal point whatever the phone's language) and the date are
				// written unquoted.
				sb.AppendLine(WrapInQuotes(trVM.SubjectString) + "," + 
					trVM.DateTimeString + "," + 
					WrapInQuotes(trVM.MuscleGroupName) + "," +
					WrapInQuotes(trVM.SettingUsed.Name) + "," + 
					trVM.PeakForceNonKpa?.ToString(CultureInfo.InvariantCulture) + "," + 
					trVM.AverageForceNonKpa?.ToString(CultureInfo.InvariantCulture) + "," + 
					trVM.PeakForceKpa?.ToString(CultureInfo.InvariantCulture) + "," + 
					trVM.AverageForceKpa?.ToString(CultureInfo.InvariantCulture) + "," + 
					trVM.PeakForceTime.ToString(CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}
	}
}
