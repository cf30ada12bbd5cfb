// Stand-in for the Rg.Plugins.Popup package (not served here): the global popup stack. A pushed
// popup is an overlay: it belongs to the application, is enabled and appears; the page under it
// stays where it is and gets no Disappearing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        private readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => popupStack;

        /// <summary>Raised after a popup has appeared, so a host can show it.</summary>
        public event EventHandler<PopupPage> Pushed;

        public event EventHandler<PopupPage> Popped;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            popupStack.Add(page);
            page.Parent = Application.Current;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            Pushed?.Invoke(this, page);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (popupStack.Count == 0)
                throw new IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(popupStack[popupStack.Count - 1], animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (popupStack.Remove(page))
            {
                page.SendDisappearing();
                Popped?.Invoke(this, page);
            }
            return Task.CompletedTask;
        }
    }
}
