/*
 * Code-behind that reloads the subject list each time the page appears and then clears the
 * autocomplete selection.
 */
using System;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using HHDApp.Controls.AutoCompleteHelpers;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace HHDApp.Pages.ManageSubjectsPage
{
	public partial class ManageSubjectsPage : NoNavigationContentPage
	{
		public ManageSubjectsPage()
		{
			InitializeComponent();
		}

		protected override async void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				var viewModel = BindingContext as ManageSubjectsViewModel;
				if (viewModel != null)
				{
					// The selection is cleared only after the load finishes, so coming back from a
					// subject's results page leaves no subject picked.
					await viewModel.PopulateSubjects();
					SubjectAutoCompleteView.ClearSelectedItem();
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
