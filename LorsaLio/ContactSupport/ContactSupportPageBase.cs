/*
 * When its binding context becomes a ContactSupportViewModelBase, the page stores itself in that
 * view model's BoundPage, so the view model holds a reference back to the page showing it.
 */
using Xamarin.Forms;

namespace LorsaLio.ContactSupport
{
    /// <summary>
    /// The page class for the contact support screen.
    /// </summary>
    public class ContactSupportPageBase : ContentPage
    {
        #region Protected Methods
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is ContactSupportViewModelBase contactSupportsViewModel)
            {
                contactSupportsViewModel.BoundPage = this;
            }
        }
        #endregion
    }
}
