/*
 * Popup page for password entry that, each time it appears, looks up the entry named PasswordEntry
 * and moves keyboard focus to it if it is found.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HHDApp.Pages.EnterPasswordPopup
{
    public partial class EnterPasswordPopup : PopupPage
    {
        public EnterPasswordPopup()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var entry = this.FindByName<Entry>(nameof(PasswordEntry));
            entry?.Focus();
        }
    }
}
