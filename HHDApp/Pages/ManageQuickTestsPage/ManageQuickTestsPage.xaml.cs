/*
 * Code-behind for the quick-test list page: each time the page appears it marks its bound view
 * model as initialized and asks it to refresh the results, sending any failure to the shared
 * handler, which decides whether it is rethrown.
 */
using System;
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
using HHDApp.SelectionHelpers;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HHDApp.Pages.ManageQuickTestsPage
{
	public partial class ManageQuickTestsPage : NoNavigationContentPage
	{
		public ManageQuickTestsPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Marks initialization complete before refreshing, so the refresh runs with the flag
		/// already set.
		/// </summary>
		protected override void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				// When no view model of this type is bound, both steps are skipped.
				var viewModel = BindingContext as ManageQuickTestsViewModel;
				if (viewModel != null)
				{
					viewModel.InitializeComplete = true;
					viewModel.RefreshPage();
				}
			}
			catch (Exception ex)
			{
				if (!ApplicationHelpersLocal.HandleException(ex, true))
					throw;
			}
		}
	}
}
