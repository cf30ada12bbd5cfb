/*
 * Content page without a navigation bar that links itself to a ModalBaseViewModel binding context.
 * On appearing it sets the view model's BoundPage and subscribes it to hardware back presses, and
 * on disappearing it unsubscribes it.
 */
using System;
using Xamarin.Forms;

namespace LorsaLio.AppStructure
{
    public class ModalContentPage : ContentPage
    {
        public ModalContentPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // A BindingContext of any other type makes this cast throw, and the exception goes
                // to HandleException; a null context skips the setup.
                var viewModel = (ModalBaseViewModel) BindingContext;
                if (viewModel != null)
                {
                    viewModel.BoundPage = this;
                    viewModel.SubscribeToEvents();
                }
            }
            catch (System.Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // As in OnAppearing, a null BindingContext has no subscriptions to clear.
                base.OnDisappearing();
                ((ModalBaseViewModel)BindingContext)?.ClearEventSubscriptions();
            }
            catch (System.Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }
            }
        } 
    }
}
