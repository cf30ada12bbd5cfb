using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace HHDApp.Pages
{
    /// <summary>
    /// Shows a message with an activity indicator while the app waits. The user cannot close it;
    /// the caller pops it when the work is done.
    /// </summary>
    public class BusyPopup : PopupPage
    {
        public BusyPopup(string message)
        {
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator { IsRunning = true },
                    new Label { Text = message, HorizontalOptions = LayoutOptions.Center }
                }
            };
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
