/*
 * Code-behind for the settings content view; it only loads its XAML.
 */
using Xamarin.Forms;

namespace HHDApp.Pages.SettingPage
{
    public partial class SettingContentView : ContentView
    {
        public SettingContentView()
        {
            InitializeComponent();
        }
    }
}
