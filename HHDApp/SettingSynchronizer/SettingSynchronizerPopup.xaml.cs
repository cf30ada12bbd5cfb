/*
 * Popup page whose content is built from its XAML by InitializeComponent.
 */
using Rg.Plugins.Popup.Pages;

namespace HHDApp.SettingSynchronizer
{
    public partial class SettingSynchronizerPopup : PopupPage
    {
        public SettingSynchronizerPopup()
        {
            InitializeComponent();
        }
    }
}
