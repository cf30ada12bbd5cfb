// Stand-in for the Rg.Plugins.Popup package (not served here): a popup page is a ContentPage shown
// as an overlay over the current page.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>
        /// A tap outside the popup's content: closes the popup when OnBackgroundClicked allows it.
        /// </summary>
        public void SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                Services.PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>A popup lets the back key close it unless it overrides this.</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}
