/*
 * Hosts the download-tests view and, whenever the page disappears, asks its binding context to
 * unsubscribe its events if it is a DownloadTestsViewModelBase.
 */
using Xamarin.Forms.Xaml;

namespace HHDApp.Pages.DownloadTestsPage
{
    public partial class DownloadTestsPage : NoNavigationContentPage
    {
        public DownloadTestsPage()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DownloadTestsViewModelBase viewModel = BindingContext as DownloadTestsViewModelBase;
            if (viewModel != null ) viewModel.UnsubscribeEvents();
        }
    }
}
