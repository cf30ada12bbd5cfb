using LorsaLio;
using LorsaLio.Controls;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorsaLio.SoundPlayer;

namespace HHDApp.Pages.ForceUnitsDifferPopup
{
    public partial class ForceUnitsDifferPopup : PopupPage
    {
        public ForceUnitsDifferPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning false keeps the popup open when the background is tapped; the user must pick
        /// one of the units.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // Don't allow the user to tap off the popup to exit
            return false;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the popup stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Don't allow the user to press back to exit the popup
            return true;
        }

        /// <summary>
        /// Gives brief visual feedback: the label sits at half opacity for 500 ms and then fades
        /// back in over 250 ms.
        /// </summary>
        private void LabelTapped(object sender, System.EventArgs e)
        {
            CustomLabel cl = sender as CustomLabel;
            if (cl != null)
            {
                ApplicationHelpers.PlaySound(SoundType.InputClick);
                cl.Opacity = .5;
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    cl.FadeTo(1, 250);
                    return false;
                });
            }
        }
    }
}
