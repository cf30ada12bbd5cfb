/*
 * One row comparing a setting's value in the app with the value read from the hardware. Both
 * values are strings shown under a row label, and LabelColor turns the row red when a
 * case-insensitive comparison finds them different.
 */
using LorsaLio.AppStructure;

using Xamarin.Forms;

namespace HHDApp.SettingSynchronizer
{
    public class SettingCompareItemViewModel : BaseViewModel
    {
        private string rowLabel;
        private string appValue;
        private string hardwareValue;

        public SettingCompareItemViewModel(string rowLabel, string appValue, string hardwareValue)
        {
            RowLabel = rowLabel;
            AppValue = appValue;
            HardwareValue = hardwareValue;
        }

        public string RowLabel
        {
            get => rowLabel;
            set => SetProperty(ref rowLabel, value);
        }

        public string AppValue
        {
            get => appValue;
            set => SetProperty(ref appValue, value);
        }

        public string HardwareValue
        {
            get => hardwareValue;
            set => SetProperty(ref hardwareValue, value);
        }

        /// <summary>
        /// Compares upper-cased copies, so "on" and "ON" match. A null value makes ToUpper throw,
        /// the catch absorbs it, and the result is false.
        /// </summary>
        public bool AreAppAndHardwareEqual
        {
            get
            {
                try
                {
                    return AppValue.ToUpper() == HardwareValue.ToUpper();
                }
                catch
                {
                    // do nothing
                }

                return false;
            }
        }

        public Color LabelColor
        {
            get
            {
                // Any mismatch, including a null on either side, turns red; matching values stay
                // black.
                if (AreAppAndHardwareEqual == false)
                {
                    return Color.Red;
                }
                else
                {
                    return Color.Black;
                }
            }
        }
    }
}
