/*
 * Main menu view model. Four commands open the add-subject, quick-test, manage-subjects and
 * manage-quick-tests screens, each behind a 1000 ms multiple-press check. Managing subjects goes
 * through a password popup when protection is enabled. In that case this view model subscribes to
 * the popup's events, detaches the handler that fires, pops the popup and, on success, pushes the
 * manage-subjects page. Adding a subject subscribes to NewSubjectSaved so that a saved subject
 * leads straight to its results page.
 */
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using HHDApp.Pages.EnterPasswordPopup;
using HHDApp.Pages.ManageMuscleGroupsPage;
using HHDApp.Pages.ManageQuickTestsPage;
using HHDApp.Pages.ManageSubjectsPage;
using HHDApp.Pages.RunTrialPage;
using HHDApp.Pages.SubjectPage;
using HHDApp.Pages.SubjectResultsPage;
using LorsaLio;
using LorsaLio.AppStructure;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace HHDApp.Pages.MainPage
{
    public class MainViewModel : BaseViewModel
    {
        public MainViewModel()
        {
            AddSubjectCommand = new Command(async exec => ExecuteAddSubjectCommand()); // NOTE: Await here causes a delay in the button click sound from playing
            BeginQuickTestCommand = new Command(async exec => ExecuteBeginQuickTestCommand());
            // ExecuteManageSubjectsCommand is the only handler that returns a Task, and it is the
            // only one awaited.
            ManageSubjectsCommand = new Command(async exec => await ExecuteManageSubjectsCommand());
            ManageQuickTestsCommand = new Command(async exec => ExecuteManageQuickTestsCommand());
        }

        public ICommand ShowForceUnitsDifferPopup { get; }

        public ICommand AddSubjectCommand { get; }
        public ICommand BeginQuickTestCommand { get; }
        public ICommand ManageSubjectsCommand { get; }
        public ICommand ManageQuickTestsCommand { get; }

        private async void ExecuteAddSubjectCommand()
        {
            try
            {
                // All four commands pass the same key, nameof(MainPage), and the same 1000 ms
                // window to this check.
                if (ApplicationHelpers.CheckForMultiplePresses(nameof(MainPage), 1000)) return;
                SubjectViewModel viewModel = new SubjectViewModel();
                // Subscribed before the page is pushed, so the save can reach OnNewSubjectSaved.
                viewModel.NewSubjectSaved += OnNewSubjectSaved;
                await Navigation.Push(ViewFactory.CreatePage(viewModel));
            }
            catch(Exception exc)
            {
                if (!exc.HandleException(true)) throw;
            }
        }
        /// <summary>
        /// Detaches this handler from the sender, then uses the subjectId argument to choose which
        /// subject's results page to push.
        /// </summary>
        private async void OnNewSubjectSaved(object sender, int subjectId)
        {
            SubjectViewModel viewModel = sender as SubjectViewModel;
            if(viewModel != null)
            {
                viewModel.NewSubjectSaved -= OnNewSubjectSaved;
            }

            // Show the results page for the new subject
            SubjectResultsViewModel pageViewModel = new SubjectResultsViewModel(subjectId);
            await Navigation.Push(ViewFactory.CreatePage(pageViewModel));
        }

        private async void ExecuteBeginQuickTestCommand()
        {
            try
            {
                if (ApplicationHelpers.CheckForMultiplePresses(nameof(MainPage), 1000)) return;
                RunTrialViewModel viewModel = new RunTrialViewModel();
                await Navigation.Push(ViewFactory.CreatePage(viewModel));
            }
            catch(Exception exc)
            {
                if (!exc.HandleException(true)) throw;
            }
        }

        private async Task ExecuteManageSubjectsCommand()
        {
            try
            {
                if (ApplicationHelpers.CheckForMultiplePresses(nameof(MainPage), 1000)) return;
                // If password protection is enabled, show the password entry page
                if (PasswordSettingRepository.Instance.RetrievePasswordProtectionEnabled())
                {
                    EnterPasswordViewModel viewModel = new EnterPasswordViewModel();
                    // Both handlers are attached before the popup is pushed, so neither event can
                    // fire unobserved.
                    viewModel.CorrectPasswordEntered += CorrectPasswordEntered;
                    viewModel.Cancelled += EnterPasswordCancelled;
                    await Navigation.PushPopupAsync(ViewFactory.CreatePopupPage(viewModel));
                }
                else
                {
                    await ShowManageSubjectsPage();
                }
            }
            catch(Exception exc)
            {
                if (!exc.HandleException(true)) throw;
            }
        }
        /// <summary>
        /// Detaches the Cancelled handler and closes the popup. The popup view model raises the
        /// event but leaves closing to this handler.
        /// </summary>
        private async void EnterPasswordCancelled(object sender, EventArgs e)
        {
            EnterPasswordViewModel viewModel = sender as EnterPasswordViewModel;
            if(viewModel != null)
            {
                viewModel.Cancelled -= EnterPasswordCancelled;
            }

            await Navigation.PopPopupAsync();
        }
        /// <summary>
        /// The popup is popped first, so the manage-subjects page is pushed only after the popup is
        /// gone.
        /// </summary>
        private async void CorrectPasswordEntered(object sender, EventArgs e)
        {
            EnterPasswordViewModel viewModel = sender as EnterPasswordViewModel;
            if (viewModel != null)
            {
                viewModel.CorrectPasswordEntered -= CorrectPasswordEntered;
            }

            await Navigation.PopPopupAsync();

            await ShowManageSubjectsPage();
        }
        /// <summary>
        /// Shared by both paths into subject management: the direct path when protection is off,
        /// and the path after a correct password.
        /// </summary>
        private async Task ShowManageSubjectsPage()
        {
            ManageSubjectsViewModel viewModel = new ManageSubjectsViewModel();
            await Navigation.Push(ViewFactory.CreatePage(viewModel));
        }

        private async void ExecuteManageQuickTestsCommand()
        {
            try
            {
                if (ApplicationHelpers.CheckForMultiplePresses(nameof(MainPage), 1000)) return;
                ManageQuickTestsViewModel viewModel = new ManageQuickTestsViewModel();
                await Navigation.Push(ViewFactory.CreatePage(viewModel));
            }
            catch(Exception exc)
            {
                if (!exc.HandleException(true)) throw;
            }
        }
    }
}
