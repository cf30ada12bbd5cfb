/*
 * Walks password protection through the Manage Password page: enabling sets a known default, which
 * can then be changed, reset and disabled. While protection is on, Manage Subjects and Export Data
 * first ask for the password in a popup. The second test checks the notices for a mismatched
 * confirmation and for a wrong password. Dispose turns protection off after each test, so a
 * failure half way through doesn't leave later tests facing the popup.
 */
using System;
using System.Linq;
using Android.StandIn;
using HHDApp.Database.Repositories;
using HHDApp.Pages.EnterPasswordPopup;
using HHDApp.Pages.MainPage;
using HHDApp.Pages.ManagePasswordPage;
using HHDApp.Pages.ManageSubjectsPage;
using LorsaLio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    [Collection("App")]
    public class PasswordTests : IDisposable
    {
        /// <summary>Protection off again, should a test have stopped half way.</summary>
        public void Dispose()
        {
            // The current password may be unknown after a change, so it is first reset to the
            // default and then used to disable protection.
            if (Protected)
            {
                PasswordSettingRepository.Instance.EnableAndResetPassword();
                PasswordSettingRepository.Instance.DisablePassword("password");
            }
        }

        private static bool Protected => PasswordSettingRepository.Instance.RetrievePasswordProtectionEnabled();

        private static bool IsPassword(string password) => PasswordSettingRepository.Instance.IsPasswordCorrect(password);

        [Fact]
        public void PasswordIsEnabledChangedResetAndDisabledAndGuardsSubjectsAndExport()
        {
            Ui.Home();
            Ui.Menu("Manage Password");
            Ui.Wait<ManagePasswordPage>();
            Ui.Tap("Enable Password Protection");
            Ui.WaitForLog("[alert] Password Enabled: Password has been set to \"password\"");
            Assert.True(Protected);
            // After enabling, the default password is shown in plain text in the Current Password
            // field.
            Assert.True(Phone.Run(() => Ui.Visible().OfType<Entry>().Any(e => e.Placeholder == "Current Password" && e.Text == "password" && !e.IsPassword)));

            Ui.Home();
            Ui.Menu("Manage Password");
            Ui.Wait<ManagePasswordPage>();
            Ui.Tap("Change Password");
            Ui.Type("Current Password", "password");
            Ui.Type("New Password", "Kestrel 42");
            Ui.Type("Confirm New Password", "Kestrel 42");
            Ui.Tap("Submit");
            Ui.Wait<MainPage>();
            Assert.True(IsPassword("Kestrel 42"));

            Ui.Tap("Manage Subjects");
            Ui.Wait<EnterPasswordPopup>();
            Ui.Tap("Cancel");
            // Cancel closes the popup and stays on the main page.
            Ui.WaitFor(() => Screen.Popups.Count == 0, "the password popup closed");
            Assert.IsType<MainPage>(Screen.CurrentPage);
            Ui.Tap("Manage Subjects");
            Ui.Wait<EnterPasswordPopup>();
            Ui.Type("Password", "Kestrel 42");
            Ui.Tap("Submit");
            Ui.Wait<ManageSubjectsPage>();

            Ui.Home();
            Ui.Menu("Export Data");
            Ui.Wait<EnterPasswordPopup>();
            // No mail goes out before the password is entered.
            Assert.DoesNotContain(Phone.Log, line => line.StartsWith("[email]"));
            Ui.Type("Password", "Kestrel 42");
            Ui.Tap("Submit");
            Ui.WaitForLog("[email]");

            Ui.Menu("Manage Password");
            Ui.Wait<ManagePasswordPage>();
            var screen = Phone.Run(() => DependencyService.Get<IScreenSize>());
            // Swipes across most of the screen, scaled to its size, before the reset field is
            // used.
            Ui.Swipe(-0.9 * screen.Width, 0.9 * screen.Height);
            Ui.Type("Reset Password", "RESET_PASSWORD_PLACEHOLDER");
            Ui.Tap("Reset");
            Ui.WaitForLog("Password has been reset to \"password\"");
            // A reset brings back the default password.
            Assert.True(IsPassword("password"));
            Ui.Tap("Disable Password Protection");
            Ui.WaitFor(() => !Protected, "protection off");
            Ui.Home();
            Ui.Tap("Manage Subjects");
            Ui.Wait<ManageSubjectsPage>();
            Ui.NoErrors();
        }

        [Fact]
        public void WrongPasswordAndDifferingConfirmationGiveNotices()
        {
            Ui.Home();
            Ui.Menu("Manage Password");
            Ui.Wait<ManagePasswordPage>();
            Ui.Tap("Enable Password Protection");
            Ui.Type("New Password", "Kestrel 42");
            // The confirmation differs, so Submit gives a notice and leaves the default password
            // in place.
            Ui.Type("Confirm New Password", "Kestrel 24");
            Ui.Tap("Submit");
            Ui.WaitForLog("[toast] Entered Passwords Do Not Match");
            Assert.IsType<ManagePasswordPage>(Screen.CurrentPage);
            Assert.True(IsPassword("password"));

            Ui.Home();
            Ui.Tap("Manage Subjects");
            Ui.Wait<EnterPasswordPopup>();
            Ui.Type("Password", "Kestrel 42");
            Ui.Tap("Submit");
            Ui.WaitForLog("[toast] Incorrect Password");
            // A wrong password keeps the popup on top.
            Assert.IsType<EnterPasswordPopup>(Ui.Top());

            Ui.Home();
            Ui.Menu("Manage Password");
            // Disabling takes the current password, which is still the default here.
            Ui.Type("Current Password", "password");
            Ui.Tap("Disable Password Protection");
            Ui.WaitFor(() => !Protected, "protection off");
            Ui.NoErrors();
        }
    }
}
