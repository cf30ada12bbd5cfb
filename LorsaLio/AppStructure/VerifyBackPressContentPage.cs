/*
 * Content page that binds itself to a VerifyBackPressBaseViewModel binding context while visible.
 * It subscribes the view model to hardware back presses on appearing and unsubscribes it on
 * disappearing.
 */
using System;
using Xamarin.Forms;

namespace LorsaLio.AppStructure
{
    public class VerifyBackPressContentPage : ContentPage
    {
        /// <summary>
        /// Lets only the first OnAppearing reset unsaved changes. Values set before the first
        /// appearance are not counted as edits, and edits survive returning from another page.
        /// </summary>
        private bool initialAppearance = true; 

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                var viewModel = (VerifyBackPressBaseViewModel) BindingContext;
                if (viewModel != null)
                {
                    viewModel.BoundPage = this;
                    viewModel.SubscribeToEvents();
                    if (initialAppearance)
                    {
                        viewModel.ResetUnsavedChanges();
                    }
                }
                initialAppearance = false;
            }
            catch (Exception e)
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
                base.OnDisappearing();
                ((VerifyBackPressBaseViewModel)BindingContext)?.ClearEventSubscriptions();
            }
            catch (Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }
            }
        }
    }
}
