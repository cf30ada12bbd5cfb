/*
 * Base for view models of modal pages. CancelCommand pops the page through Navigation, and
 * SubscribeToEvents and ClearEventSubscriptions attach and detach BackButtonPressed on the shared
 * NavigationPageHelper hardware-back event. ModalContentPage sets BoundPage and subscribes when
 * the page appears, and unsubscribes when it disappears. Exceptions go to
 * ApplicationHelpers.HandleException and are rethrown if it returns false.
 */
using Xamarin.Forms;

namespace LorsaLio.AppStructure
{
    public abstract class ModalBaseViewModel : BaseViewModel
    {
        protected ModalBaseViewModel()
        {
            CancelCommand = new Command(async exec =>
            {
                try
                {
                    await Navigation.Pop(true);
                }
                catch (System.Exception e)
                {
                    if (!ApplicationHelpers.HandleException(e))
                    {
                        throw;
                    }
                }
            });
        }

        public System.Windows.Input.ICommand CancelCommand { get; }

        public ModalContentPage BoundPage { get; set; }

        public void SubscribeToEvents()
        {
            try
            {
                // Removing first stops a repeated appearance from attaching the handler twice;
                // removing a handler that is not attached does nothing.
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

        protected void BackButtonPressed(object sender, System.EventArgs e)
        {
        }
    }
}
