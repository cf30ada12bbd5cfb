/*
 * Top bar control with a back button and a menu button whose commands drive app navigation. The
 * back command hands off to the shared navigation helper. The menu command shows an action sheet
 * of text options and dispatches on the chosen string: pushing management, settings, download,
 * password or support pages, connecting a device, showing the manual, opening the privacy policy
 * in a browser, returning to the root page or exporting the database. When password protection is
 * on, export first opens a password popup, and the popup's events close it and then continue or
 * abandon the export.
 */
using HHDApp.Export;
using HHDApp.Pages.AppSettingsPage;
using HHDApp.Pages.DownloadTestsPage;
using HHDApp.Pages.EnterPasswordPopup;
using HHDApp.Pages.ManageMuscleGroupsPage;
using HHDApp.Pages.ManagePasswordPage;
using HHDApp.Pages.ManageSettingsPage;
using HHDApp.Pages.TrialResultPage;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.ContactSupport;
using LorsaLio.FileOperations;
using LorsaLio.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System;
using HHDApp.Devices;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;

namespace HHDApp.ContentViews.TopBar
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class TopBarContentView : ContentView
    {
        /// <summary>
        /// Bindable so pages can set the header text from XAML or a binding; it defaults to an
        /// empty string and flows one way into the control.
        /// </summary>
        public static readonly BindableProperty PageHeaderTextProperty =
            BindableProperty.Create(
                propertyName: "PageHeaderText",
                returnType: typeof(string),
                declaringType: typeof(TopBarContentView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.OneWay
            );

        /// <summary>
        /// Each constant is both the text shown in the action sheet and the case label it is
        /// matched against, so changing one changes both.
        /// </summary>
        private const string SelectDevice = "Select Device";
        private const string ManageMuscleGroups = "Manage Muscle Groups";
        private const string ManageSettings = "Manage Settings";
        private const string AppSettings = "App Settings";
        private const string ShowManual = "Show Manual";
        private const string ExportData = "Export Data";
        private const string ContactSupport = "Contact Support";
        private const string PrivacyPolicy = "Privacy Policy";
        private const string DownloadTests = "Download Tests";
        private const string ManagePassword = "Manage Password";
        private const string HomePage = "Home Page";

        private IScreenSize screenSizeHelper;

        /// <summary>
        /// Read only when the menu list is built; setting it false drops the Home Page entry.
        /// </summary>
        public bool ShowHomePageOption { private get; set; } = true;

        public TopBarContentView()
        {
            // Fetched before InitializeComponent so ButtonHeightRequest can use it as soon as
            // bindings read it.
            screenSizeHelper = DependencyService.Get<IScreenSize>();

            InitializeComponent();
            
            BackCommand = new Command((exec) =>
            {
                // Both commands pass the same key and interval to the press check and do nothing
                // when it reports a repeat press.
                if (ApplicationHelpers.CheckForMultiplePresses("TopBar", 1000))
                    return;

                NavigationPageHelper.Instance.HandleNavigationBackPress();
            });

            HamburgerCommand = new Command((exec) =>
            {
                if (ApplicationHelpers.CheckForMultiplePresses("TopBar", 1000))
                    return;

                ShowHamburgerMenu();
            });
        }

        private ICommand backCommand;
        public ICommand BackCommand
        {
            get
            {
                return backCommand;
            }
            set
            {
                backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }

        private ICommand hamburgerCommand;
        public ICommand HamburgerCommand
        {
            get
            {
                return hamburgerCommand;
            }
            set
            {
                hamburgerCommand = value;
                OnPropertyChanged("HamburgerCommand");
            }
        }

        /// <summary>
        /// Screens shorter than 700 get a fixed 21; taller ones get 3 percent of the height, so
        /// 1000 gives 30. At exactly 700 the formula also yields 21, so the two branches meet. The
        /// value is recomputed on each read and raises no change notification.
        /// </summary>
        public double ButtonHeightRequest
        {
            get
            {
                var height = 0.0;

                if (screenSizeHelper.Height < 700)
                    height = 21;
                else
                    height = 0.03 * screenSizeHelper.Height;

                return height;
            }
        }

        public string PageHeaderText
        {
            get { return (string)GetValue(PageHeaderTextProperty); }
            set { SetValue(PageHeaderTextProperty, value); }
        }

        private bool showHamburger = false;
        public bool ShowHamburger
        {
            get { return showHamburger; }
            set
            {
                showHamburger = value;
                OnPropertyChanged("ShowHamburger");
            }
        }

        private bool showBackArrow = false;
        public bool ShowBackArrow
        {
            get { return showBackArrow; }
            set
            {
                showBackArrow = value;
                OnPropertyChanged("ShowBackArrow");
            }
        }

        /// <summary>
        /// Built fresh on every read, in the order the sheet displays them, with Home Page last and
        /// only when enabled.
        /// </summary>
        private List<string> HamburgerMenuOptions
        {
            get
            {
                var options = new List<string>();

                options.Add(SelectDevice);
                options.Add(ManageMuscleGroups);
                options.Add(ManageSettings);
                options.Add(AppSettings);
                options.Add(ShowManual);
                options.Add(ExportData);
                options.Add(DownloadTests);
                options.Add(ManagePassword);
                options.Add(ContactSupport);
                options.Add(PrivacyPolicy);
                if (ShowHomePageOption)
                    options.Add(HomePage);

                return options;
            }
        }

        private async void ShowHamburgerMenu()
        {
            // Choosing Cancel returns a string that matches no case label, so the switch does
            // nothing.
            var result = await App.Current.MainPage.DisplayActionSheet(string.Empty, "Cancel", null, HamburgerMenuOptions.ToArray());
            switch (result)
            {
                case SelectDevice:
                    DeviceManager.Instance.HandHeldDynamometerManager.SelectAndConnect();
                    break;
                case ManageMuscleGroups:
                    var muscleGroupsViewModel = new ManageMuscleGroupsViewModel();
                    await App.Current.MainPage.Navigation.PushAsync(ViewFactory.CreatePage(muscleGroupsViewModel));
                    break;
                case ManageSettings:
                    var settingsViewModel = new ManageSettingsViewModel();
                    await App.Current.MainPage.Navigation.PushAsync(ViewFactory.CreatePage(settingsViewModel));
                    break;
                case AppSettings:
                    var appSettingsViewModel = new AppSettingsViewModel();
                    await App.Current.MainPage.Navigation.PushAsync(ViewFactory.CreatePage(appSettingsViewModel));
                    break;
                case ShowManual:
                    DependencyService.Get<IShowManual>().ShowManual();
                    break;
                case ExportData:
                    // With protection on, export waits for the popup's CorrectPasswordEntered
                    // event; otherwise it runs immediately.
                    if (PasswordSettingRepository.Instance.RetrievePasswordProtectionEnabled())
                    {
                        var viewModel = new EnterPasswordViewModel();
                        viewModel.CorrectPasswordEntered += CorrectPasswordEnteredExportData;
                        viewModel.Cancelled += EnterPasswordCancelled;
                        await AppMainPageHelper.Instance.AppMainViewModelReference.Navigation.PushPopupAsync(ViewFactory.CreatePopupPage(viewModel));
                    }
                    else
                    { 
                        await ExportAllData();
                    }
                    break;
                case DownloadTests:
                    DownloadTestsViewModelBase downloadTestsViewModel;
                    // The app setting chooses which download view model variant is created; both
                    // share the base type pushed below.
                    if (AppSettingRepository.Instance.UseLegacyDownload)
                        downloadTestsViewModel = new DownloadTestsViewModelSlow();
                    else
                        downloadTestsViewModel = new DownloadTestsViewModelFast();
                    
                    await App.Current.MainPage.Navigation.PushAsync(ViewFactory.CreatePage(downloadTestsViewModel));
                    break;
                case ManagePassword:
                    var managePasswordViewModel = new ManagePasswordViewModel();
                    await App.Current.MainPage.Navigation.PushAsync(ViewFactory.CreatePage(managePasswordViewModel));
                    break;
                case ContactSupport:
                    var message = DeviceManager.Instance.CreateContactSupportApplicationMessage();
                    await App.Current.MainPage.Navigation.PushAsync(ViewFactory.CreatePage(new ContactSupportViewModelUserRequest(message)));
                    break;
                case PrivacyPolicy:
                    var url = "https://vendor.example/pages/privacy-policy-dynodata-app";
                    // A failure to open the browser is caught and passed to the local exception
                    // handler, so it does not propagate out of this async void method.
                    try
                    {
                        await Launcher.OpenAsync(url);
                    }
                    catch (Exception ex)
                    {
                        ApplicationHelpersLocal.HandleException(ex, false);
                    }
                    break;
                case HomePage:
                    // Only a BaseViewModel binding context provides the navigation used to return
                    // to the root; any other context makes this choice do nothing.
                    if(BindingContext is BaseViewModel baseViewModel)
                        await baseViewModel.Navigation.PopToRoot();
                    break;
            }
        }

        /// <summary>
        /// Detaches itself from the popup's view model before closing the popup.
        /// </summary>
        private async void EnterPasswordCancelled(object sender, EventArgs e)
        {
            if (sender is EnterPasswordViewModel viewModel)
                viewModel.Cancelled -= EnterPasswordCancelled;
            await AppMainPageHelper.Instance.AppMainViewModelReference.Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Unsubscribes, closes the password popup, then exports, so the export starts only after
        /// the popup is gone.
        /// </summary>
        private async void CorrectPasswordEnteredExportData(object sender, EventArgs e)
        {
            if(sender is EnterPasswordViewModel viewModel)
                viewModel.CorrectPasswordEntered -= CorrectPasswordEnteredExportData;
            await AppMainPageHelper.Instance.AppMainViewModelReference.Navigation.PopPopupAsync();
            await ExportAllData();
        }

        /// <summary>
        /// Creates a new exporter on each call and awaits its EmailResult step.
        /// </summary>
        private async Task ExportAllData()
        {
            var exporter = new ExportTabularAllDatabase();
            await exporter.EmailResult();
        }
    }
}
