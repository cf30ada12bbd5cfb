/*
 * Base for view models of pages that can warn before leaving with unsaved changes. SetProperty
 * marks changes, and VerifyBackPressContentPage resets that flag on first appearance and
 * subscribes BackButtonPressed to the NavigationPageHelper back event. BackButtonPressed asks for
 * confirmation when verification is on and changes exist, then cleans up, unsubscribes and pops.
 * Subclasses refine the check, the message and the cleanup through the virtual members.
 */
using Xamarin.Forms;

namespace LorsaLio.AppStructure
{
    public abstract class VerifyBackPressBaseViewModel : BaseViewModel
    {
        private readonly bool shouldVerifyBackButtonPress;

        protected VerifyBackPressBaseViewModel(bool shouldVerifyBackButtonPress, Color entryBackgroundColor, Color invalidEntryBackgroundColor)
        {
            this.shouldVerifyBackButtonPress = shouldVerifyBackButtonPress;
            EntryBackgroundColor = entryBackgroundColor;
            InvalidEntryBackgroundColor = invalidEntryBackgroundColor;
        }

        public VerifyBackPressContentPage BoundPage { get; set; }

        protected bool AreUnsavedChanges { get; set; }
        protected Color EntryBackgroundColor { get; }
        protected Color InvalidEntryBackgroundColor { get; }

        /// <summary>
        /// Used as the alert text; empty unless a subclass overrides it.
        /// </summary>
        protected virtual string BackButtonWarningMessage => string.Empty;

        public void SubscribeToEvents()
        {
            try
            {
                ClearEventSubscriptions();
                NavigationPageHelper.Instance.HardwareBackButtonPressed += BackButtonPressed;
            }
            catch (System.Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }
            }
        }

        public void ClearEventSubscriptions()
        {
            try
            {
                NavigationPageHelper.Instance.HardwareBackButtonPressed -= BackButtonPressed;
            }
            catch (System.Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }
            }
        }

        public void ResetUnsavedChanges()
        {
            try
            {
                AreUnsavedChanges = false;
            }
            catch (System.Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Hides the base version so that derived setters mark unsaved changes. The flag is set on
        /// every call, even when the value equals the stored one and no event is raised.
        /// </summary>
        protected new bool SetProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            AreUnsavedChanges = true;
            return base.SetProperty(ref storage, value, propertyName);
        }

        /// <summary>
        /// Sets the value and notifies like the base version, but leaves AreUnsavedChanges
        /// untouched.
        /// </summary>
        protected bool SetPropertyDoNotImpactUnsavedChanges<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            return base.SetProperty(ref storage, value, propertyName);
        }

        /// <summary>
        /// Does nothing until a page has bound itself. DisplayAlert returns true for Yes, so
        /// answering No keeps the page. Unsubscribing before the pop stops later back presses from
        /// reaching this view model.
        /// </summary>
        protected virtual async void BackButtonPressed(object sender, System.EventArgs e)
        {
            try
            {
                if (BoundPage != null)
                {

                    var shouldGoBack = true;
                    if (shouldVerifyBackButtonPress)
                    {
                        if (AreUnsavedChanges || ArePageSpecificUnsavedChanges())
                        {
                            //More specific error message
                            shouldGoBack = await BoundPage.DisplayAlert("Warning", BackButtonWarningMessage, "Yes", "No");
                        }
                    }

                    if (shouldGoBack)
                    {
                        PageSpecificCleanup();
                        ClearEventSubscriptions();
                        await Navigation.Pop(true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!ApplicationHelpers.HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Override to report changes that SetProperty does not track; either source triggers the
        /// warning.
        /// </summary>
        protected virtual bool ArePageSpecificUnsavedChanges()
        {
            return false;
        }

        /// <summary>
        /// Runs just before the unsubscribe and the pop, once leaving is confirmed or needs no
        /// confirmation.
        /// </summary>
        protected virtual void PageSpecificCleanup()
        {
            //Do Nothing
        }
    }
}
