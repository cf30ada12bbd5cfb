/*
 * Shows a list of stored results filtered by date range, muscle group and test setting; the view
 * class itself only loads its XAML. The abstract view model fills its picker lists from the option
 * repositories and reloads the list through RefreshPage whenever a filter property changes.
 * Subclasses supply the starting dates and the actual query through RetrieveResults. Selecting a
 * result opens a trial result page, and deleting, either by command or from that page, asks for
 * confirmation, removes the row through the result repository and reloads.
 */
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.SelectionHelpers;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HHDApp.Pages.TrialResultPage;

namespace HHDApp.ContentViews.ResultsList
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ResultsListContentView : ContentView
    {
        public ResultsListContentView()
        {
            InitializeComponent();
        }
    }

    public abstract class ResultsListPageViewModelBase : BaseViewModel
    {
        /// <summary>
        /// InitializeDates runs from this base constructor before any derived constructor body, so
        /// an override cannot depend on state a subclass sets in its own constructor.
        /// </summary>
        protected ResultsListPageViewModelBase()
        {
            InitializeDates();

            MuscleGroups = HHDMuscleGroupOptionRepository.Instance.GetPickerItems();
            // Each picker starts on its placeholder item; if no item is a placeholder the
            // selection is null and RefreshPage loads nothing.
            SelectedMuscleGroup = MuscleGroups.FirstOrDefault(item => item.IsListPlaceholder);

            Settings = HHDSettingOptionRepository.Instance.GetPickerItems();
            SelectedSetting = Settings.FirstOrDefault(item => item.IsListPlaceholder);

            // The list is refreshed only when the user confirms the deletion; answering No leaves
            // it untouched.
            DeleteItemCommand = new Command<HHDResultListItem>(async (item) =>
            {
                if (await DeleteItem(item.Result.Id))
                    RefreshPage();
            });
        }

        public System.Windows.Input.ICommand DeleteItemCommand { get; private set; }

        /// <summary>
        /// While false, every filter setter's call to RefreshPage returns at once, so the setters
        /// used during construction run no query; it must be set to true from outside before the
        /// list can load.
        /// </summary>
        public bool InitializeComplete { get; set; } = false;
        private ExtendedObservableCollection<HHDResultListItem> results = new ExtendedObservableCollection<HHDResultListItem>();
        public ExtendedObservableCollection<HHDResultListItem> Results
        {
            get { return results; }
            set
            {
                SetProperty(ref results, value);
            }
        }

        private HHDResultListItem selectedResult;
        public HHDResultListItem SelectedResult
        {
            get { return selectedResult; }
            set
            {
                SetProperty(ref selectedResult, value);
                // Only a non-null selection navigates, so clearing the selection opens no page.
                if (value != null)
                    ShowResult();
            }
        }
        private async void ShowResult()
        {
            var viewModel = new TrialResultViewModel(SelectedResult.Result, dataTables: null, requiresGraph: true);
            // Lets the opened page ask this view model to delete the selected result; the handler
            // is detached again after a successful delete.
            viewModel.DeleteRequested += DeleteRequested;
            var view = ViewFactory.CreatePage(viewModel);
            await this.Navigation.Push(view);
        }

        /// <summary>
        /// Called from the base constructor; expected to assign the starting filter dates.
        /// </summary>
        protected abstract void InitializeDates();
        /// <summary>
        /// Returning null makes RefreshPage keep the current list as it is.
        /// </summary>
        protected abstract List<HHDResult> RetrieveResults();

        private DateTime startDate;
        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                SetProperty(ref startDate, value);
                RefreshPage();
            }
        }

        private DateTime endDate;
        public DateTime EndDate
        {
            get { return endDate; }
            set
            {
                SetProperty(ref endDate, value);
                RefreshPage();
            }
        }

        private ObservableCollection<MuscleGroupPickerItem> muscleGroups;
        public ObservableCollection<MuscleGroupPickerItem> MuscleGroups
        {
            get { return muscleGroups; }
            set
            {
                SetProperty(ref muscleGroups, value);
            }
        }

        private MuscleGroupPickerItem selectedMuscleGroup;
        public MuscleGroupPickerItem SelectedMuscleGroup
        {
            get { return selectedMuscleGroup; }
            set
            {
                SetProperty(ref selectedMuscleGroup, value);
                RefreshPage();
            }
        }

        private ObservableCollection<TestSettingPickerItem> settings;
        public ObservableCollection<TestSettingPickerItem> Settings
        {
            get { return settings; }
            set
            {
                SetProperty(ref settings, value);
            }
        }

        private TestSettingPickerItem selectedSetting;
        public TestSettingPickerItem SelectedSetting
        {
            get { return selectedSetting; }
            set
            {
                SetProperty(ref selectedSetting, value);
                RefreshPage();
            }
        }


        public void RefreshPage()
        {
            if (!InitializeComplete)
                return;

            // For example, a start on the 10th and an end on the 5th shows the message and leaves
            // the previous results on screen.
            if (StartDate > EndDate)
            {
                ApplicationHelpers.NotifyUser("End date cannot be before start date", longMessage: false, useSnackbarOnAndroid: false);
                return;
            }

            if (SelectedMuscleGroup == null || SelectedSetting == null)
                return;

            var retrievedResults = RetrieveResults();
            if (retrievedResults == null)
                return;

            // The list is cleared only after retrieval succeeds, and the new items are built first
            // and added in one AddRange call.
            Results.Clear();
            var resultsListItems = new List<HHDResultListItem>();
            foreach (var result in retrievedResults)
            {
                resultsListItems.Add(new HHDResultListItem(result));
            }

            Results.AddRange(resultsListItems);
        }

        private async Task<bool> DeleteItem(int resultId)
        {
            var answer = await App.Current.MainPage.DisplayAlert("Confirm Delete", "Are you sure you wish to delete this result?", "Yes", "No");
            if (!answer)
                return false;

            HHDResultRepository.Instance.RemoveById(resultId);

            return true;
        }

        /// <summary>
        /// Event raised when a result was attempted to be deleted in one of the secondary views,
        /// as opposed to through the results swipe behavior.
        /// </summary>
        private async void DeleteRequested(object sender, EventArgs e)
        {
            // The id comes from SelectedResult, so the selection must still be the result whose
            // page raised the event.
            var deleted = await DeleteItem(SelectedResult.Result.Id);

            if (deleted)
            {
                var viewModel = sender as TrialResultViewModel;
                if (viewModel != null)
                    viewModel.DeleteRequested -= DeleteRequested;

                // Reloading before the pop means the user returns to a list that no longer holds
                // the deleted row.
                RefreshPage();
                await this.Navigation.Pop(true);
            }
        }
    }
}
