/*
 * Code-behind that reloads the settings list from the view model each time the page appears.
 */
using System;
using ElneLin;
using ElneLin.Common;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using HHDApp.Controls.AutoCompleteHelpers;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.DranoNex;
using HHDApp.Pages.SettingPage;
using HHDApp.SettingSynchronizer;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace HHDApp.Pages.ManageSettingsPage
{
	public partial class ManageSettingsPage : NoNavigationContentPage
	{
		public ManageSettingsPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				var viewModel = BindingContext as ManageSettingsViewModel;
				viewModel?.PopulateSettings();
				// Clearing the list selection lets the user pick the same setting again after
				// returning, because the view model only navigates when a non-null setting is
				// selected.
				SettingsListView.SelectedItem = null;
			}
			catch (Exception ex)
			{
				if (!ApplicationHelpersLocal.HandleException(ex, true))
					throw;
			}
		}
	}
}
