/*
 * Code-behind for a page that asks its bound view model to reload the muscle group list whenever
 * the page appears, and sends any failure to the shared handler.
 */
using System;
using ElneLin;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using HHDApp.Pages.RunTrialPage;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HHDApp.Pages.ManageMuscleGroupsPage
{
	public partial class ManageMuscleGroupsPage : NoNavigationContentPage
	{
		public ManageMuscleGroupsPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				// A missing or differently typed binding context gives null here, and then no
				// reload happens.
				var viewModel = BindingContext as ManageMuscleGroupsViewModel;
				// Reloads the list each time the page appears so changes made elsewhere show on
				// return.
				viewModel?.PopulateMuscleGroups();
			}
			catch (Exception ex)
			{
				if (!ApplicationHelpersLocal.HandleException(ex, true))
					throw;
			}
		}
	}
}
