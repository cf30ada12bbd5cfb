/*
 * RunTrialViewModel drives a test screen that runs force trials for one muscle group and one
 * setting, either as a quick test or for a subject. The constructor restores the last used muscle
 * group and setting, creates the TrialManagerViewModel that runs the trials, and wires the button
 * commands. StartTestCommand checks that both picks still exist before it hands them to the trial
 * manager. SaveResult stores the result, snapshot records of the muscle group and setting used,
 * and the time-force points. RefreshButtonStates derives which buttons are enabled from the trial
 * manager's state and the current picks, and RunTrialPage passes its appearing and disappearing
 * events to the view model.
 */
using System;
using HHDApp.Pages.MuscleGroupPage;
using HHDApp.Pages.SettingPage;
using HHDApp.Trial;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using HHDApp.Database.Repositories;
using HHDApp.Database.Models;
using HHDApp.DranoNex;
using System.Windows.Input;
using System.Linq;

namespace HHDApp.Pages.RunTrialPage
{
    public partial class RunTrialPage : NoNavigationContentPage
    {
        /// <summary>
        /// True until the first OnAppearing has run, so the view model can tell the first showing
        /// from a return to this page, for example after the muscle group edit page is popped.
        /// </summary>
        private bool initialAppearance = true;

        public RunTrialPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This event is raised when the page is about to show.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only a RunTrialViewModel binding context is notified; with any other context only
            // the base handler runs.
            RunTrialViewModel currentViewModel = BindingContext as RunTrialViewModel;
            if (currentViewModel != null)
            {
                currentViewModel.HandlePageAppearing(initialAppearance);
            }
            // Cleared after the call, so the first call passes true and every later call passes
            // false.
            initialAppearance = false;
        }

        /// <summary>
        /// This event is raised when the page was closed.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The trial manager hears of the page closing through the view model, the same way it
            // hears of the page appearing.
            RunTrialViewModel currentViewModel = BindingContext as RunTrialViewModel;
            if (currentViewModel != null)
            {
                currentViewModel.HandlePageDisappearing();
            }
        }
    }

    /// <summary>
    /// Every button command works through TrialManager, and the enable flags are recomputed from
    /// its Running, Completed and dynamometer-button state after each action that can change them.
    /// </summary>
    public class RunTrialViewModel : BaseViewModel
    {
        #region Member Variables

        // The subject that the trial is being run for (optional)
        private readonly Subject subject;

        /// <summary>
        /// Set once in the constructor: true exactly when no subject was given. It picks the header
        /// text and decides where SaveResult keeps the saved result id.
        /// </summary>
        private bool isQuickTest;

        private string headerText;
        private string quickTestDescription;
        private string subjectName;

        // The selected muscle group
        private MuscleGroupViewModel selectedMuscleGroup;

        // The selected setting
        private SettingViewModel selectedSetting;

        // Manages the trials
        private TrialManagerViewModel trialManager;

        // Enable/Disable states for buttons
        private bool muscleAndSettingEnabled;
        private bool startEnabled;
        private bool clearAndDeleteEnabled;

        /// <summary>
        /// Id of the last result saved by SaveResult. After a save only this field or
        /// currentSubjectResultId is set, and DeleteCommand uses that id to pick the row to remove.
        /// </summary>
        private int? currentQuickTestId;
        private int? currentSubjectResultId;

        #endregion


        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        public RunTrialViewModel(Subject subject = null)
        {
            // SaveResult links the result to subject.Id, or, when the subject is null, stores
            // QuickTestDescription instead.
            this.subject = subject;

            if (subject == null)
            {
                IsQuickTest = true;
                HeaderText = "Quick Test";
            }
            else
            {
                IsQuickTest = false;
                HeaderText = "Standard Test";
                // The subject's ToString() output is used as the display name.
                SubjectName = subject.ToString();
            }

            // Must be created before the picks are restored below, because the SelectedMuscleGroup
            // and SelectedSetting setters call RefreshButtonStates, which reads TrialManager
            // without a null check.
            TrialManager = new TrialManagerViewModel(this);
            // When all trials finish, the buttons are refreshed so that Clear and Delete become
            // available.
            TrialManager.TrialsCompleted += TrialManagerTrialsCompleted;

            // Retrieve the last used muscle group
            int? lastUsedMuscleId = LastAppStateRepository.Instance.LastUsedMuscleGroupId;
            if (lastUsedMuscleId != null)
            {
                // The stored id may point to a row that has since been deleted. FirstOrDefault
                // then returns null and the muscle group stays unselected instead of throwing.
                HHDMuscleGroupOption option = HHDMuscleGroupOptionRepository.Instance.GetAll().FirstOrDefault(muscle => muscle.Id == lastUsedMuscleId);
                if (option != null)
                {
                    SelectedMuscleGroup = new MuscleGroupViewModel(option);
                }
            }

            // Retrieve the last used setting
            int? lastUsedSettingId = LastAppStateRepository.Instance.LastUsedSettingId;
            if (lastUsedSettingId != null)
            {
                HHDSettingOption option = HHDSettingOptionRepository.Instance.GetAll().FirstOrDefault(setting => setting.Id == lastUsedSettingId);
                if (option != null)
                {
                    SelectedSetting = new SettingViewModel(option);
                    // The trial manager is told about the restored setting at once, so a trial
                    // started without picking again uses it.
                    TrialManager?.HandleSettingChanged(option);
                }
            }

            // Needed when nothing was restored, because the property setters that refresh the
            // buttons only run when a record was found.
            RefreshButtonStates();

            // Lists the muscle group names in display order, with a create entry at the end.
            // Picking a name selects that group; picking the create entry opens a new muscle group
            // page.
            MuscleGroupCommand = new Command(async (exec) =>
            {
                try
                {
                    // Stop the click messing up the app
                    if (ApplicationHelpers.CheckForMultiplePresses("RunTrialPage"))
                        return;

                    // Build up a list of options to show the user
                    var muscleGroupOptions = HHDMuscleGroupOptionRepository.Instance.GetAllInDisplayOrder();

                    List<string> optionNames = new List<string>();

                    foreach (var options in muscleGroupOptions)
                    {
                        optionNames.Add(options.Name);
                    }

                    // Add something to allow the user to create a new muscle group
                    string createNewMuscle = "Create new Muscle Group";
                    optionNames.Add(createNewMuscle);

                    // Show a display list
                    string selection = await Application.Current.MainPage.DisplayActionSheet(string.Empty, "Cancel", null, optionNames.ToArray());

                    // Handle that returned value
                    if (selection == createNewMuscle)
                    {
                        // Create a new muscle group and add it to the database
                        MuscleGroupViewModel viewModel = new MuscleGroupViewModel();
                        // The handler selects the group once it is saved and then unsubscribes
                        // itself. If the user leaves the page without saving, the current pick
                        // stays as it is.
                        viewModel.MuscleGroupSaved += HandleMuscleGroupSaved;
                        await Navigation.Push(ViewFactory.CreatePage(viewModel));
                    }
                    else
                    {
                        // Otherwise, set the selected muscle group
                        var selectedItem = muscleGroupOptions.FirstOrDefault(item => item.Name == selection);

                        // Cancel returns "Cancel" and tapping outside returns null, so neither
                        // changes the pick. The match is by name, so with duplicate names the
                        // first one in display order wins.
                        if (selectedItem != null)
                        {
                            // Set the selected muscle group
                            SelectedMuscleGroup = new MuscleGroupViewModel(selectedItem);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (ApplicationHelpersLocal.HandleException(e))
                        return;
                    else
                        throw;
                }
            });

            // Settings are listed in Id order, not in a display order.
            TestSettingCommand = new Command(async (exec) =>
            {
                try
                {
                    // Stop the click messing up the app
                    if (ApplicationHelpers.CheckForMultiplePresses("MainPage"))
                        return;

                    // Build up a list of options to show the user
                    var settings = HHDSettingOptionRepository.Instance.GetAll().OrderBy(item => item.Id);

                    List<string> optionNames = new List<string>();

                    foreach (var setting in settings)
                    {
                        optionNames.Add(setting.Name);
                    }

                    // Show a display list
                    string selection = await Application.Current.MainPage.DisplayActionSheet(string.Empty, "Cancel", null, optionNames.ToArray());

                    // Handle that returned value
                    // Find the selected setting
                    var selectedItem = settings.FirstOrDefault(item => item.Name == selection);

                    // Set the selected setting
                    if (selectedItem != null)
                    {
                        // The pick is matched by name. FirstOrDefault runs the deferred OrderBy
                        // query again, so the repository is read a second time. With duplicate
                        // names the lowest Id wins.
                        SelectedSetting = new SettingViewModel(selectedItem);
                        // The trial manager gets the newly picked option before any trial is
                        // started with it.
                        TrialManager?.HandleSettingChanged(selectedItem);
                    }
                }
                catch (Exception e)
                {
                    if (ApplicationHelpersLocal.HandleException(e))
                        return;
                    else
                        throw;
                }
            });

            // Start is enabled only when both picks are set, so the .Value reads have ids to work
            // with. Both rows are read again because either may have been deleted on another page
            // since it was picked.
            StartTestCommand = new Command(async (exec) =>
            {
                // Start another trial
                var muscleOption = HHDMuscleGroupOptionRepository.Instance.GetAll().FirstOrDefault(muscle => muscle.Id == SelectedMuscleGroup.MuscleGroupId.Value);
                var settingOption = HHDSettingOptionRepository.Instance.GetAll().FirstOrDefault(setting => setting.Id == SelectedSetting.SettingId.Value);

                // Collects the missing items into one message. With both missing the text becomes
                // " Muscle Group and Setting ", and the alert reads "Please select a different
                // Muscle Group and Setting and try again."
                string missingString = string.Empty;
                if(muscleOption == null)
                {
                    // Clearing the pick through the setter refreshes the buttons, so Start stays
                    // disabled until a new muscle group is chosen.
                    SelectedMuscleGroup = null;
                    missingString = " Muscle Group ";
                }

                if(settingOption == null)
                {
                    SelectedSetting = null;
                    if(!string.IsNullOrEmpty(missingString))
                    {
                        missingString += "and";
                    }

                    missingString += " Setting ";
                }

                if(!string.IsNullOrEmpty(missingString))
                {
                    await Application.Current.MainPage.DisplayAlert("Missing Item(s)", "Please select a different" + missingString + "and try again.", "OK");
                    return;
                }

                // Once StartTrials has run, RefreshButtonStates reads the manager's new running
                // state and disables the picks and Start.
                TrialManager.StartTrials(muscleOption, settingOption);

                // Update the states of the buttons
                RefreshButtonStates();

            });

            StopAutoClearCommand = new Command((exec) =>
            {
                TrialManager.StopAutoClearTrials(true);
            });

            StopUseDynamometerButtonsCommand = new Command((exec) =>
            {
                TrialManager.StopUsesDynamometerButtonsTrials();
            });

            ClearCommand = new Command((exec) =>
            {
                try
                {
                    // Stop the click messing up the app
                    if (ApplicationHelpers.CheckForMultiplePresses("MainPage"))
                        return;

                    // After the runner's results are cleared, the buttons are refreshed from the
                    // trial manager's new state.
                    TrialManager.TrialRunner.ClearResults();

                    // Update the states of the buttons
                    RefreshButtonStates();
                }
                catch (Exception e)
                {
                    if (ApplicationHelpersLocal.HandleException(e))
                        return;
                    else
                        throw;
                }
            });


            DeleteCommand = new Command(async (exec) =>
            {
                try
                {
                    // Stop the click messing up the app
                    if (ApplicationHelpers.CheckForMultiplePresses("MainPage"))
                        return;

                    // The quick-test id is checked first. Because SaveResult sets only one of the
                    // two ids, at most one row is removed, and none if nothing has been saved yet.
                    if (await Application.Current.MainPage.DisplayAlert("Confirm Deletion", "Are you sure you wish to delete this result?", "Yes", "No"))
                    {
                        // delete the data point
                        if(currentQuickTestId != null)
                        {
                            HHDResultRepository.Instance.RemoveById(currentQuickTestId.Value);
                        }
                        else if(currentSubjectResultId != null)
                        {
                            HHDResultRepository.Instance.RemoveById(currentSubjectResultId.Value);
                        }
                    }

                    // Do this regardless.
                    // In case the user has swapped subject for quick trial
                    // The above will delete the saved data point
                    TrialManager.HandleDeleteButton();

                    // Update the states of the buttons
                    RefreshButtonStates();
                }
                catch (Exception e)
                {
                    if (ApplicationHelpersLocal.HandleException(e))
                        return;
                    else
                        throw;
                }
            });

            // Uses the same test as ShowInstructionsButton, so tapping does nothing when there are
            // no instructions.
            ShowInstructionsCommand = new Command(async (exec) =>
            {
                try
                {
                    if (SelectedMuscleGroup != null && !string.IsNullOrEmpty(SelectedMuscleGroup.Instructions))
                    {
                        await Application.Current.MainPage.DisplayAlert("Instructions", SelectedMuscleGroup.Instructions, "OK");
                    }
                }
                catch (Exception e)
                {
                    if (ApplicationHelpersLocal.HandleException(e))
                        return;
                    else
                        throw;
                }
            });
        }
        #endregion

        #region Public Properties

        // Methods triggered by buttons
        public ICommand MuscleGroupCommand { get; }
        public ICommand TestSettingCommand { get; }
        public ICommand StartTestCommand { get; }
        public ICommand StopAutoClearCommand { get; }
        public ICommand StopUseDynamometerButtonsCommand { get; }
        public ICommand SimulateTestCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand ShowInstructionsCommand { get; }

        public string HeaderText
        {
            get
            {
                return headerText;
            }

            set
            {
                SetProperty(ref headerText, value);
            }
        }

        public bool IsQuickTest
        {
            get
            {
                return isQuickTest;
            }

            set
            {
                SetProperty(ref isQuickTest, value);
            }
        }

        public string QuickTestDescription
        {
            get
            {
                return quickTestDescription;
            }

            set
            {
                SetProperty(ref quickTestDescription, value);
            }
        }

        public string SubjectName
        {
            get
            {
                return subjectName;
            }

            set
            {
                SetProperty(ref subjectName, value);
            }
        }

        /// <summary>
        /// Setting this raises change notices for itself, for the button flags and for
        /// ShowInstructionsButton, which is computed from it.
        /// </summary>
        public MuscleGroupViewModel SelectedMuscleGroup
        {
            get
            {
                return selectedMuscleGroup;
            }
            set
            {
                SetProperty(ref selectedMuscleGroup, value);
                // Runs even when SetProperty finds the value unchanged.
                RefreshButtonStates();
                OnPropertyChanged(nameof(ShowInstructionsButton));
            }
        }

        /// <summary>
        /// Has no backing field. The change notice is raised by hand from the SelectedMuscleGroup
        /// setter and RefreshSettingAndMuscleGroup, because editing Instructions on the picked
        /// group's own view model does not notify this view model.
        /// </summary>
        public bool ShowInstructionsButton
        {
            get
            {
                return SelectedMuscleGroup != null && !string.IsNullOrEmpty(SelectedMuscleGroup.Instructions);
            }
        }

        public SettingViewModel SelectedSetting
        {
            get
            {
                return selectedSetting;
            }
            set
            {
                SetProperty(ref selectedSetting, value);
                RefreshButtonStates();
            }
        }

        public TrialManagerViewModel TrialManager
        {
            get
            {
                return trialManager;
            }
            set
            {
                SetProperty(ref trialManager, value);
            }
        }

        public bool MuscleAndSettingEnabled
        {
            get
            {
                return muscleAndSettingEnabled;
            }
            set
            {
                SetProperty(ref muscleAndSettingEnabled, value);
            }
        }

        public bool StartEnabled
        {
            get
            {
                return startEnabled;
            }
            set
            {
                SetProperty(ref startEnabled, value);
            }
        }

        public bool ClearAndDeleteEnabled
        {
            get
            {
                return clearAndDeleteEnabled;
            }
            set
            {
                SetProperty(ref clearAndDeleteEnabled, value);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes the selected setting and muscle group from their corresponding repositories.
        /// </summary>
        public void RefreshSettingAndMuscleGroup()
        {
            // When no setting is picked, the value is null and HandleSettingChanged is still
            // called, with null.
            var setting = SelectedSetting?.RefreshFromDatabase();
            TrialManager.HandleSettingChanged(setting);
            // Reloads the name and instructions in place. If the row no longer exists, the old
            // values stay and the pick is kept; StartTestCommand catches the missing row later.
            SelectedMuscleGroup?.RefreshFromDatabase();
            // The instructions may have changed on the edit page, so the button's visibility is
            // checked again.
            OnPropertyChanged(nameof(ShowInstructionsButton));
        }

        /// <summary>
        /// Saves the result of a trial.
        /// </summary>
        public void SaveResult()
        {
            // Order matters: the snapshot records are saved first so their ids can go into the
            // result, and the result is saved before the data points so each point can carry its
            // id. Both picks must be set and carry ids.
            HHDResult result = new HHDResult();

            var hhdMuscleRepo = HHDMuscleGroupOptionRepository.Instance;
            var option = hhdMuscleRepo.GetById(SelectedMuscleGroup.MuscleGroupId.Value);

            // A snapshot record is built from the current option and saved, and its id is stored
            // next to the option's own id.
            var used = HHDMuscleGroupUsed.CreateUsedForOption(option);
            int muscleUsedId = HHDMuscleGroupUsedRepository.Instance.Save(used);

            var hhdSettingRepo = HHDSettingOptionRepository.Instance;
            var settingOption = hhdSettingRepo.GetById(SelectedSetting.SettingId.Value);

            var settingUsed = HHDSettingUsed.CreateUsedForOption(settingOption);
            int settingUsedId = HHDSettingUsedRepository.Instance.Save(settingUsed);

            result.HHDMuscleGroupOptionId = option.Id;
            result.HHDMuscleGroupUsedId = muscleUsedId;

            result.HHDSettingOptionId = settingOption.Id;
            result.HHDSettingUsedId = settingUsedId;

            result.AverageForcePounds = TrialManager.TrialRunner.AverageForcePounds;
            result.PeakForcePounds = TrialManager.TrialRunner.PeakForcePounds;
            result.PeakForceTime = TrialManager.TrialRunner.PeakForceTime;
            result.DurationSeconds = TrialManager.TrialRunner.ActualDuration;
            result.EndForcePounds = TrialManager.TrialRunner.EndForcePounds;
            result.AverageForcePoundsPeakToEnd = TrialManager.TrialRunner.AverageForcePoundsPeakToEnd;
            result.PercentDecreasePeakToEnd = TrialManager.TrialRunner.PercentDecreasePeakToEnd;
            // The local time from DateTime.Now is converted by DataHelpers.
            result.Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now);

            // A quick test keeps its description and has a null subject; a subject result gets no
            // description here.
            if (subject == null)
            {
                result.Description = QuickTestDescription;
                result.SubjectId = null;
            }
            else
            {
                result.SubjectId = subject.Id;
            }

            int resultId = HHDResultRepository.Instance.Save(result);

            // Keeps the new id for DeleteCommand and clears the other field, so a later delete
            // targets only this result.
            if (subject == null)
            {
                currentQuickTestId = resultId;
                currentSubjectResultId = null;
            }
            else
            {
                currentQuickTestId = null;
                currentSubjectResultId = resultId;
            }

            // Each point is tagged with the result id before SaveBunch writes all the points
            // together.
            foreach (var datapoint in TrialManager.TrialRunner.DataPoints)
            {
                datapoint.HHDResultId = resultId;
            }

            HHDTimeForcePointRepository.Instance.SaveBunch(TrialManager.TrialRunner.DataPoints);
        }

        /// <summary>
        /// Reacts to a change in setting or muscle group and refreshes the UI accordingly.
        /// </summary>
        public void RefreshButtonStates()
        {
            // The branches are checked in priority order: dynamometer-button mode, running,
            // completed, missing pick, ready. The last condition is the exact opposite of the one
            // before it, so each call sets all three flags. For example, a completed run with both
            // picks set disables the picks and Start and enables Clear and Delete.
            if (TrialManager.UsesDynamometerButtonsRunning)
            {
                MuscleAndSettingEnabled = false;
                StartEnabled = false;

                // In dynamometer-button mode, Clear and Delete are enabled only while the press
                // function is "Clear".
                if (TrialManager.DynamometerButtonPressFunction == "Clear")
                {
                    ClearAndDeleteEnabled = true;
                }
                else
                {
                    ClearAndDeleteEnabled = false;
                }

            }
            else if (TrialManager.Running)
            {
                MuscleAndSettingEnabled = false;
                StartEnabled = false;
                ClearAndDeleteEnabled = false;
            }
            else if (TrialManager.Completed)
            {
                MuscleAndSettingEnabled = false;
                StartEnabled = false;
                ClearAndDeleteEnabled = true;
            }
            else if (SelectedMuscleGroup == null || SelectedSetting == null)
            {
                MuscleAndSettingEnabled = true;
                StartEnabled = false;
                ClearAndDeleteEnabled = false;
            }
            else if (SelectedMuscleGroup != null && SelectedSetting != null)
            {
                MuscleAndSettingEnabled = true;
                StartEnabled = true;
                ClearAndDeleteEnabled = false;
            }
        }

        /// <summary>
        /// Prepares the ViewModel for an appearing Page.
        /// Called from OnAppearing.
        /// </summary>
        /// <param name="isInitialAppearance">Whether the appearance occurs for the first appearance.</param>
        public async void HandlePageAppearing(bool isInitialAppearance)
        {
            // After a return from another page, the picks are reloaded because they may have been
            // edited there. On the first showing, an alert appears only if no muscle group was
            // restored.
            if (isInitialAppearance == false)
            {
                RefreshSettingAndMuscleGroup();
            }
            else if (SelectedMuscleGroup == null)
            {
                await Application.Current.MainPage.DisplayAlert("Muscle Group Not Selected", "Please tap on \"Muscle\" and select or create a Muscle Group.", "OK");
            }

            // This method is async void, so OnAppearing returns before the alert is closed, and
            // the trial manager is notified only after the user taps OK.
            TrialManager?.HandlePageAppearing();
        }

        /// <summary>
        /// Prepares the ViewModel for a disappearing Page.
        /// Calling from OnDisappearing.
        /// </summary>
        public void HandlePageDisappearing()
        {
            // The null-conditional call makes this a no-op if TrialManager is null.
            TrialManager?.HandlePageDisappearing();
        }

        #endregion

        #region Event Handlers

        // Whenever the trial manager completes all its trials, refresh the buttons.
        void TrialManagerTrialsCompleted(object sender, EventArgs e)
        {
            RefreshButtonStates();
        }

        /// <summary>
        /// The muscle group page raises MuscleGroupSaved on each save. Unsubscribing on the first
        /// one stops later saves from this page from creating new picks.
        /// </summary>
        private void HandleMuscleGroupSaved(object sender, int muscleGroupId)
        {
            if (sender is MuscleGroupViewModel viewModel)
            {
                viewModel.MuscleGroupSaved -= HandleMuscleGroupSaved;
            }

            var savedItem = HHDMuscleGroupOptionRepository.Instance.GetById(muscleGroupId);
            // The saved row is read back by id, so the new pick carries the Id and DisplayOrder
            // that the repository assigned.
            SelectedMuscleGroup = new MuscleGroupViewModel(savedItem);
        }

        #endregion
    }
}
