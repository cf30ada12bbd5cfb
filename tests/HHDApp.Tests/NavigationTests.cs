/*
 * Checks page navigation: the menu's Home Page item jumps straight home, while the back arrow and
 * the phone's back key step back one page at a time. The back key closes a popup before it leaves
 * a page, and on a page with unsaved changes it asks first, with the reply set in advance. Pages
 * pushed and popped without a view model must raise no errors.
 */
using System.Linq;
using Android.StandIn;
using HHDApp.Database.Repositories;
using HHDApp.Pages.AppSettingsPage;
using HHDApp.Pages.EnterPasswordPopup;
using HHDApp.Pages.MainPage;
using HHDApp.Pages.ManageMuscleGroupsPage;
using HHDApp.Pages.ManageQuickTestsPage;
using HHDApp.Pages.MuscleGroupPage;
using LorsaLio.AppStructure;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    [Collection("App")]
    public class NavigationTests
    {
        [Fact]
        public void HomePageBackArrowAndBackKeyReturn()
        {
            Ui.Home();
            Ui.Tap("Manage Quick Tests");
            Ui.Wait<ManageQuickTestsPage>();
            Ui.Menu("Manage Muscle Groups");
            Ui.Wait<ManageMuscleGroupsPage>();
            // Home Page goes to the main page at once and skips the quick-tests page below it.
            Ui.Menu("Home Page");
            Ui.Wait<MainPage>();

            Ui.Tap("Manage Quick Tests");
            Ui.Wait<ManageQuickTestsPage>();
            Ui.Menu("Manage Muscle Groups");
            Ui.Wait<ManageMuscleGroupsPage>();
            Ui.Tap("Back");
            Ui.Wait<ManageQuickTestsPage>();
            Phone.PressBack();
            Ui.Wait<MainPage>();
            Ui.NoErrors();
        }

        [Fact]
        public void BackKeyClosesAPopupFirstAndAsksBeforeUnsavedChangesAreLost()
        {
            Ui.Home();
            Ui.Tap("Manage Quick Tests");
            Ui.Wait<ManageQuickTestsPage>();
            // With protection on, Export Data shows the password popup; protection is switched off
            // again at once, so the back key alone has to close the popup.
            PasswordSettingRepository.Instance.EnableAndResetPassword();
            Ui.Menu("Export Data");
            Ui.Wait<EnterPasswordPopup>();
            PasswordSettingRepository.Instance.DisablePassword("password");
            Phone.PressBack();
            Ui.WaitFor(() => Screen.Popups.Count == 0, "the popup closed");
            Assert.IsType<ManageQuickTestsPage>(Screen.CurrentPage);
            Phone.PressBack();
            Ui.Wait<MainPage>();

            Ui.Menu("App Settings");
            Ui.Wait<AppSettingsPage>();
            // The last switch is the legacy-download one, as the check that the setting stays off
            // after the discard shows.
            Phone.Run(() => Ui.Visible().OfType<Switch>().Last().IsToggled = true);
            // Sets the reply to the next alert before the alert appears.
            Screen.Answer("No");
            Ui.Tap("Back");
            Ui.WaitForLog("[alert] Warning: Going back will lose any unsaved changes. Proceed? [Yes / No] -> No");
            Assert.IsType<AppSettingsPage>(Screen.CurrentPage);
            Screen.Answer("Yes");
            Phone.PressBack();
            Ui.Wait<MainPage>();
            // Answering Yes discarded the toggle, so the stored setting is unchanged.
            Assert.False(AppSettingRepository.Instance.UseLegacyDownload);
            Ui.NoErrors();
        }

        [Fact]
        public void PagesShownWithoutAViewModelComeAndGoQuietly()
        {
            Ui.Home();
            Phone.Run(async () =>
            {
                var navigation = NavigationPageHelper.Instance.MyNavigationPage.Navigation;
                await navigation.PushAsync(ViewFactory.ViewFor(typeof(MuscleGroupViewModel)));
                await navigation.PopAsync();
                await navigation.PushModalAsync(new ModalContentPage());
                await navigation.PopModalAsync();
            });
            Phone.Run(() => { });
            Assert.IsType<MainPage>(Screen.CurrentPage);
            Ui.NoErrors();
        }
    }
}
