/*
 * Download mode that sends one request for the test count and all saved tests, then collects
 * results as they arrive. The download ends either on the device's retrieval-completed event or
 * through a one-second polling timer, once more than two seconds pass after the last count or
 * test. Both paths run HandleTestRetrievalCompleted, which closes the busy popup once and shows at
 * most one error alert per download.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using HHDApp.Pages.TrialDownloadResultPage;
using Xamarin.Forms;

namespace HHDApp.Pages.DownloadTestsPage
{
    public class DownloadTestsViewModelFast : DownloadTestsViewModelBase
    {
        /// <summary>
        /// Reset to null by each download and stays null until its first count or test arrives, so
        /// the timeout never starts counting before the device answers.
        /// </summary>
        DateTime? lastResultReceived;
        #region Flags
        /// <summary>
        /// StartDownload resets both flags. Once retrievalCompletedReceived is set, the timer stops
        /// on its next tick.
        /// </summary>
        bool retrievalCompletedReceived = false;
        bool errorMessageDisplayed = false;
        #endregion

        protected override void StartDownload()
        {
            this.retrievalCompletedReceived = false;
            this.errorMessageDisplayed = false;
            this.lastResultReceived = null;
            this.HHDDevice.RequestTestCountAndSavedTests();
            this.StartTimeoutTimer();
        }

        protected override void HHDDeviceTestCountReceived(object sender, int count)
        {
            this.TestCount = count;
            this.lastResultReceived = DateTime.Now;
        }

        protected override void HHDDeviceTestDataReceived(object sender, TrialDownloadResultViewModel message)
        {
            this.AddResult(message);
            this.lastResultReceived = DateTime.Now;
        }

        protected override void HHDDeviceTestRetrievalCompleted(object sender, EventArgs e)
        {
            this.HandleTestRetrievalCompleted();
        }

        protected override void HHDDeviceTestListReceived(object sender, byte[] payload)
        {
            // Nothing to do here.
        }

        async void HandleTestRetrievalCompleted()
        {
            try
            {
                if (!this.retrievalCompletedReceived)
                {
                    // Set before the pop is awaited, so a call during the pop does not pop again.
                    this.retrievalCompletedReceived = true;
                    await this.Navigation.PopPopupAsync();
                }
            }
            catch (Exception)
            {
                //DO NOT DO ANYTHING WITH EXCEPTION. THIS HAPPENS ON OCCASION AND STOPS APP FROM FUNCTIONING.
            }
            // Set again here because the pop step may be skipped or may throw. Later calls still
            // reach the error check unless an alert was already shown.
            this.retrievalCompletedReceived = true;
            if (this.errorMessageDisplayed)
                return;

            var errorMessage = string.Empty;
            // For example, a reported count of 10 with 8 results gives "Not all tests were
            // received. Please try again...".
            if (this.Results.Count < this.TestCount)
                errorMessage = "Not all tests were received. ";
            else if (!this.Results.ToList().GroupBy(x => x.TestNumber).All(x => x.Count() == 1))
                errorMessage = "Duplicate test numbers received. ";
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                this.errorMessageDisplayed = true;
                errorMessage += "Please try again. If problem persists, go to app settings and enable legacy download.";
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert("Download Error", errorMessage, "OK");
                    });
            }
        }

        void StartTimeoutTimer()
        {
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (this.retrievalCompletedReceived)
                    return false;
                if (this.lastResultReceived.HasValue)
                {
                    // For example, if the last test arrived at 10.0 s, a tick at 11.5 s keeps
                    // waiting and a tick at 12.5 s ends the download. Until the first count or
                    // test arrives, the timer keeps ticking.
                    if (DateTime.Now > this.lastResultReceived.Value.AddSeconds(2))
                    {
                        this.HandleTestRetrievalCompleted();
                        return false;
                    }
                    else
                        return true;
                }
                else
                    return true; 
            });
        }
    }
}
