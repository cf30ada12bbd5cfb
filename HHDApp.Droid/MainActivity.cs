/*
 * Starts the app on Android. OnCreate first initializes Xamarin.Forms and the current-activity
 * plugin. It then stores app-wide names and resource settings in ApplicationSpecific and
 * DroidAppSpecific, and registers the Android implementation of each shared service with
 * DependencyService. Only after that does it hand control to a new App, so those values and
 * services are in place before the App is built. The assembly attributes tie each custom Forms
 * control to its Android renderer, and OnBackPressed routes the hardware back key.
 */
using Android.App;
using Android.OS;
using ElroRia;
using LorsaLio.ContactSupport;
using LorsaLio.Controls;
using LorsaLio.Data;
using LorsaLio.Droid;
using LorsaLio.Droid.ContactSupport;
using LorsaLio.Droid.Controls;
using LorsaLio.Droid.Data;
using LorsaLio.Droid.FileOperations;
using LorsaLio.Droid.NotificationService;
using LorsaLio.Droid.SoundPlayer;
using LorsaLio.FileOperations;
using LorsaLio.NotificationService;
using LorsaLio.SoundPlayer;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]
[assembly: ExportRenderer(typeof(ValidatedNumericCustomEntry), typeof(ValidatedNumericCustomEntryRenderer))]
[assembly: ExportRenderer(typeof(CustomEditor), typeof(CustomEditorRenderer))]
[assembly: ExportRenderer(typeof(CustomPicker), typeof(CustomPickerRenderer))]
[assembly: ExportRenderer(typeof(CustomDatePicker), typeof(CustomDatePickerRenderer))]
[assembly: ExportRenderer(typeof(ButtonReplacingPicker), typeof(ButtonReplacingPickerRenderer))]

namespace HHDApp.Droid
{
    /// <summary>
    /// MainLauncher makes this the activity that is started when the app is launched.
    /// </summary>
    [Activity(Label = "DynoData", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Forms must be initialized before LoadApplication builds the App.
            Forms.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            // ApplicationInformationAndroid reports AppName as the product name and the
            // ExecutingAssembly's version as the product version, so both must be set here.
            ApplicationSpecific.AppName = "DynoData";
            ApplicationSpecific.ExecutingAssembly = typeof(MainActivity).Assembly;
            ApplicationSpecific.MainActivity = this;
            ApplicationSpecific.RawResourceType = typeof(Resource.Raw);
            ApplicationSpecific.DatabaseNameBase = "DynoData";
            ApplicationSpecific.DatabaseNameExtension = ".db3";
            ApplicationSpecific.CurrentManualName = "DynoDataManual.pdf";
            ApplicationSpecific.FileProviderSuffix = "fileprovider";
            DroidAppSpecific.MainActivity = this;

            DependencyService.Register<ISQLite, SQLiteAndroid>();
            DependencyService.Register<IFileOperations, FileOperationsAndroid>();
            DependencyService.Register<IShowManual, ShowManualAndroid>();
            DependencyService.Register<IOpenPdf, OpenPdfAndroid>();
            DependencyService.Register<INotificationService, NotificationServiceAndroid>();
            DependencyService.Register<IPlaySounds, PlaySoundsAndroid>();
            DependencyService.Register<IScreenSize, ScreenSizeAndroid>();
            DependencyService.Register<IApplicationInformation, ApplicationInformationAndroid>();
            DependencyService.Register<IDevComMobileManager, DevComManagerDroid>();

            LoadApplication(new App());
        }

        /// <summary>
        /// An open popup gets the back key first, then the app's pages; the activity finishes only
        /// when neither takes it.
        /// </summary>
        public override async void OnBackPressed()
        {
            // SendBackPressed is true when a popup consumed the key; a BusyPopup always consumes
            // it, so back does nothing while one shows.
            if (Rg.Plugins.Popup.Popup.SendBackPressed())
                return;

            // Android's call returns at this await; base.OnBackPressed, which finishes the
            // activity, runs afterwards and only when the pages report the key unhandled.
            if (!await AppMainPageHelper.Instance.HandleHardwareBackPress())
                base.OnBackPressed();
        }
    }
}
