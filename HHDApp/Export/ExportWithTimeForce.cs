/*
 * Writes one or more trials side by side in a CSV. Each trial becomes a TrialCsvItem block of row
 * fragments, and row i of the file joins row i of every block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HHDApp.Trial;

namespace HHDApp.Export
{
	public class ExportWithTimeForce : ExportBase
	{
		readonly IEnumerable<TrialReviewViewModelBase> trialList;
		readonly string trialInfo = "No Info";

		public ExportWithTimeForce(IEnumerable<TrialReviewViewModelBase> trialList, string trialInfo)
		{
			this.trialList = trialList;
			this.trialInfo = trialInfo;
		}

		public ExportWithTimeForce(TrialReviewViewModelBase singleTrial, string trialInfo)
		{
			this.trialList = new List<TrialReviewViewModelBase>() { singleTrial };
			this.trialInfo = trialInfo;
		}

		protected override string FileName => "TimeForcePoints";

		protected override string EmailSubject => "DynoData time-force points for " + trialInfo + ".";

		protected override string EmailBody => "Here are the time-force points for " + trialInfo + ".";

		protected override string CreateCsv()
		{
			var csvList = new List<TrialCsvItem>();
			foreach (var trial in trialList)
			{
				csvList.Add(new TrialCsvItem(trial));
			}

			// The row count is the longest block. The added 0 keeps Max from throwing on an empty
			// list, which yields an empty file; blocks of 12 and 15 rows give 15.
			int rowCount = (new[] { csvList.Select(item => item.RowCount).ToList(),
				new List<int> { 0 } }).SelectMany(x => x).Max();

			var sb = new StringBuilder();
			for (int i = 0; i < rowCount; i++)
			{
				string row = string.Empty;
				for (int j = 0; j < csvList.Count; j++)
				{ 
					// Every fragment ends in commas, so blocks joined with no separator still land
					// in separate columns.
					row += csvList[j].GetRow(i);
				}
				sb.AppendLine(row);
			}
			return sb.ToString();
		}
	}
}
