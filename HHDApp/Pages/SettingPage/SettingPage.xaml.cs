/*
 * Code-behind for the settings page; it only loads its XAML.
 */
namespace HHDApp.Pages.SettingPage
{
    public partial class SettingPage : NoNavigationContentPageHandleBackPress
    {
        public SettingPage()
        {
            InitializeComponent();
        }
    }
}
