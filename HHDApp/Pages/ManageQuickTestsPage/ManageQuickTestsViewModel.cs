/*
 * Backs the quick-test results list, where RetrieveResults loads quick tests filtered by the date
 * range, muscle group and setting. One command opens a new trial page and the other emails the
 * listed results as a table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ElneLin;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using HHDApp.Controls.AutoCompleteHelpers;
using HHDApp.ContentViews.ResultsList;
using HHDApp.Database;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Export;
using HHDApp.DranoNex;
using HHDApp.Pages.RunTrialPage;
using Xamarin.Forms;

namespace HHDApp.Pages.ManageQuickTestsPage
{
	public class ManageQuickTestsViewModel : ResultsListPageViewModelBase
	{
		#region Constructor
		public ManageQuickTestsViewModel()
		{
			NewTestCommand = new Command(async (exec) =>
			{
				try
				{
					// Both commands check for repeated presses under the same page-name key.
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManageQuickTestsPage), 1000))
						return;
					var viewModel = new RunTrialViewModel(null);
					await Navigation.Push(ViewFactory.CreatePage(viewModel));
				}
				catch (Exception ex)
				{
					// Exceptions that HandleException reports as unhandled are rethrown.
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
			ExportQuickTestResultsCommand = new Command(async (exec) =>
			{
				try
				{
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManageQuickTestsPage), 1000))
						return;
					// The "d" format gives the culture's short date pattern. When the range still
					// has its initial values, the same day appears on both sides of the dash.
					var dateRangeString = $"{StartDate.ToString("d")} - {EndDate.ToString("d")}";
					// Only the results currently held in Results are exported, so the export
					// reflects the active filters.
					var export = new ExportTabularQuickTests(Results.Select(item => item.Result), dateRangeString);
					await export.EmailResult();
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
		}
		#endregion

		#region Commands
		public ICommand NewTestCommand { get; }
		public ICommand ExportQuickTestResultsCommand { get; }
		#endregion

		#region Methods
		protected override void InitializeDates()
		{
			// Both ends start at the current moment, time of day included, and are passed to the
			// filter as they are.
			StartDate = DateTime.Now;
			EndDate = DateTime.Now;
		}

		protected override List<HHDResult> RetrieveResults()
		{
			var dataTables = new DataTables(false);
			return dataTables.GetFilteredQuickTests(StartDate, EndDate, SelectedMuscleGroup, SelectedSetting);
		}
		#endregion
	}
}
