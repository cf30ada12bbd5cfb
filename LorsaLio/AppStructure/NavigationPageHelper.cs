/*
 * Keeps one shared NavigationPage and a stack that mirrors its pages, and routes back presses
 * through them. GetNavigationPage or GetNavigationPageWithNavigationBar builds the NavigationPage
 * and calls SharedSetup, which creates the stack, so it must run before any member that reads the
 * stack; the Pushed, Popped and PoppedToRoot handlers then keep the stack in step. A back press on
 * a VerifyBackPressContentPage or ModalContentPage is raised as HardwareBackButtonPressed so the
 * subscribed view model decides what happens; other pages are popped. RequestPermission checks and
 * requests a Xamarin.Essentials permission and shows alerts on the main page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LorsaLio.AppStructure
{
    public class NavigationPageHelper
    {
        /// <summary>
        /// Created on the first read of Instance and then reused, so every caller shares one
        /// navigation page, stack and event.
        /// </summary>
        private static NavigationPageHelper instance;
        /// <summary>
        /// The top is the current page and the bottom entry is the NavigationPage itself, so Count
        /// is 1 when no page has been pushed.
        /// </summary>
        private Stack<Page> pageStack;

        public static NavigationPageHelper Instance => instance ?? (instance = new NavigationPageHelper());

        public NavigationPage MyNavigationPage { get; private set; }

        public event EventHandler HardwareBackButtonPressed;

        public Type CurrentPageType => pageStack.Peek().GetType();

        /// <summary>
        /// Stack.ToArray lists entries from the top down, so index 1 is the page under the current
        /// one; with only the bottom entry there is none, and null is returned.
        /// </summary>
        public Type PrecedingPageType => pageStack.Count <= 1 ? null : pageStack.ToArray()[1].GetType();

        public NavigationPage GetNavigationPageWithNavigationBar(Page inPage, Color barBackgroundColor, Color barTextColor)
        {
            try
            {
                var navigationPage = new NavigationPage(inPage)
                {
                    BarBackgroundColor = barBackgroundColor,
                    BarTextColor = barTextColor
                };
                NavigationPage.SetHasNavigationBar(navigationPage, true);
                SharedSetup(navigationPage);
                return navigationPage;
            }
            catch (System.Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }
            }
            // Reached only when HandleException has handled the exception, so the caller gets a
            // null page.
            return default;
        }

        public NavigationPage GetNavigationPage(Page inPage)
        {
            try
            {
                var navigationPage = new NavigationPage(inPage);
                NavigationPage.SetHasNavigationBar(navigationPage, false);
                SharedSetup(navigationPage);
                return navigationPage;
            }
            catch (System.Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }
            }
            return default;
        }

        /// <summary>
        /// Returns true when the press was dealt with here (event raised, page popped or exception
        /// handled) and false when only the bottom entry remains.
        /// </summary>
        public async Task<bool> HandleHardwareBackPress()
        {
            try
            {
                //Determine if this is a modal page
                var peekedPage = pageStack.Peek();
                // These pages let their view models' subscribed handlers decide, for example by
                // asking about unsaved changes before popping.
                if(peekedPage is VerifyBackPressContentPage || peekedPage is ModalContentPage)
                {
                    HardwareBackButtonPressed?.Invoke(null, EventArgs.Empty);
                }
                else if (pageStack.Count > 1)
                {
                    await MyNavigationPage.PopAsync();
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception e)
            {
                if (!ApplicationHelpers.HandleException(e))
                {
                    throw;
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Works like HandleHardwareBackPress, except that a ModalContentPage is popped like any
        /// other page and nothing happens at the root. It is async void, so callers cannot await
        /// it.
        /// </summary>
        public async void HandleNavigationBackPress()
        {
            try
            {
                if (pageStack.Peek() is VerifyBackPressContentPage)
                {
                    HardwareBackButtonPressed?.Invoke(null, EventArgs.Empty);
                }
                else if (pageStack.Count > 1)
                {
                    await MyNavigationPage.PopAsync();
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

        /// <summary>
        /// Returns true once the permission is granted. On iOS, Denied or Disabled fail at once
        /// without a request. On Android a rationale alert is shown first when the platform asks
        /// for one and a message is given. Each alert is shown only when its message is non-empty.
        /// </summary>
        public async Task<bool> RequestPermission(Permissions.BasePermission permissionToRequest,
            string rationaleHeader ="", string rationaleMessage = "", string failedHeader = "",
            string failedMessage = "", string disabledMessage = "", int maximumAttempts = 10)
        {
            var status = await permissionToRequest.CheckStatusAsync();

            if (status == PermissionStatus.Granted)
            {
                return true;
            }

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (status == PermissionStatus.Denied)
                {
                    if (!string.IsNullOrEmpty(failedMessage))
                    {
                        //Should never get called since we only ask for Photos when saving them. Request should never be silently failed on iOS.
                        await Application.Current.MainPage.DisplayAlert(failedHeader, failedMessage, "OK");
                    }

                    return false;
                }

                if (status == PermissionStatus.Disabled)
                {
                    if (!string.IsNullOrEmpty(disabledMessage))
                    {
                        await Application.Current.MainPage.DisplayAlert(failedHeader, disabledMessage, "OK");
                    }

                    return false;
                }
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (permissionToRequest.ShouldShowRationale() && !string.IsNullOrEmpty(rationaleMessage))
                {
                    await Application.Current.MainPage.DisplayAlert(rationaleHeader, rationaleMessage, "OK");
                }
            }

            // Nullable so that a grant can set it to null: null <= maximumAttempts is false, which
            // ends the loop. With the default of 10, a permission that is never granted is
            // requested ten times, with 100 ms blocking sleeps between requests. A maximumAttempts
            // below 1 skips requesting, and the checked status decides the result.
            int? requestCount = 1;
            while (requestCount <= maximumAttempts)
            {
                status = await permissionToRequest.RequestAsync();

                if (status != PermissionStatus.Granted)
                {
                    requestCount++;
                    System.Threading.Thread.Sleep(100);
                }
                else
                {
                    requestCount = null;
                }
            }

            if (status == PermissionStatus.Granted)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(failedMessage))
            {
                //Should never be called if other cases are handled.
                await Application.Current.MainPage.DisplayAlert(failedHeader, failedMessage, "OK");
            }

            return false;
        }

        /// <summary>
        /// Each call replaces the current navigation page and starts a fresh stack that holds only
        /// that page.
        /// </summary>
        private void SharedSetup(NavigationPage navPage)
        {
            MyNavigationPage = navPage;
            pageStack = new Stack<Page>();
            pageStack.Push(navPage);
            MyNavigationPage.Pushed += MyNavigationPagePushed;
            MyNavigationPage.Popped += MyNavigationPagePopped;
            MyNavigationPage.PoppedToRoot += MyNavigationPagePoppedToRoot;
        }

        private void MyNavigationPagePushed(object sender, NavigationEventArgs e)
        {
            try
            {
                pageStack.Push(e.Page);
            }
            catch (System.Exception ex)
            {
                if (!ApplicationHelpers.HandleException(ex))
                {
                    throw;
                }
            }
        }

        private void MyNavigationPagePopped(object sender, NavigationEventArgs e)
        {
            try
            {
                // Popping only when the top matches leaves the stack unchanged if the popped page
                // is not the one tracked on top.
                if (pageStack.Peek() == e.Page)
                {
                    pageStack.Pop();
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

        private void MyNavigationPagePoppedToRoot(object sender, NavigationEventArgs e)
        {
            try
            {
                // Leaves just the bottom entry, matching a navigation page at its root.
                while (pageStack.Count > 1)
                {
                    pageStack.Pop();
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
    }
}
