/*
 * Backs the password popup. The submit command validates the bound Password and raises
 * CorrectPasswordEntered only on a match, and the cancel command raises Cancelled. The view model
 * never closes the popup itself; whoever subscribes to these events handles navigation. Both
 * commands pass exceptions to HandleException and rethrow only when it returns false.
 */
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using LorsaLio;
using LorsaLio.AppStructure;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace HHDApp.Pages.EnterPasswordPopup
{
    public class EnterPasswordViewModel : BaseViewModel
    {
        #region Constructor

        public EnterPasswordViewModel()
        {
            SubmitPasswordCommand = new Command(exec => 
            {
                try
                {
                    // When CheckForMultiplePresses reports a repeat press for this key within its
                    // 1000 ms window, the submission is skipped, so a quick double tap does not
                    // validate twice.
                    if (ApplicationHelpers.CheckForMultiplePresses("EnterPasswordPage", 1000)) return;
                    HandlePasswordSubmission();
                }
                catch(Exception exc)
                {
                    if (!exc.HandleException(true)) throw;
                }
            });

            CancelCommand = new Command(exec =>
            {
                try
                {
                    Cancelled?.Invoke(this, EventArgs.Empty);
                }
                catch(Exception exc)
                {
                    if (!exc.HandleException(true)) throw;
                }
            });
        }

        #endregion
        #region Events

        public event EventHandler CorrectPasswordEntered;
        public event EventHandler Cancelled;

        #endregion
        #region Commands

        public ICommand SubmitPasswordCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        #endregion
        #region Properties

        private string password;
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Null or empty input and a wrong password each notify the user and return without raising
        /// any event, so the popup stays open for another try.
        /// </summary>
        public void HandlePasswordSubmission()
        {
            if (string.IsNullOrEmpty(Password))
            {
                ApplicationHelpers.NotifyUser("Enter Password");
                return;
            }

            if (!PasswordSettingRepository.Instance.IsPasswordCorrect(Password))
            {
                ApplicationHelpers.NotifyUser("Incorrect Password");
                return;
            }

            // This is reached only when the repository accepts the password.
            CorrectPasswordEntered?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
