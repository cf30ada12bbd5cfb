/*
 * Two page bases that hide the navigation bar, share one background colour and, on iOS only, add
 * 30 units of top padding. One derives from ContentPage and the other from
 * VerifyBackPressContentPage.
 */
using Xamarin.Forms;

using LorsaLio.AppStructure;

namespace HHDApp.Pages
{
    public class NoNavigationContentPage : ContentPage
    {
        public NoNavigationContentPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.FromHex("FDF7F7");

            // Only iOS gets the top inset. Other platforms keep the default padding.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Padding = new Thickness(0, 30, 0, 0);
            }
        }
    }

    /// <summary>
    /// Sets up the same page look as NoNavigationContentPage, but on the back-press-checking base.
    /// </summary>
    public class NoNavigationContentPageHandleBackPress : VerifyBackPressContentPage
    {
        public NoNavigationContentPageHandleBackPress()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.FromHex("FDF7F7");

            if (Device.RuntimePlatform == Device.iOS)
            {
                Padding = new Thickness(0, 30, 0, 0);
            }
        }
    }
}
