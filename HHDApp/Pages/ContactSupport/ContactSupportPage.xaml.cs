/*
 * Support page that hides its navigation bar and sets a fixed background colour. On iOS it also
 * adds 30 units of top padding before InitializeComponent loads the XAML layout.
 */
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.ContactSupport;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HHDApp.Pages.ContactSupport
{
    public partial class ContactSupportPage : ContactSupportPageBase
    {
        public ContactSupportPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            this.BackgroundColor = Color.FromHex("FDF7F7");
            if (Device.RuntimePlatform == Device.iOS)
                this.Padding = new Thickness(0, 30, 0, 0);
            InitializeComponent();
        }
    }
}
