/*
 * Landing page. On its first appearance it creates the database if needed and restores the stored
 * handheld dynamometer device unless it is running on an emulator. It then creates dummy debug
 * data. Tapped grids give a click sound and a brief dim-then-fade feedback.
 */
using HHDApp.Database;
using HHDApp.Database.DebugData;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.DranoNex;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorsaLio.SoundPlayer;

namespace HHDApp.Pages.MainPage
{
    public partial class MainPage : NoNavigationContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cleared only after all three setup steps succeed, so an exception in any of them leaves
        /// it true and the setup runs again on the next appearance.
        /// </summary>
        bool initialAppearance = true;
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                if (initialAppearance)
                {
                    await AppDatabaseHelper.CreateDatabaseIfNeeded();
                    if (!AppMainPageHelper.RunningOnEmulator) DeviceManager.Instance.HandHeldDynamometerManager.SetToStoredDevice();
                    DebugData.CreateDummyData();
                    
                    initialAppearance = false;
                }
            }
            catch (Exception exc)
            {
                if (!exc.HandleException(true)) throw;
            }
        }

        private void GridTapped(object sender, EventArgs e)
        {
            CustomGrid cg = sender as CustomGrid;
            if (cg != null)
            {
                ApplicationHelpers.PlaySound(SoundType.InputClick);
                cg.Opacity = .5;
                // Opacity drops to 0.5 at once. After 500 ms the one-shot timer fades it back to
                // full over 250 ms; returning false stops the timer.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    cg.FadeTo(1, 250);
                    return false;
                });
            }
        }
    }
}
