/*
 * Shared view model for pulling saved tests off the selected hand-held dynamometer, then listing,
 * opening and emailing them. DownloadTestsCommand clears the list, shows a busy popup, subscribes
 * the four device events and then calls the subclass's StartDownload. Subclasses react to those
 * events, feed each received test through AddResult and close the popup. AddResult and ClearData
 * keep two flags that decide which column layout the page shows, based on whether results use
 * kilopascals. On an emulator the device path is skipped and simulated results fill the list
 * instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using HHDApp.Devices;
using HHDApp.Export;
using HHDApp.DranoNex;
using HHDApp.Pages.TrialDownloadResultPage;
using HHDApp.SelectionHelpers;
using LorsaLio.AppStructure;
using Xamarin.Forms;

namespace HHDApp.Pages.DownloadTestsPage
{
	public abstract class DownloadTestsViewModelBase : BaseViewModel
	{
        #region Private properties

        private ObservableCollection<TrialDownloadResultViewModel> results;
        private TrialDownloadResultViewModel selectedResult;
        /// <summary>
        /// These flags record whether any result uses kilopascals and whether any does not. Both
        /// start false, ClearData resets them, and only AddResult sets them to true.
        /// </summary>
        private bool hasNonKpaColumn = false;
        private bool hasKpaColumn = false;
        #endregion

        #region Public Properties
        public ObservableCollection<TrialDownloadResultViewModel> Results
        {
            get
            {
                return results;
            }

            set
            {
                SetProperty(ref results, value);
            }
        }

        public TrialDownloadResultViewModel SelectedResult
        {
            get
            {
                return selectedResult;
            }

            set
            {
                // A page is pushed only when SetProperty returns true and the new value is not
                // null, so clearing the selection never navigates.
                if (SetProperty(ref selectedResult, value) && value != null)
                {
					Navigation.Push(ViewFactory.CreatePage(SelectedResult));
                }
            }
        }

        public ICommand DownloadTestsCommand { get; }

        public ICommand ExportTableCommand { get; }

        public ICommand ExportTimeForceCommand { get; }

        public string PeakForceHeader
        {
            get
            {
                return $"Peak Force{this.ForceUnitsString}";
            }
        }

        public string AverageForceHeader
        {
            get
            {
                return $"Average Force{this.ForceUnitsString}";
            }
        }
        string ForceUnitsString
        {
            get
            {
                return $" ({ForceUnitsEnumHelper.GetAbbreviationForForceUnits(Database.Repositories.AppSettingRepository.Instance.ForceUnits)})";
            }
        }

        /// <summary>
        /// Once the list holds any results, exactly one of these three is true, and all three are
        /// false while it is empty. For example, results that all use kilopascals give
        /// ShowKpaOnlyColumns.
        /// </summary>
        public bool ShowAllColumns { get { return hasNonKpaColumn && hasKpaColumn;} }
        public bool ShowNonKpaOnlyColumns { get { return hasNonKpaColumn && !hasKpaColumn; } }
        public bool ShowKpaOnlyColumns { get { return !hasNonKpaColumn && hasKpaColumn; } }

        public double HeaderFontSize => LorsaLio.Controls.RelativeControlHelper.GetAbsoluteFontSize(24);

        public HandHeldDynamometerDeviceManager HHDManager 
		{ 
			get 
			{ 
				return DeviceManager.Instance.HandHeldDynamometerManager; 
			} 
		}

        public HandHeldDynamometerViewModel HHDDevice
        {
            get
            {
                // The cast throws if the selected device is of another type; a null device comes
                // through as null.
                return (HandHeldDynamometerViewModel)this.HHDManager.CurrentSelectedDevice;
            }
        }
        /// <summary>
        /// Number of tests the device reports. Subclasses set it and compare it with Results.Count
        /// to detect a short download.
        /// </summary>
        protected int TestCount { get; set; }
        #endregion

        #region Constructors

        public DownloadTestsViewModelBase()
		{
            this.Results = new ObservableCollection<TrialDownloadResultViewModel>();

            this.DownloadTestsCommand = new Command(async exec =>
            {
                try
                {
                    // When CheckForMultiplePresses returns true, the command does nothing.
                    if (LorsaLio.ApplicationHelpers.CheckForMultiplePresses(nameof(DownloadTestsPage)))
                        return;
                    if (AppMainPageHelper.RunningOnEmulator)
                    {
                        this.CreateSimulatedData();
                        return;
                    }
                    // The list is cleared and the events subscribed before StartDownload, so
                    // device responses are not missed and earlier results are gone.
                    ClearData();
                    await this.Navigation.PushPopupAsync(new BusyPopup("Loading Tests"));
                    this.SubscribeEvents();
                    this.StartDownload();
                }
                catch (Exception ex)
                {
                    // When HandleException returns false, the exception is rethrown from the
                    // command's async lambda.
                    if (!ApplicationHelpersLocal.HandleException(ex))
                        throw;
                }
            });

            this.ExportTimeForceCommand = new Command(async exec =>
            {
                try
                {
                    if (LorsaLio.ApplicationHelpers.CheckForMultiplePresses(nameof(DownloadTestsPage)))
                        return;
                    var export = new ExportWithTimeForce(this.Results, "all downloaded tests");
                    await export.EmailResult();
                }
                catch (Exception ex)
                {
                    if (!ApplicationHelpersLocal.HandleException(ex))
                        throw;
                }
            });

            this.ExportTableCommand = new Command(async exec =>
            {
                try
                {
                    var export = new ExportTabularDownloadTrials(this.Results);
                    await export.EmailResult();
                }
                catch (Exception ex)
                {
                    if (!ApplicationHelpersLocal.HandleException(ex))
                        throw;
                }
            });
        }
        #endregion

        #region Methods
        public void SubscribeEvents()
        {
            if (!AppMainPageHelper.RunningOnEmulator)
            {
                // Detaching first keeps the handlers from being attached twice when a download is
                // repeated.
                this.UnsubscribeEvents();
                var hhdDevice = (HandHeldDynamometerViewModel)(DeviceManager.Instance.HandHeldDynamometerManager.CurrentSelectedDevice);
                // With no selected device nothing is subscribed; on an emulator this method and
                // UnsubscribeEvents do nothing.
                if (hhdDevice != null)
                {
                    hhdDevice.TestCountReceived += this.HHDDeviceTestCountReceived;
                    hhdDevice.TestListReceived += this.HHDDeviceTestListReceived;
                    hhdDevice.TestDataReceived += this.HHDDeviceTestDataReceived;
                    hhdDevice.TestRetrievalCompleted += this.HHDDeviceTestRetrievalCompleted;
                }
            }
        }

        public void UnsubscribeEvents()
        {
            if (!AppMainPageHelper.RunningOnEmulator)
            {
                var hhdDevice = (HandHeldDynamometerViewModel)(DeviceManager.Instance.HandHeldDynamometerManager.CurrentSelectedDevice);
                if (hhdDevice != null)
                {
                    hhdDevice.TestCountReceived -= this.HHDDeviceTestCountReceived;
                    hhdDevice.TestListReceived -= this.HHDDeviceTestListReceived;
                    hhdDevice.TestDataReceived -= this.HHDDeviceTestDataReceived;
                    hhdDevice.TestRetrievalCompleted -= this.HHDDeviceTestRetrievalCompleted;
                }
            }
        }

        void ClearData()
        {
            this.Results.Clear();
            this.hasNonKpaColumn = false;
            this.hasKpaColumn = false;
            this.OnPropertyChanged(nameof(this.ShowAllColumns));
            this.OnPropertyChanged(nameof(this.ShowNonKpaOnlyColumns));
            this.OnPropertyChanged(nameof(this.ShowKpaOnlyColumns));
        }

        protected void AddResult(TrialDownloadResultViewModel result)
        {
            // Only the first result for a test number is kept; a later one with the same
            // TestNumber is dropped and leaves the flags unchanged.
            var dupe = this.Results.FirstOrDefault(r => r.TestNumber == result.TestNumber);
            if (dupe != null)
                return;
            this.Results.Add(result);
            // Each added result sets one flag, and then all three layout properties are raised so
            // the page can switch columns.
            if (result.UsesKilopascals)
                this.hasKpaColumn = true;
            else
                this.hasNonKpaColumn = true;

            this.OnPropertyChanged(nameof(this.ShowAllColumns));
            this.OnPropertyChanged(nameof(this.ShowNonKpaOnlyColumns));
            this.OnPropertyChanged(nameof(this.ShowKpaOnlyColumns));
        }

        #region Abstract Methods
        protected abstract void StartDownload();
        protected abstract void HHDDeviceTestCountReceived(object sender, int count);
        protected abstract void HHDDeviceTestListReceived(object sender, byte[] payload);
        protected abstract void HHDDeviceTestDataReceived(object sender, TrialDownloadResultViewModel message);
        protected abstract void HHDDeviceTestRetrievalCompleted(object sender, EventArgs e);
        #endregion

        #region Testing
        void CreateSimulatedData()
        {
            ClearData();
            // Creates 29 results numbered 1 to 29, each using kilopascals by a random draw with
            // about even odds. The numbers are distinct, so AddResult keeps all of them.
            for (int i = 1; i < 30; i++)
            {
                var useKPa = Database.DebugData.RandomItemGenerator.Generator.NextDouble() > 0.5;
                AddResult(new TrialDownloadResultViewModel(i, DateTime.Now, 55.4, useKPa));
            }
        }
        #endregion
        #endregion
    }
}
