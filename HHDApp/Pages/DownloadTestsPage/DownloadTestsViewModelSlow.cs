/*
 * Download mode that asks for the test count, then the list of test numbers, then each saved test
 * one at a time. It requests the next test only after the previous one arrives, and it ignores the
 * device's retrieval-completed event.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using HHDApp.Pages.TrialDownloadResultPage;
using LorsaLio;

namespace HHDApp.Pages.DownloadTestsPage
{
    public class DownloadTestsViewModelSlow : DownloadTestsViewModelBase
    {
        int nextIndexToRequest = 0;
        List<int> testList = new List<int>();
        protected override void StartDownload()
        {
            this.nextIndexToRequest = 0;
            this.TestCount = 0;
            this.testList.Clear();
            this.HHDDevice.RequestTestCount();
        }

        protected override void HHDDeviceTestCountReceived(object sender, int count)
        {
            this.TestCount = count;
            this.HHDDevice.RequestTestList();
        }

        protected override void HHDDeviceTestListReceived(object sender, byte[] payload)
        {
            for (int i = 0; i < (payload.Length / 2); i++)
            {
                // Each test number is two bytes, high byte first: bytes 0x01 and 0x2C give 256 +
                // 44 = 300. An odd final byte is ignored.
                int testNumber = (payload[2 * i] << 8) + payload[(2 * i) + 1];
                this.testList.Add(testNumber);
            }

            // The list may come in several payloads, so test requests start only once the
            // collected numbers reach the reported count.
            if (this.testList.Count >= this.TestCount)
                this.RequestNextTestOrEnd();
        }

        protected override void HHDDeviceTestDataReceived(object sender, TrialDownloadResultViewModel message)
        {
            this.AddResult(message);
            this.nextIndexToRequest++;
            this.RequestNextTestOrEnd();
        }

        protected override void HHDDeviceTestRetrievalCompleted(object sender, EventArgs e)
        {
        }

        async void RequestNextTestOrEnd()
        {
            // Past the end of the list, a result count below TestCount triggers a notice to the
            // user, and the busy popup is closed.
            if (this.nextIndexToRequest >= this.testList.Count)
            {
                if (this.Results.Count < this.TestCount)
                    ApplicationHelpers.NotifyUser("Not all tests were retrieved. Please try again. Contact support if problem persists.", false, false);
                await this.Navigation.PopPopupAsync();
                return;
            }
            this.HHDDevice.RequestSavedTest(this.testList[this.nextIndexToRequest]);
        }
    }
}
