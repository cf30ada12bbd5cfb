/*
 * Turns a test record downloaded from the dynamometer into a reviewable trial and lets the user
 * email it. DecodeMessage reads a 20-byte header with the test number, sample count, peak, zero,
 * slope, setting, units and date. It then converts each 2-byte sample into force with
 * CalculateForce, which depends on the testZero and testSlope fields set earlier in the same pass.
 * From these samples it fills DataPoints, the average, peak-to-end, end and percent-decrease
 * figures, and finally the review graph. The other constructor skips decoding and sets only the
 * summary values.
 */
using System;
using System.Linq;
using System.Windows.Input;
using HHDApp.Database.Models;
using HHDApp.Devices;
using HHDApp.Devices.SettingInterpreters;
using LorsaLio;
using LorsaLio.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HHDApp.Export;
using HHDApp.DranoNex;
using HHDApp.SelectionHelpers;
using HHDApp.Trial;
using ElneLin.Common;

namespace HHDApp.Pages.TrialDownloadResultPage
{
	public partial class TrialDownloadResultPage : NoNavigationContentPage
	{
		public TrialDownloadResultPage ()
		{
			InitializeComponent ();
		}
	}

    public class TrialDownloadResultViewModel : TrialReviewViewModelBase
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so ExportTrialCommand exists before
        /// decoding fills the properties.
        /// </summary>
        public TrialDownloadResultViewModel(byte[] payload) : this() { DecodeMessage(payload); }

        /// <summary>
        /// Builds a summary-only model: DataPoints and the graph are left untouched.
        /// </summary>
        public TrialDownloadResultViewModel(int testNumber, DateTime testTime, double peakForcePounds, bool usesKilopascals) : this()
        {
            TestNumber = testNumber;
            DateAndTime = testTime;
            PeakForcePounds = peakForcePounds;
            UsesKilopascals = usesKilopascals;
        }

        public TrialDownloadResultViewModel()
        {
            ExportTrialCommand = new Command(async exec =>
                                             {
                                                 try
                                                 {
                                                     if (ApplicationHelpers.CheckForMultiplePresses("TrialDownloadResultPage", 1000))
                                                     {
                                                         return;
                                                     }
                                                     
                                                     // For test 7 the email subject reads "downloaded
                                                     // test number 7". The whole view model is passed to
                                                     // the exporter as the data source.
                                                     var emailSubject = "downloaded test number " + TestNumber.ToString();
                                                     var export = new ExportWithTimeForce(this, emailSubject);
                                                     await export.EmailResult();
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     if (!ApplicationHelpersLocal.HandleException(ex))
                                                     {
                                                         throw;
                                                     }
                                                 }
                                             });
        }

        public ICommand ExportTrialCommand { get; }

        private int testNumber = 0;

        public int TestNumber
        {
            get { return testNumber; }
            set { SetProperty(ref testNumber, value); }
        }

        public String TestNumberString
        {
            get { return "Test " + TestNumber; }
        }
        
        private int? customSettingNumber = null;

        public int? CustomSettingNumber
        {
            get { return customSettingNumber; }
            set { SetProperty(ref customSettingNumber, value); }
        }

        /// <summary>
        /// A null CustomSettingNumber means the default setting. For example, number 3 shows the
        /// matching hardware setting's name if one is listed, otherwise "Custom Setting 3".
        /// </summary>
        public string SettingString
        {
            get
            {
                if (CustomSettingNumber.HasValue)
                {
                    // The `?.` covers a null settings list, which then falls through to the
                    // "Custom Setting" text.
                    var setting = HandHeldDynamometerViewModel.HardwareSettings?.FirstOrDefault(s => s.SettingNumber == CustomSettingNumber.Value);

                    if (setting != null)
                    {
                        return setting.Name;
                    }
                    else
                    {
                        return "Custom Setting " + CustomSettingNumber.Value;
                    }
                }
                else
                {
                    return "Default Setting";
                }
            }
        }

        private TrialGraphViewModelReview currentTrialGraph;

        public TrialGraphViewModelReview CurrentTrialGraph
        {
            get { return currentTrialGraph; }
            set { SetProperty(ref currentTrialGraph, value); }
        }

        /// <summary>
        /// Filled by DecodeMessage before any sample is converted. CalculateForce reads both of
        /// them.
        /// </summary>
        private int testZero = 0;
        private double testSlope = 0.0;

        /// <summary>
        /// The payload must hold at least 20 bytes, since the header reads indices 0 through 19.
        /// Samples start at index 20, two bytes each.
        /// </summary>
        private void DecodeMessage(byte[] pl)
        {
            TestNumber = InterpreterHelpers.ConvertByteToInt(pl[0], pl[1]);
            var timeDataLength = InterpreterHelpers.ConvertByteToInt(pl[2], pl[3]);
            // The sample count from the header is capped by what the payload holds. For example, a
            // 30-byte payload allows (30 - 20) / 2 = 5 points even if the header claims 8.
            // Payloads under 20 bytes give 0.
            var availableDataPoints = Math.Max(0, (pl.Length - 20) / 2);

            if (timeDataLength > availableDataPoints)
            {
                timeDataLength = availableDataPoints;
            }
            var peakStrengthADValue = InterpreterHelpers.ConvertByteToInt(pl[4], pl[5]);
            var peakStrengthTime = InterpreterHelpers.ConvertByteToInt(pl[6], pl[7]);
            testZero = InterpreterHelpers.ConvertByteToInt(pl[8], pl[9]);

            // Whole part in one byte and hundredths in the next: bytes 12 and 50 give a slope of
            // 12.5.
            testSlope = pl[10] + pl[11] / 100.0;

            var encodedSettingNumber = pl[12];

            // An encoded value of 1 maps to the default setting, and larger values map to the
            // custom setting one lower.
            if (encodedSettingNumber == 1)
            {
                CustomSettingNumber = null;
            }
            else
            {
                CustomSettingNumber = encodedSettingNumber - 1;  // We increment setting number by one in the message
            }

            var units = pl[13];
            bool msb = InterpreterHelpers.GetBitFromByte(units, 1);
            bool lsb = InterpreterHelpers.GetBitFromByte(units, 2);
            // Only bits 1 and 2 of this byte decide the units. Any result other than kilopascals
            // leaves UsesKilopascals false.
            ForceUnitsEnum forceUnits = InterpreterHelpers.ConvertBitsToForceUnits(msb, lsb);
            UsesKilopascals = forceUnits == ForceUnitsEnum.Kilopascals;

            // The six date bytes are passed to ConvertBcdDate in this order: index 16 first, then
            // 14, 15, 17, 18 and 19.
            byte[] testDate = new byte[6];

            testDate[0] = pl[16];
            testDate[1] = pl[14];
            testDate[2] = pl[15];
            testDate[3] = pl[17];
            testDate[4] = pl[18];
            testDate[5] = pl[19];
            
            DateAndTime = Functions.ConvertBcdDate(testDate);

            PeakForcePounds = CalculateForce(peakStrengthADValue);
            // The peak time arrives as a sample index and is scaled by the sampling interval.
            PeakForceTime = peakStrengthTime * DataIntervalSeconds;

            // Cleared so that the list holds only this payload's samples.
            DataPoints.Clear();

            // Calculate average forces
            double totalForce = 0.0;
            int peakToEndCount = 0;
            double peakToEndTotalForce = 0.0;
            double maxPeakValue = 0.0;
            
            // A strictly higher maximum resets the peak-to-end sum and count to that sample. So
            // they cover the first occurrence of the overall maximum through the end. For example,
            // forces 10, 30, 20 give average 20, peak-to-end average 25, end 20 and a 33.3 percent
            // decrease. If no force is above 0, peakToEndCount counts every sample.
            for (int i = 0; i < timeDataLength; i++)
            {
                int adValue = InterpreterHelpers.ConvertByteToInt(pl[20 + i * 2], pl[20 + i * 2 + 1]);
                double force = CalculateForce(adValue);
                totalForce += force;
                peakToEndCount++;

                peakToEndTotalForce += force;

                if (force > maxPeakValue)
                {
                    peakToEndCount = 1;
                    peakToEndTotalForce = force;
                    maxPeakValue = force;
                }

                // Sample i is stamped at (i + 1) intervals, so the first point sits one interval
                // after the start, not at zero.
                DataPoints.Add(new HHDTimeForcePoint() { ElapsedTimeSeconds = (i + 1) * DataIntervalSeconds, ForcePounds = force });
            }
            
            IsTrialCompleted = true;
            // With no samples, the end and average values keep whatever they held before, which
            // avoids dividing by zero.
            if (timeDataLength > 0)
            {
                EndForcePounds = DataPoints[timeDataLength - 1].ForcePounds;
                AverageForcePounds = totalForce / timeDataLength;
                AverageForcePoundsPeakToEnd = peakToEndTotalForce / peakToEndCount;
            }
            // Skipped when no sample is above zero, which keeps the division by maxPeakValue away
            // from zero.
            if (maxPeakValue > 0)
            {
                PercentDecreasePeakToEnd = -100.0 * (EndForcePounds - maxPeakValue) / maxPeakValue;
            }

            // The graph is built last, after DataPoints and the units are final.
            CurrentTrialGraph = new TrialGraphViewModelReview(DataPoints, TestTotalTime, UsesKilopascals);
        }

        /// <summary>
        /// Readings move in the opposite direction to force. With zero 1000 and slope 12.5, a
        /// reading of 875 gives -(875 - 1000) / 12.5 = 10 pounds.
        /// </summary>
        private double CalculateForce(double adValue)
        {
            return -(adValue - testZero) / testSlope;
        }
    }
}
