/*
 * Shows one stored test result. Its view model fills every display field once, in the constructor,
 * through Populate, and then creates two commands that read those fields. Export builds an email
 * subject from IsQuickTest, SubjectString and DateTimeString, and passes the view model itself to
 * ExportWithTimeForce. Delete only raises DeleteRequested. Both commands use the same
 * multiple-press key, so a press of one is checked against presses of the other. The graph and its
 * points are loaded only when the caller asks for them.
 */
using HHDApp.Pages.SettingPage;
using HHDApp.Trial;
using System;
using System.Linq;
using LorsaLio;
using LorsaLio.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using HHDApp.Database;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Export;
using HHDApp.DranoNex;

namespace HHDApp.Pages.TrialResultPage
{
	public partial class TrialResultPage : NoNavigationContentPage
	{
		public TrialResultPage ()
		{
			// Loads the XAML layout. The base constructor has already run, so the hidden
			// navigation bar, background colour and iOS top padding are in place first.
			InitializeComponent ();
		}
	}

    /// <summary>
    /// View model for a stored result. All figures are filled once in the constructor, from the
    /// repositories or from a preloaded DataTables.
    /// </summary>
    public class TrialResultViewModel : TrialReviewViewModelBase
    {
        /// <summary>
        /// With requiresGraph false, no points are loaded and CurrentTrialGraph keeps its default
        /// of null.
        /// </summary>
        public TrialResultViewModel(HHDResult result, DataTables dataTables = null, bool requiresGraph = true)
        {
            // Populate runs before the commands exist, so IsQuickTest and SubjectString are set
            // before any press can read them.
            Populate(result, dataTables, requiresGraph);

            ExportTrialCommand = new Command(async exec =>
                                             {
                                                 try
                                                 {
                                                     // Both commands pass the same key and 1000 ms to
                                                     // CheckForMultiplePresses. When it returns true, the
                                                     // press is dropped.
                                                     if (ApplicationHelpers.CheckForMultiplePresses("TrialResultPage", 1000))
                                                     {
                                                         return;
                                                     }
                                                     
                                                     // Example: a subject test whose subject text is "S1"
                                                     // gives "S1 test at " followed by DateTimeString.
                                                     var emailSubject = string.Empty;

                                                     // The subject is "QuickTest at " plus
                                                     // DateTimeString, or the subject's text plus " test
                                                     // at " plus DateTimeString.
                                                     if (IsQuickTest)
                                                     {
                                                         emailSubject = "QuickTest at ";
                                                     }
                                                     else
                                                     {
                                                         // SubjectString is set by Populate only for subject
                                                         // tests, and this branch runs only for those.
                                                         emailSubject = SubjectString + " test at ";
                                                     }

                                                     emailSubject += DateTimeString;

                                                     // The exporter receives the whole view model, not
                                                     // the stored HHDResult, so it works from the values
                                                     // Populate filled.
                                                     var export = new ExportWithTimeForce(this, emailSubject);

                                                     await export.EmailResult();
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     // Exceptions that HandleException does not handle
                                                     // are rethrown.
                                                     if (!ApplicationHelpersLocal.HandleException(ex))
                                                     {
                                                         throw;
                                                     }
                                                 }
                                             });
            // Unlike export, this handler is not async, because raising the event is all it does.
            DeleteTrialCommand = new Command(exec =>
                                             {
                                                 try
                                                 {
                                                     if (ApplicationHelpers.CheckForMultiplePresses("TrialResultPage", 1000))
                                                     {
                                                         return;
                                                     }
                                                     
                                                     // This only raises the event. Removing the result is
                                                     // left to the subscribers.
                                                     DeleteRequested?.Invoke(this, EventArgs.Empty);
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

        /// <summary>
        /// Raised with this view model as the sender. With no subscriber, a delete press has no
        /// effect.
        /// </summary>
        public event EventHandler DeleteRequested;

        public ICommand ExportTrialCommand { get; }

        public ICommand DeleteTrialCommand { get; }

        /// <summary>
        /// Set once in Populate from whether the result has a SubjectId.
        /// </summary>
        private bool isQuickTest;

        public bool IsQuickTest
        {
            get { return isQuickTest; }
            set { SetProperty(ref isQuickTest, value); }
        }

        private string subjectString;

        public string SubjectString
        {
            get { return subjectString; }
            set { SetProperty(ref subjectString, value); }
        }

        private string quickTestDescription;

        public string QuickTestDescription
        {
            get { return quickTestDescription; }
            set { SetProperty(ref quickTestDescription, value); }
        }

        private string muscleGroupName;

        public string MuscleGroupName
        {
            get { return muscleGroupName; }
            set { SetProperty(ref muscleGroupName, value); }
        }

        private SettingViewModel settingUsed;

        public SettingViewModel SettingUsed
        {
            get { return settingUsed; }
            set { SetProperty(ref settingUsed, value); }
        }

        /// <summary>
        /// Stays null when the constructor is called with requiresGraph false.
        /// </summary>
        private TrialGraphViewModelReview currentTrialGraph;

        public TrialGraphViewModelReview CurrentTrialGraph
        {
            get { return currentTrialGraph; }
            set { SetProperty(ref currentTrialGraph, value); }
        }

        /// <summary>
        /// When dataTables is null, each lookup goes to its repository. Otherwise it searches the
        /// preloaded tables, where a missing row gives null and the next dereference throws.
        /// </summary>
        private void Populate(HHDResult result, DataTables dataTables, bool requiresGraph)
        {
            // A result with no SubjectId is a quick test. The subject name is filled only for
            // subject tests, and the description only for quick tests.
            IsQuickTest = !result.SubjectId.HasValue;

            if (!IsQuickTest)
            {
                // Always true here, because IsQuickTest is its negation. It still guards the later
                // SubjectId.Value.
                if (result.SubjectId.HasValue)
                {
                    var subject = dataTables == null ? SubjectRepository.Instance.GetById(result.SubjectId.Value) : dataTables.Subjects.FirstOrDefault(s => s.Id == result.SubjectId.Value);

                    SubjectString = subject.ToString();
                }
            }

            if (IsQuickTest)
            {
                // A description of only whitespace counts as empty, so "  " is shown as "No
                // Description".
                if (string.IsNullOrWhiteSpace(result.Description))
                {
                    QuickTestDescription = "No Description";
                }
                else
                {
                    QuickTestDescription = result.Description;
                }
            }

            // The shown date comes from the record's Modified Unix timestamp.
            DateAndTime = DataHelpers.ConvertFromUnixTimestamp(result.Modified);
            // The muscle group and setting lookups run for quick tests and subject tests alike.
            var muscleGroup = dataTables == null ? HHDMuscleGroupUsedRepository.Instance.GetById(result.HHDMuscleGroupUsedId) : dataTables.MuscleGroupsUsed.FirstOrDefault(mg => mg.Id == result.HHDMuscleGroupUsedId);
            MuscleGroupName = muscleGroup.Name;

            // This local shares its name with the settingUsed field and hides it inside this
            // method. The field changes only through the SettingUsed property on the next line.
            var settingUsed = dataTables == null ? HHDSettingUsedRepository.Instance.GetById(result.HHDSettingUsedId) : dataTables.SettingsUsed.FirstOrDefault(s => s.Id == result.HHDSettingUsedId);
            // The raw record is still used below for the units flag and the test duration. The
            // wrapper is only for display.
            SettingUsed = new SettingViewModel(settingUsed);

            IsTrialCompleted = true;
            // UsesKilopascals is set before the graph is built. The graph receives the same flag.
            var usesKilopascals = DataHelpers.BoolForInt(settingUsed.UsesKilopascals);
            UsesKilopascals = usesKilopascals;

            // The summary figures are copied as stored and not recomputed from the points. They
            // therefore match what was saved, even when the points are loaded below.
            PeakForcePounds = result.PeakForcePounds;
            PeakForceTime = result.PeakForceTime;
            AverageForcePounds = result.AverageForcePounds;
            EndForcePounds = result.EndForcePounds;
            AverageForcePoundsPeakToEnd = result.AverageForcePoundsPeakToEnd;
            PercentDecreasePeakToEnd = result.PercentDecreasePeakToEnd;

            // When this is false, DataPoints is left untouched and no graph is built, so only the
            // summary figures are available.
            if (requiresGraph)
            {
                // Points are loaded only when a graph is wanted. TestDuration must then have a
                // value.
                DataPoints = dataTables == null ? HHDTimeForcePointRepository.Instance.GetAllForResult(result).ToList() : dataTables.DataPoints.Where(dp => dp.HHDResultId == result.Id).ToList();
                // The graph length comes from the setting's TestDuration, not from the time of the
                // last point. If TestDuration is null, .Value throws InvalidOperationException.
                CurrentTrialGraph = new TrialGraphViewModelReview(DataPoints, settingUsed.TestDuration.Value, usesKilopascals);
            }
        }
    }
}
