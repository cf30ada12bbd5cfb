/*
 * Shows one subject's test results and lets the user edit the subject, start a new trial or email
 * the results. The page's OnAppearing marks its SubjectResultsViewModel ready and asks it to
 * refresh. The view model keeps only the subject id and reloads the Subject record in
 * RetrieveResults. The three commands then act on whatever record was last loaded. When the edit
 * screen reports a deletion, the view model stops all later lookups and pops back out of both
 * pages.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HHDApp.ContentViews.ResultsList;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Export;
using HHDApp.DranoNex;
using HHDApp.Pages.SubjectPage;
using HHDApp.Pages.RunTrialPage;
using HHDApp.Database;
using LorsaLio;
using LorsaLio.AppStructure;

namespace HHDApp.Pages.SubjectResultsPage
{
	public partial class SubjectResultsPage : NoNavigationContentPage
	{
		public SubjectResultsPage ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// The model is marked initialized before RefreshPage runs. Refreshes then happen on every
        /// appearance, including a return from the edit or trial pages.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                if (BindingContext is SubjectResultsViewModel model)
                {
                    model.InitializeComplete = true;
                    model.RefreshPage();
                }
            }
            catch (Exception ex)
            {
                // Exceptions the shared handler does not accept are rethrown with `throw;`, which
                // keeps the original stack.
                if (!ApplicationHelpersLocal.HandleException(ex))
                {
                    throw;
                }
            }
        }
    }

    public class SubjectResultsViewModel : ResultsListPageViewModelBase
    {
        /// <summary>
        /// The subject is reloaded from the repository by this id, so edits made elsewhere show up
        /// on the next retrieval.
        /// </summary>
        private readonly int subjectId;
        /// <summary>
        /// Null until RetrieveResults first runs, and again after a deletion. The commands and
        /// SubjectName read this field as it stands.
        /// </summary>
        private Subject subject;
        /// <summary>
        /// Once set it is never cleared, so this view model never queries the subject again.
        /// </summary>
        private bool subjectWasDeleted;
        
        public SubjectResultsViewModel(int subjectId)
        {
            this.subjectId = subjectId;

            EditSubjectCommand = new Command(async exec =>
                                             {
                                                 try
                                                 {
                                                     // All three commands pass the same key and 1000 to
                                                     // the repeat-press check, and skip the action when
                                                     // it returns true.
                                                     if (ApplicationHelpers.CheckForMultiplePresses("SubjectResultsPage", 1000))
                                                     {
                                                         return;
                                                     }

                                                     var editSubjectViewModel = new SubjectViewModel(subject);
                                                     // The handler is attached per edit page and detached
                                                     // in SubjectDeleted. Opening the editor several
                                                     // times does not leave stale subscriptions once a
                                                     // deletion fires.
                                                     editSubjectViewModel.SubjectDeleted += SubjectDeleted;
                                                     await Navigation.Push(ViewFactory.CreatePage(editSubjectViewModel));
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     if (!ApplicationHelpersLocal.HandleException(ex))
                                                     {
                                                         throw;
                                                     }
                                                 }
                                             });

            NewTestCommand = new Command(async exec =>
                                         {
                                             try
                                             {
                                                 if (ApplicationHelpers.CheckForMultiplePresses("SubjectResultsPage", 1000))
                                                 {
                                                     return;
                                                 }

                                                 var runTrialViewModel = new RunTrialViewModel(subject);
                                                 await Navigation.Push(ViewFactory.CreatePage(runTrialViewModel));
                                             }
                                             catch (Exception ex)
                                             {
                                                 if (!ApplicationHelpersLocal.HandleException(ex))
                                                 {
                                                     throw;
                                                 }
                                             }
                                         });

            ExportSubjectResultsCommand = new Command(async exec =>
                                                  {
                                                      try
                                                      {
                                                          if (ApplicationHelpers.CheckForMultiplePresses("SubjectResultsPage", 1000))
                                                          {
                                                              return;
                                                          }

                                                          // The export object is built from the currently
                                                          // loaded subject, not from the id.
                                                          var export = new ExportTabularSubject(subject);
                                                          await export.EmailResult();
                                                      }
                                                      catch (Exception ex)
                                                      {
                                                          if (!ApplicationHelpersLocal.HandleException(ex))
                                                          {
                                                              throw;
                                                          }
                                                      }
                                                  });
        }

        public ICommand EditSubjectCommand { get; }

        public ICommand NewTestCommand { get; }

        public ICommand ExportSubjectResultsCommand { get; }

        public String SubjectName => subject?.NameForListView;

        /// <summary>
        /// Sets the default filter window to the past year, ending at the current time.
        /// </summary>
        protected override void InitializeDates()
        {
            StartDate = DateTime.Now.AddYears(-1);
            EndDate = DateTime.Now;
        }

        protected override List<HHDResult> RetrieveResults()
        {
            // After a deletion, null is returned so that no repository or table lookup runs for an
            // id that no longer exists.
            if (subjectWasDeleted)
            {
                return null;
            }

            subject = SubjectRepository.Instance.GetById(subjectId);
            // Raised here because SubjectName is derived from the field and has no setter of its
            // own to raise it.
            OnPropertyChanged(nameof(SubjectName));
            var dataTables = new DataTables(false);
            // Results are filtered by subject id, the date window, and the muscle group and
            // setting chosen in the base view model.
            return dataTables.GetFilteredTestsForSubject(subjectId, StartDate, EndDate, SelectedMuscleGroup, SelectedSetting);
        }

        private async void SubjectDeleted(object sender, EventArgs e)
        {
            if (sender is SubjectViewModel model)
            {
                model.SubjectDeleted -= SubjectDeleted;
            }

            // The flag is set before the pops, so a refresh triggered while leaving returns null
            // instead of reloading.
            subjectWasDeleted = true;
            subject = null;
            // Two pops: one leaves the edit page that EditSubjectCommand pushed, and the other
            // leaves this results page.
            await Navigation.Pop();
            await Navigation.Pop();
        }
    }
}
