/*
 * Code-behind for a page that reads the screen size once, when the page is built, and tracks a pan
 * gesture on it. When a pan finishes after travelling far enough along both axes, it asks the
 * bound ManagePasswordViewModel to handle a reset-password swipe.
 */
using System;
using ElneLin;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using HHDApp.Controls.AutoCompleteHelpers;
using HHDApp.Database;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.DranoNex;
using HHDApp.Pages.RunTrialPage;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HHDApp.Pages.ManagePasswordPage
{
	public partial class ManagePasswordPage : NoNavigationContentPage
	{
		private readonly double pageWidth;
		private readonly double pageHeight;
		private double latestPanX;
		private double latestPanY;

		public ManagePasswordPage()
		{
			InitializeComponent();
			var screenSize = DependencyService.Get<IScreenSize>();
			pageWidth = screenSize.Width;
			pageHeight = screenSize.Height;
		}

		private void HandlePan(object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType)
			{
				case GestureStatus.Running:
					latestPanX = e.TotalX;
					latestPanY = e.TotalY;
					break;
				case GestureStatus.Completed:
					// Both ratios must exceed 0.75, in either direction. On a 400 by 800 screen
					// the drag must cover more than 300 across and more than 600 up or down.
					if (Math.Abs(latestPanX / pageWidth) > .75 && Math.Abs(latestPanY / pageHeight) > .75)
					{
						var viewModel = BindingContext as ManagePasswordViewModel;
						viewModel?.HandleResetPasswordSwipe();
					}
					// The totals are cleared so the next gesture starts from zero.
					latestPanX = 0;
					latestPanY = 0;
					break;
			}
		}
	}
}
