/*
 * Sets up the application when it is constructed: it makes sure a resource dictionary exists,
 * fills in contact-support tags and the error-message prefix, registers each page with the
 * view-model type that selects it, then builds the root navigation page and installs the device
 * callbacks. The order is fixed. Registration reads the contact-support tags, so the tags are set
 * first. The main page is built only after registration, because creating it registers MainPage
 * and instantiates MainViewModel, whose menu links to the pages registered earlier. DataGrid
 * initialization comes last.
 */
using HHDApp.Devices;
using HHDApp.DranoNex;
using HHDApp.Pages.ContactSupport;
using HHDApp.Pages.DeviceListPage;
using HHDApp.Pages.ForceUnitsDifferPopup;
using HHDApp.Pages.MainPage;
using HHDApp.Pages.ManageMuscleGroupsPage;
using HHDApp.Pages.ManageQuickTestsPage;
using HHDApp.Pages.ManageSettingsPage;
using HHDApp.Pages.ManageSubjectsPage;
using HHDApp.Pages.ManagePasswordPage;
using HHDApp.Pages.AppSettingsPage;
using HHDApp.Pages.MuscleGroupPage;
using HHDApp.Pages.SubjectPage;
using HHDApp.Pages.SubjectResultsPage;
using HHDApp.Pages.DownloadTestsPage;
using HHDApp.Pages.RunTrialPage;
using HHDApp.Pages.SettingPage;
using HHDApp.Pages.TrialDownloadResultPage;
using HHDApp.Pages.TrialResultPage;
using HHDApp.SettingSynchronizer;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.ContactSupport;
using Xamarin.Forms;
using Xamarin.Forms.DataGrid;
using HHDApp.Pages.EnterPasswordPopup;

namespace HHDApp
{
	public partial class App : Application
	{
		public App ()
		{
			InitializeComponent();

            // After this check Application.Current.Resources is never null; a dictionary that
            // already exists is kept unchanged.
            if (Application.Current.Resources == null) {
                Application.Current.Resources = new ResourceDictionary();
            }

            // set custom information needed before customizing application
            ContactSupportTags.CommonTags = new System.Collections.Generic.List<LicContactSupport.SubmissionObject.CommonTags> {
                (LicContactSupport.SubmissionObject.CommonTags)2
            };
            ContactSupportTags.ProductNameTag = "HHDApp";
            ApplicationHelpers.ErrorMessagePrefix = "HHDAppErrorMsg";

            // do this *after* setting up ContactSupportTags since menu pages use info in ContactSupportTags (and we can only instantiate view models in pages after this registration since they're instantiated from their registered "model to page" routing/knowledge)
            RegisterAppSpecificPagesAndContentViews();

            // This must follow registration, because GetNavigationPage creates MainViewModel and
            // its page through ViewFactory.
            MainPage = AppMainPageHelper.Instance.GetNavigationPage();

            // set up all devices callbacks
            ElroRia.AppSpecific.CallBackMethods = new DevComCallbacks();

            DataGridComponent.Init();
        }

		/// <summary>
		/// Only forwards to the base class; nothing app-specific runs at start.
		/// </summary>
		protected override void OnStart ()
		{
			base.OnStart();
		}

		/// <summary>
		/// Only forwards to the base class; nothing app-specific runs on resume.
		/// </summary>
		protected override void OnResume ()
		{
			base.OnResume();
		}

        /// <summary>
        /// Each call maps a view-model type to the page that ViewFactory.CreatePage builds for it.
        /// A page may appear under several view models, but each view-model type is registered
        /// once, so the view model passed in decides which page comes back.
        /// </summary>
        private void RegisterAppSpecificPagesAndContentViews()
        {
            // *** register all pages before initializing/using any view model (in case that view model references another page)

            // ContactSupport Menu Pages
            ViewFactory.RegisterPage<ContactSupportPage, ContactSupportViewModelException>();
            // The same page registered again under a second view model: both contact-support flows
            // share one page.
            ViewFactory.RegisterPage<ContactSupportPage, ContactSupportViewModelUserRequest>();

            // Pages within the Menu Page
            ViewFactory.RegisterPage<ManageSubjectsPage, ManageSubjectsViewModel>();
            ViewFactory.RegisterPage<SubjectPage, SubjectViewModel>();
            ViewFactory.RegisterPage<SubjectResultsPage, SubjectResultsViewModel>();
            ViewFactory.RegisterPage<ManageQuickTestsPage, ManageQuickTestsViewModel>();
            ViewFactory.RegisterPage<ManageMuscleGroupsPage, ManageMuscleGroupsViewModel>();
            ViewFactory.RegisterPage<MuscleGroupPage, MuscleGroupViewModel>();
            ViewFactory.RegisterPage<ManageSettingsPage, ManageSettingsViewModel>();
            ViewFactory.RegisterPage<SettingPage, SettingViewModel>();
            ViewFactory.RegisterPage<SettingSynchronizerPopup, SettingSynchronizerViewModel>();
            ViewFactory.RegisterPage<ForceUnitsDifferPopup, ForceUnitsDifferViewModel>();
            ViewFactory.RegisterPage<RunTrialPage, RunTrialViewModel>();
            ViewFactory.RegisterPage<TrialResultPage, TrialResultViewModel>();
            ViewFactory.RegisterPage<TrialDownloadResultPage, TrialDownloadResultViewModel>();
            ViewFactory.RegisterPage<AppSettingsPage, AppSettingsViewModel>();
            ViewFactory.RegisterPage<ManagePasswordPage, ManagePasswordViewModel>();
            ViewFactory.RegisterPage<EnterPasswordPopup, EnterPasswordViewModel>();

            // Device Pages
			ViewFactory.RegisterPage<DeviceListPage, HandHeldDynamometerDeviceManager>();
            // DownloadTestsPage is registered under the Fast and Slow view models, so either one
            // produces this page.
            ViewFactory.RegisterPage<DownloadTestsPage, DownloadTestsViewModelFast>();
            ViewFactory.RegisterPage<DownloadTestsPage, DownloadTestsViewModelSlow>();
        }
    }
}
