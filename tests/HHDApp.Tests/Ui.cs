using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    /// <summary>
    /// What a user does on the stand-in screen: tap what shows a text, type into an entry, choose
    /// from a list, use the menu. Each acts on the top popup, else on the page on top, on the main
    /// thread.
    /// </summary>
    public static partial class Ui
    {
        /// <summary>Back to the main page with no popup open and nothing pending.</summary>
        public static void Home()
        {
            Phone.Run(async () =>
            {
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAsync();
                while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            });
            Phone.ClearLog();
        }

        /// <summary>Nothing went wrong since Home: no crash and no error report page.</summary>
        public static void NoErrors()
        {
            Assert.DoesNotContain(Phone.Log, line => line.StartsWith("[crash]"));
            Assert.DoesNotContain(Phone.Log, line => line.StartsWith("[page] HHDApp.Pages.ContactSupport.ContactSupportPage") && line.Contains("unexpected manner"));
        }

        /// <summary>The page (or popup) of type T once it is on top.</summary>
        public static T Wait<T>() where T : Page
        {
            Assert.True(Phone.WaitUntil(() => Top() is T), "Waited for " + typeof(T).Name + ", on screen: " + Top()?.GetType().Name);
            return (T)Top();
        }

        public static void WaitFor(Func<bool> condition, string what) => Assert.True(Phone.WaitUntil(condition), "Waited for " + what);

        /// <summary>Waits for a line of the phone's log that contains text.</summary>
        public static void WaitForLog(string text) =>
            WaitFor(() => Phone.Log.Any(line => line.Contains(text)), "\"" + text + "\" in the log:\n" + string.Join("\n", Phone.Log));

        /// <summary>
        /// Taps the visible button with this text, or the tappable view holding a label with it, at
        /// a user's pace: a second after the last tap, so the app's guard against a double press of
        /// the same button (within a second) lets it through.
        /// </summary>
        public static void Tap(string text) => Phone.Run(() =>
        {
            LorsaLio.ApplicationHelpers.CheckForMultiplePresses(nameof(Ui));
            var element = Visible().FirstOrDefault(e => e is Button b && b.Text == text)
                ?? Visible().FirstOrDefault(e => e is Label l && l.Text == text)
                ?? throw new InvalidOperationException("Nothing shows \"" + text + "\" on " + Top().GetType().Name);
            if (element is Button button)
            {
                Assert.True(button.IsEnabled, "\"" + text + "\" is disabled");
                ((IButtonController)button).SendClicked();
                return;
            }
            for (Element e = element; e != null; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    return;
                }
            }
            throw new InvalidOperationException("\"" + text + "\" can't be tapped");
        });

        /// <summary>Types into the visible entry or editor with this placeholder.</summary>
        public static void Type(string placeholder, string text) => Phone.Run(() =>
        {
            var element = Visible().OfType<InputView>().FirstOrDefault(e => e.Placeholder == placeholder)
                ?? throw new InvalidOperationException("No entry \"" + placeholder + "\" on " + Top().GetType().Name);
            element.Text = text;
        });

        /// <summary>Chooses an item of the menu: the top bar's Menu button and its action sheet.</summary>
        public static void Menu(string item)
        {
            Screen.Answer(item);
            Tap("Menu");
        }

        /// <summary>Picks the item that fits from the first visible list (collection or list view).</summary>
        public static void Choose<TItem>(Func<TItem, bool> fits) => Phone.Run(() =>
        {
            foreach (var list in Visible().OfType<ItemsView>())
            {
                var items = list.ItemsSource?.OfType<TItem>().Where(fits).Cast<object>();
                if (items?.Any() != true)
                    continue;
                if (list is SelectableItemsView selectable)
                    selectable.SelectedItem = items.First();
                return;
            }
            foreach (var list in Visible().OfType<ListView>())
            {
                var items = list.ItemsSource?.OfType<TItem>().Where(fits).Cast<object>();
                if (items?.Any() == true)
                {
                    list.SelectedItem = items.First();
                    return;
                }
            }
            throw new InvalidOperationException("No list on " + Top().GetType().Name + " holds such a " + typeof(TItem).Name);
        });

        /// <summary>The items of the first visible list that holds TItem.</summary>
        public static List<TItem> Items<TItem>() => Phone.Run(() =>
            Visible().Select(e => (e as ItemsView)?.ItemsSource ?? (e as ListView)?.ItemsSource)
                .Where(source => source != null).Select(source => source.OfType<TItem>().ToList())
                .FirstOrDefault(items => items.Count > 0) ?? new List<TItem>());

        /// <summary>
        /// Connects the app to the dynamometer as a user does, unless it is connected already:
        /// menu "Select Device", its row in the list; done once the settings comparison has closed.
        /// </summary>
        public static void Connect(HhdSimulator.Dynamometer dynamometer)
        {
            var manager = HHDApp.Devices.DeviceManager.Instance.HandHeldDynamometerManager;
            Home();
            if (manager.CurrentSelectedDevice?.IsConnected == true && manager.CurrentSelectedDevice.BluetoothDevice.Address == dynamometer.Address)
                return;
            Menu("Select Device");
            Wait<HHDApp.Pages.DeviceListPage.DeviceListPage>();
            Choose<ElroRia.MobileBluetoothDevice>(d => d.Address == dynamometer.Address);
            WaitForLog("[popup closed] HHDApp.Pages.BusyPopup");
            WaitFor(() => manager.CurrentSelectedDevice?.IsConnected == true && Screen.Popups.Count == 0, "the dynamometer connected");
        }

        /// <summary>The popup on top, else the page on top.</summary>
        public static Page Top() => Screen.Popups.Count > 0 ? Screen.Popups[Screen.Popups.Count - 1] : Screen.CurrentPage;

        /// <summary>The visible elements of the top popup or page, outermost first.</summary>
        public static IEnumerable<Element> Visible() => Visible(Top());

        private static IEnumerable<Element> Visible(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is Page || (child is VisualElement v && !v.IsVisible))
                    continue;
                yield return child;
                foreach (var descendant in Visible(child))
                    yield return descendant;
            }
        }
    }
}
