/*
 * Lazily creates a single helper that builds the app's root navigation page around MainPage and
 * keeps the MainViewModel it used. Hardware back presses are passed on to NavigationPageHelper.
 */
using System;
using HHDApp.Pages.MainPage;
using LorsaLio.AppStructure;
using Xamarin.Forms;

namespace HHDApp
{
    public class AppMainPageHelper
    {
        public static bool RunningOnEmulator;

        #region Singleton

        private static AppMainPageHelper instance;

        /// <summary>
        /// Created on first access, then reused.
        /// </summary>
        public static AppMainPageHelper Instance => instance ?? (instance = new AppMainPageHelper());

        #endregion
        
        public MainViewModel AppMainViewModelReference { get; private set; }

        public async System.Threading.Tasks.Task<bool> HandleHardwareBackPress() {
            return await NavigationPageHelper.Instance.HandleHardwareBackPress();
        }

        public NavigationPage GetNavigationPage()
        {
            return NavigationPageHelper.Instance.GetNavigationPage(GetMyPage());
        }

        private Page GetMyPage()
        {
            // must happen after all pages that options on the menu link to are registered
            ViewFactory.RegisterPage<MainPage, MainViewModel>();

            // Each call creates a new MainViewModel and replaces the stored reference, so the
            // reference always matches the most recently built page.
            AppMainViewModelReference = new MainViewModel();
            Page page = ViewFactory.CreatePage(AppMainViewModelReference);

            return page;
        }
    }
}
