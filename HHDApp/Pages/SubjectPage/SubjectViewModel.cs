/*
 * View model for a page that creates a new subject or edits an existing one. The save command
 * checks that both names are filled in, checks for duplicates, writes the subject to the
 * repository, pops the page, and raises NewSubjectSaved only for a new subject. The delete command
 * asks the user to confirm, removes the stored subject and raises SubjectDeleted. isNewSubject and
 * SubjectId are the shared state: the constructor fixes the first, and a successful save updates
 * the second.
 */
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace HHDApp.Pages.SubjectPage
{
    public class SubjectViewModel : VerifyBackPressBaseViewModel
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so the commands are built and MoreInfo is
        /// set to empty before the subject's own values replace them.
        /// </summary>
        public SubjectViewModel(Subject subject) : this()
        {
            isNewSubject = false;
            SubjectId = subject.Id;
            LastName = subject.LastName;
            FirstName = subject.FirstName;
            MoreInfo = subject.MoreInfo;
        }

        /// <summary>
        /// Fixed by the constructor used. It controls ShowDeleteButton and whether a successful
        /// save raises NewSubjectSaved.
        /// </summary>
        private bool isNewSubject = true;

        public SubjectViewModel() : base(true, Color.Purple, Color.Orange)
        {
            MoreInfo = string.Empty;

            SaveSubjectCommand = new Command(async (exec) =>
            {
                try
                {
                    // If this is reported as a repeated press for the SubjectPage key, the tap is
                    // ignored.
                    if (ApplicationHelpers.CheckForMultiplePresses(nameof(SubjectPage)))
                    {
                        return;
                    }
                    // A false result means validation, the duplicate check or the save stopped the
                    // process. The page stays open with the user's edits.
                    if (!(await SaveSubjectToDatabase()))
                    {
                        return;
                    }

                    await Navigation.Pop();

                    if (isNewSubject)
                    {
                        // SubjectId.Value is set at this point because a successful save assigns
                        // the saved id. The event fires only after the page has been popped.
                        NewSubjectSaved?.Invoke(this, SubjectId.Value);
                    }
                }
                catch (Exception ex)
                {
#pragma warning disable CS0162 // Unreachable code detected
                    // An exception that HandleException does not deal with is rethrown out of the
                    // command.
                    if (!ApplicationHelpersLocal.HandleException(ex))
                    {
                        throw;
                    }
#pragma warning restore CS0162 // Unreachable code detected
                }
            });

            DeleteSubjectCommand = new Command(async (exec) =>
            {
                if (ApplicationHelpers.CheckForMultiplePresses(nameof(SubjectPage)))
                {
                    return;
                }
                // A new subject that has never been saved has no id, so there is nothing to
                // delete.
                if (!SubjectId.HasValue)
                {
                    return;
                }

                bool confirmed = await Application.Current.MainPage.DisplayAlert("Confirm Delete", "Are you sure you wish to delete this subject and all associated results?", "Yes", "No");
                if (!confirmed)
                {
                    return;
                }

                // The command does not navigate itself. Any follow-up, such as closing the page,
                // is left to the SubjectDeleted handlers.
                SubjectRepository.Instance.RemoveById(SubjectId.Value);
                SubjectDeleted?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// The new subject activity has been saved.  Invokes this event with the new subject's ID.
        /// </summary>
        public event EventHandler<int> NewSubjectSaved;

        /// <summary>
        /// The existing subject has been deleted in this dialog.
        /// </summary>
        public event EventHandler SubjectDeleted;

        public System.Windows.Input.ICommand SaveSubjectCommand { get; }
        public System.Windows.Input.ICommand DeleteSubjectCommand { get; }

        /// <summary>
        /// Stays null for a new subject until its first successful save.
        /// </summary>
        public int? SubjectId { get; private set; }

        private string lastName;
        public string LastName
        {
            get { return lastName; }
            set { SetProperty(ref lastName, value); }
        }

        private string firstName;
        public string FirstName
        {
            get { return firstName; }
            set { SetProperty(ref firstName, value); }
        }

        private string moreInfo;
        public string MoreInfo
        {
            get { return moreInfo; }
            set { SetProperty(ref moreInfo, value); }
        }

        public bool ShowDeleteButton
        {
            get
            {
                return !isNewSubject;
            }
        }

        // Private methods

        private async Task<bool> SaveSubjectToDatabase()
        {
            // validate
            if (string.IsNullOrEmpty(LastName) || string.IsNullOrEmpty(FirstName))
            {
                // Empty names are rejected before the repository is queried for duplicates.
                ApplicationHelpers.NotifyUser("Enter missing subject information and try again", false, false);
                return false;
            }

            if (await CheckForDuplicateSubject())
            {
                return false;
            }

            // Modified is stamped from the current local time each time the subject is saved.
            Subject sub = new Subject()
            {
                LastName = LastName,
                FirstName = FirstName,
                MoreInfo = MoreInfo,
                Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
            };

            // Only a subject that already has an id passes it on to Save. A new subject is sent
            // without one.
            if (SubjectId.HasValue)
            {
                sub.Id = SubjectId.Value;
            }

            // A failed save returns -1 (already reported), and an exception HandleException deals
            // with ends here too: this method then returns false and the page stays open with the
            // edits.
            try
            {
                int savedId = SubjectRepository.Instance.Save(sub);
                if (savedId == -1)
                {
                    return false;
                }
                // Storing the saved id lets a later save on this page skip this record in the
                // duplicate check and send the id again.
                SubjectId = savedId;
            }
            catch (Exception ex)
            {
#pragma warning disable CS0162 // Unreachable code detected
                if (!ApplicationHelpersLocal.HandleException(ex))
                {
                    throw;
                }
#pragma warning restore CS0162 // Unreachable code detected
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the save should be blocked. If first name, last name and MoreInfo all
        /// match another record, the save is always blocked after an alert. If only the names
        /// match, the user is asked: "Yes" returns false and the save goes ahead, "No" blocks it.
        /// The string comparisons are case-sensitive.
        /// </summary>
        private async Task<bool> CheckForDuplicateSubject()
        {
            if (!string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName))
            {
                // Loads every subject and filters in memory. The id test skips this subject's own
                // record. When SubjectId is null, the test is true for every record, so all of
                // them are compared.
                IReadOnlyList<Subject> results = SubjectRepository.Instance.GetAll().Where(sub => sub.FirstName == FirstName && sub.LastName == LastName && sub.Id != SubjectId).ToList();
                if (results.Any())
                {
                    if (results.Where(sub => sub.MoreInfo == MoreInfo).ToList().Any())
                    {
                        await Application.Current.MainPage.DisplayAlert("Duplicate Subject", "This subject is identical to another subject. Please modify and save again or else exit this subject and select the other one.", "OK");
                        return true;
                    }

                    bool response = await Application.Current.MainPage.DisplayAlert("Similar Subject", "This subject has the same first and last name as another subject, but has different 'More Information'. Do you wish to save this new subject?", "Yes", "No");
                    return !response;
                }
            }
            return false;
        }

        /// <summary>
        /// Warning text this view model gives its base class for the back-press check.
        /// </summary>
        protected override string BackButtonWarningMessage
        {
            get { return "Going back will lose any unsaved changes to Subject. Proceed?"; }
        }
    }
}
