/*
 * Backs a page that edits one stored test setting: it loads an existing HHDSettingBase or fills in
 * defaults, exposes every field as a bindable property with display strings, and writes the result
 * back through HHDSettingOptionRepository. Forces are held in pounds, which is the stored value,
 * and mirrored into the current display unit. That unit is kilopascals when the setting's flag is
 * on, and the app-wide force unit otherwise. The refreshInProgress flag lets the bulk loaders
 * (SetProperties, SetDefaultValues) assign many properties without each setter re-deriving values;
 * RefreshAdditionalProperties then runs once at the end to compute units, limits and start-type
 * flags. The three display-option pickers are kept mutually exclusive by PopulateDisplayItems, and
 * SaveSettingCommand validates, saves, raises SettingSaved and pops the page, the same save path
 * InitializeSettingsTable uses to seed the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Data;
using HHDApp.Database.Repositories;
using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;
using HHDApp.DranoNex;

namespace HHDApp.Pages.SettingPage
{
    /// <summary>
    /// Supplies BackButtonWarningMessage to its VerifyBackPressBaseViewModel base as the prompt
    /// text for leaving with unsaved edits.
    /// </summary>
    public class SettingViewModel : VerifyBackPressBaseViewModel
    {
        #region Constants

        /// <summary>
        /// Returned by the summary string properties when their value does not apply or is missing,
        /// e.g. StartingForceString when the start type is not force threshold.
        /// </summary>
        private const string NotAvailableString = "NA";

        #endregion

        #region Constructor

        /// <summary>
        /// Show Existing Setting
        /// </summary>
        /// <param name="settingBase"></param>
        public SettingViewModel(HHDSettingBase settingBase) : this(false)
        {
            // Keeping the id means a later save copies it into the saved object and updates this
            // record, and RefreshFromDatabase can find it again. The chained this(false) skips
            // defaults, so every value comes from settingBase.
            SettingId = settingBase.Id;
            SetProperties(settingBase);
        }

        /// <summary>
        /// Show New Setting, with default values, or the default setting
        /// </summary>
        public SettingViewModel(bool isNewSetting = false, bool isDefaultSetting = false) : base(true, Color.Purple, Color.Orange)
        {
            // Must be filled before SetDefaultValues runs, because that method picks the
            // ForceThreshold entry from this collection with First, which throws when no entry
            // matches.
            StartTypes = new ObservableCollection<StartTypePickerItem>() {
                new StartTypePickerItem(false, StartTypeEnum.ForceThreshold),
                new StartTypePickerItem(false, StartTypeEnum.TimeDelay),
                new StartTypePickerItem(true, StartTypeEnum.NotSelected),
            };

            // Fixed choices for these two pickers; the selections assigned later are newly built
            // items, not entries taken from these lists.
            ButtonOrientationItems.Add(new ButtonOrientationPickerItem(false, ButtonOrientationEnum.Right));
            ButtonOrientationItems.Add(new ButtonOrientationPickerItem(false, ButtonOrientationEnum.Left));

            ArrowFunctionItems.Add(new ArrowFunctionPickerItem(false, ArrowFunctionEnum.Scroll));
            ArrowFunctionItems.Add(new ArrowFunctionPickerItem(false, ArrowFunctionEnum.Graph));

            if (isNewSetting)
            {
                // A new setting gets every field filled here, including the three display options
                // and their lists; an existing setting gets them from SetProperties in the other
                // constructor instead.
                SetDefaultValues();
            }
            if (isDefaultSetting)
            {
                // User may not change these values, so they are set here instead of in SetDefaultValues
                SettingNumber = null;
                IsDefault = true;
            }

            SaveSettingCommand = new Command(async exec =>
            {
                try
                {
                    // Both commands pass the same key and the value 1000 to this helper; whenever
                    // it reports a repeated press, the tap does nothing.
                    if (ApplicationHelpers.CheckForMultiplePresses("SettingPage", 1000))
                    {
                        return;
                    }

                    // SaveSettingToDatabase has already told the user why it failed, so returning
                    // here keeps the page open with its edits.
                    if (!SaveSettingToDatabase())
                    {
                        return;
                    }

                    // The page closes only after a successful save, by which point SettingSaved
                    // has already been raised.
                    await Navigation.Pop(true);
                }
                catch (Exception ex)
                {
                    // HandleException decides whether the error was dealt with; when it returns
                    // false, the exception is rethrown out of the command's async lambda.
                    if (!ApplicationHelpersLocal.HandleException(ex, true))
                    {
                        throw;
                    }
                }
            });

            RestoreDefaultsCommand = new Command(async exec =>
            {
                if (ApplicationHelpers.CheckForMultiplePresses("SettingPage", 1000))
                {
                    return;
                }

                // Answering No leaves every field as it was.
                if (!await Application.Current.MainPage.DisplayAlert("Confirm Restore", "Are you sure you wish to restore the defaults for this Setting?", "Yes", "No"))
                {
                    return;
                }

                // Resets values and display options but not Name, Abbreviation, SettingNumber,
                // IsDefault or SettingId, so a restored existing setting still saves over the same
                // record.
                SetDefaultValues();
            });
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the id returned by the repository after each successful save, before the
        /// page is popped.
        /// </summary>
        public event EventHandler<int> SettingSaved;

        #endregion

        #region Commands

        public ICommand SaveSettingCommand { get; }

        public ICommand RestoreDefaultsCommand { get; }

        #endregion

        #region Properties

        /// <summary>
        /// Read from the app settings on every access; nothing in this class raises a change for
        /// it, so a view sees a new value only when it reads the property again.
        /// </summary>
        public bool ShowHardwareSpecificSettings
        {
            get
            {
                return AppSettingRepository.Instance.EnableHardwareSpecificSettings;
            }
        }

        /// <summary>
        /// Null until the setting has been saved once; afterwards it holds the id the repository
        /// returned.
        /// </summary>
        public int? SettingId { get; private set; }

        /// <summary>
        /// Only the constructors, SetProperties and InitializeSettingsTable assign it; the default
        /// setting keeps it null.
        /// </summary>
        public int? SettingNumber { get; private set; }

        private bool isDefault;
        public bool IsDefault
        {
            get { return isDefault; }
            set { SetProperty(ref isDefault, value, nameof(IsDefault)); }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                // Limits are 22 characters and a width of 82 as measured by CharacterWidths. A
                // rejected value leaves the field unchanged, and IsStringValid raises the property
                // change so the bound entry shows the old text again.
                if (IsStringValid(nameof(Name), value, 22, 82))
                {
                    SetProperty(ref name, value, nameof(Name));

                    // NameWithAbbreviation is computed, so it needs its own notification whenever
                    // either part changes.
                    OnPropertyChanged(nameof(NameWithAbbreviation));
                }
            }
        }

        private string abbreviation = string.Empty;
        public string Abbreviation
        {
            get { return abbreviation; }
            set
            {
                // Same checks as Name with tighter limits, 8 characters and width 37; unlike Name
                // this field starts as an empty string rather than null.
                if (IsStringValid(nameof(Abbreviation), value, 8, 37))
                {
                    SetProperty(ref this.abbreviation, value, nameof(Abbreviation));

                    OnPropertyChanged(nameof(NameWithAbbreviation));
                }
            }
        }

        /// <summary>
        /// Example: Name "Custom Settings 1" with Abbreviation "Custm1" gives "Custom Settings 1
        /// [Custm1]"; a blank or whitespace abbreviation yields Name alone.
        /// </summary>
        public string NameWithAbbreviation
        {
            get
            {
                string str = Name;
                if (!string.IsNullOrWhiteSpace(Abbreviation))
                {
                    str += " [" + Abbreviation + "]";
                }
                return str;
            }
        }

        public ObservableCollection<StartTypePickerItem> StartTypes { get; }

        private StartTypePickerItem selectedStartType;
        public StartTypePickerItem SelectedStartType
        {
            get { return selectedStartType; }
            set
            {
                // Changing the start type re-derives units, limits and the
                // UsesStartForce/UsesStartDelay flags, except during a bulk load, which runs that
                // refresh itself at the end.
                SetProperty(ref selectedStartType, value, nameof(SelectedStartType));
                OnPropertyChanged(nameof(StartTypeString));
                if (!refreshInProgress)
                {
                    RefreshAdditionalProperties();
                }
            }
        }

        public string StartTypeString
        {
            get
            {
                return StartTypeEnumHelper.GetHumanReadableStringForStartType(SelectedStartType.StartType);
            }
        }

        private bool usesStartForce;
        /// <summary>
        /// Assigned by RefreshAdditionalProperties from the start type; AutoClearString depends on
        /// it, hence the extra notification.
        /// </summary>
        public bool UsesStartForce
        {
            get { return usesStartForce; }
            set
            {
                SetProperty(ref this.usesStartForce, value, nameof(UsesStartForce));

                OnPropertyChanged(nameof(AutoClearString));
            }
        }

        private double? startingForcePounds;
        /// <summary>
        /// This pounds value is what gets saved; StartingForceInUnits is derived from it in
        /// RefreshAdditionalProperties.
        /// </summary>
        public double? StartingForcePounds
        {
            get { return startingForcePounds; }
            set { SetProperty(ref this.startingForcePounds, value, nameof(StartingForcePounds)); }
        }

        private double? startingForceInUnits;
        public double? StartingForceInUnits
        {
            get { return startingForceInUnits; }
            set
            {
                SetProperty(ref this.startingForceInUnits, value, nameof(StartingForceInUnits));

                OnPropertyChanged(nameof(StartingForceString));
                OnPropertyChanged(nameof(StoppingForceMaximum));

                // An edit in display units is converted to pounds, then the refresh converts
                // pounds back with rounding, so the shown value can be snapped to the unit's
                // rounding. The refresh also moves the stopping-force maximum to one below this
                // value.
                if (!refreshInProgress)
                {
                    StartingForcePounds = ConvertForceToPounds(this.startingForceInUnits);
                    RefreshAdditionalProperties();
                }
            }
        }

        /// <summary>
        /// Gives the number followed by the unit abbreviation, or NA when the start type does not
        /// use force or no value is set.
        /// </summary>
        public string StartingForceString
        {
            get
            {
                if (UsesStartForce)
                {
                    if (StartingForceInUnits.HasValue)
                    {
                        return StartingForceInUnits.Value.ToString() + " " + ForceUnitsString;
                    }
                }

                return NotAvailableString;
            }
        }

        /// <summary>
        /// Assigned in the refresh from GetMinimumStartForce for the current unit.
        /// </summary>
        private double startingForceMinimum;
        public double StartingForceMinimum
        {
            get { return startingForceMinimum; }
            set { SetProperty(ref this.startingForceMinimum, value, nameof(StartingForceMinimum)); }
        }

        /// <summary>
        /// Assigned in the refresh as 300 pounds converted and rounded into the current unit.
        /// </summary>
        private double startingForceMaximum;
        public double StartingForceMaximum
        {
            get { return startingForceMaximum; }
            set { SetProperty(ref this.startingForceMaximum, value, nameof(StartingForceMaximum)); }
        }

        public string StartingForceLabel
        {
            get
            {
                return "Starting force (" + ForceUnitsString + ")";
            }
        }

        private bool usesStartDelay;
        /// <summary>
        /// Assigned by RefreshAdditionalProperties from the start type.
        /// </summary>
        public bool UsesStartDelay
        {
            get { return usesStartDelay; }
            set { SetProperty(ref this.usesStartDelay, value, nameof(UsesStartDelay)); }
        }

        private double? startingDelay;
        /// <summary>
        /// Seconds; saved as StartTimeDelaySeconds, and set to 1 by the refresh when time delay is
        /// chosen and no value is present.
        /// </summary>
        public double? StartingDelay
        {
            get { return startingDelay; }
            set
            {
                SetProperty(ref this.startingDelay, value, nameof(StartingDelay));

                OnPropertyChanged(nameof(StartingDelayString));
            }
        }

        public string StartingDelayString
        {
            get
            {
                if (UsesStartDelay)
                {
                    if (StartingDelay.HasValue)
                    {
                        return StartingDelay.Value.ToString() + " s";
                    }
                }

                return NotAvailableString;
            }
        }

        private bool usesStopForce;
        /// <summary>
        /// Turning stop force on reruns the refresh, which fills a missing stop force with 0 pounds
        /// and clamps it below the start threshold.
        /// </summary>
        public bool UsesStopForce
        {
            get { return usesStopForce; }
            set
            {
                SetProperty(ref this.usesStopForce, value, nameof(UsesStopForce));

                if (!refreshInProgress)
                {
                    RefreshAdditionalProperties();
                }
            }
        }

        private double? stoppingForcePounds;
        /// <summary>
        /// Pounds value written to the database; StoppingForceInUnits mirrors it in the display
        /// unit.
        /// </summary>
        public double? StoppingForcePounds
        {
            get { return stoppingForcePounds; }
            set { SetProperty(ref this.stoppingForcePounds, value, nameof(StoppingForcePounds)); }
        }

        private double? stoppingForceInUnits;
        public double? StoppingForceInUnits
        {
            get { return stoppingForceInUnits; }
            // Editing this only writes pounds back and does not rerun the refresh; clamping to
            // StoppingForceMaximum happens only inside RefreshAdditionalProperties.
            set
            {
                SetProperty(ref this.stoppingForceInUnits, value, nameof(StoppingForceInUnits));

                OnPropertyChanged(nameof(StoppingForceString));
                if (!refreshInProgress)
                {
                    StoppingForcePounds = ConvertForceToPounds(this.stoppingForceInUnits);
                }
            }
        }

        public string StoppingForceString
        {
            get
            {
                if (UsesStopForce)
                {
                    if (StoppingForceInUnits.HasValue)
                    {
                        return StoppingForceInUnits.Value.ToString() + " " + ForceUnitsString;
                    }
                }

                return NotAvailableString;
            }
        }

        /// <summary>
        /// Fixed lower bound of 0; the setter discards writes, so a two-way binding cannot move it.
        /// </summary>
        public double StoppingForceMinimum
        {
            get
            {
                return 0;
            }
            set
            {
                // no op
            }
        }

        private double stoppingForceMaximum;
        /// <summary>
        /// One below the start threshold in force-threshold mode, one below StartingForceMaximum in
        /// time-delay mode, and 0 when no start type is chosen.
        /// </summary>
        public double StoppingForceMaximum
        {
            get { return stoppingForceMaximum; }
            set { SetProperty(ref this.stoppingForceMaximum, value, nameof(StoppingForceMaximum)); }
        }

        public string StoppingForceLabel
        {
            get
            {
                return "Stopping force (" + ForceUnitsString + ")";
            }
        }

        private bool usesMetronome;
        public bool UsesMetronome
        {
            get { return usesMetronome; }
            set { SetProperty(ref this.usesMetronome, value, nameof(UsesMetronome)); }
        }

        private double metronomeCadence;
        public double MetronomeCadence
        {
            get
            {
                return metronomeCadence;
            }
            set
            {
                // Rounds to the nearest multiple of 5 with Math.Round's default
                // round-half-to-even: 62 gives 60, 63 gives 65, and 62.5 gives 12.5, which rounds
                // to 12, so 60.
                double roundedValue = 5.0 * Math.Round(value / 5.0);
                // When rounding leaves the stored value unchanged, nothing is raised; with 60
                // stored, an input of 61 or 62 is ignored. The field starts at 0.
                if (Math.Abs(roundedValue - metronomeCadence) < 0.001)
                {
                    return;
                }

                SetProperty(ref metronomeCadence, roundedValue, nameof(MetronomeCadence));

                OnPropertyChanged(nameof(CadenceString));
                OnPropertyChanged(nameof(CadenceLabel));
            }
        }

        public string CadenceString
        {
            get
            {
                if (UsesMetronome)
                {
                    return MetronomeCadence.ToString() + " bpm";
                }

                return NotAvailableString;
            }
        }

        public string CadenceLabel
        {
            get
            {
                // Example: 60 bpm gives "Cadence (60 bpm (1s / beat))", and 90 gives 0.67 s per
                // beat. At 0 the double division yields infinity instead of throwing.
                return "Cadence (" + MetronomeCadence.ToString() + " bpm (" + Math.Round(60.0 / MetronomeCadence, 2).ToString() + "s / beat))";
            }
        }

        private bool usesKilopascals;
        /// <summary>
        /// This flag switches GetUnits to kilopascals, so toggling it reruns the refresh to convert
        /// every pounds value into the new unit and reset the limits.
        /// </summary>
        public bool UsesKilopascals
        {
            get { return usesKilopascals; }
            set
            {
                SetProperty(ref this.usesKilopascals, value, nameof(UsesKilopascals));

                if (!refreshInProgress)
                {
                    RefreshAdditionalProperties();
                }
            }
        }

        private double? testDuration;
        public double? TestDuration
        {
            get { return testDuration; }
            set
            {
                SetProperty(ref this.testDuration, value, nameof(TestDuration));

                OnPropertyChanged(nameof(TestDurationString));
            }
        }

        public string TestDurationString
        {
            get
            {
                if (TestDuration.HasValue)
                {
                    // The nullable's ToString gives the number, so 3 becomes "3 s".
                    return TestDuration.ToString() + " s";
                }

                return NotAvailableString;
            }
        }

        private bool autoClear;
        public bool AutoClear
        {
            get { return autoClear; }
            set
            {
                SetProperty(ref this.autoClear, value, nameof(AutoClear));

                OnPropertyChanged(nameof(AutoClearString));
            }
        }

        public string AutoClearString
        {
            get
            {
                // The auto-clear value is shown only when the start type uses force, and it prints
                // as True or False.
                if (UsesStartForce)
                {
                    return AutoClear.ToString();
                }
                
                return NotAvailableString;
            }
        }

        private bool usesDynamometerButtons;
        public bool UsesDynamometerButtons
        {
            get { return usesDynamometerButtons; }
            set { SetProperty(ref this.usesDynamometerButtons, value, nameof(UsesDynamometerButtons)); }
        }

        /// <summary>
        /// Each column's list holds the seven options minus the two chosen in the other columns,
        /// rebuilt in place by PopulateDisplayItems.
        /// </summary>
        public ObservableCollection<DisplayOptionsPickerItem> DisplayOneItems { get; } = new ObservableCollection<DisplayOptionsPickerItem>();
        public ObservableCollection<DisplayOptionsPickerItem> DisplayTwoItems { get; } = new ObservableCollection<DisplayOptionsPickerItem>();
        public ObservableCollection<DisplayOptionsPickerItem> DisplayThreeItems { get; } = new ObservableCollection<DisplayOptionsPickerItem>();

        private DisplayOptionsPickerItem selectedDisplayOne;
        public DisplayOptionsPickerItem SelectedDisplayOne
        {
            get { return selectedDisplayOne; }
            set
            {
                // The lists are rebuilt only when SetProperty returns true. While a rebuild is
                // running, PopulateDisplayItems returns at once, so reassignments made inside it
                // don't recurse.
                if (SetProperty(ref this.selectedDisplayOne, value, nameof(SelectedDisplayOne)))
                {
                    PopulateDisplayItems();
                }
            }
        }

        private DisplayOptionsPickerItem selectedDisplayTwo;
        public DisplayOptionsPickerItem SelectedDisplayTwo
        {
            get { return selectedDisplayTwo; }
            set
            {
                if (SetProperty(ref this.selectedDisplayTwo, value, nameof(SelectedDisplayTwo)))
                {
                    PopulateDisplayItems();
                }
            }
        }

        private DisplayOptionsPickerItem selectedDisplayThree;
        public DisplayOptionsPickerItem SelectedDisplayThree
        {
            get { return selectedDisplayThree; }
            set
            {
                if (SetProperty(ref this.selectedDisplayThree, value, nameof(SelectedDisplayThree)))
                {
                    PopulateDisplayItems();
                }
            }
        }

        public ObservableCollection<ButtonOrientationPickerItem> ButtonOrientationItems { get; } = new ObservableCollection<ButtonOrientationPickerItem>();
        private ButtonOrientationPickerItem selectedButtonOrientation;
        public ButtonOrientationPickerItem SelectedButtonOrientation
        {
            get { return selectedButtonOrientation; }
            set { SetProperty(ref this.selectedButtonOrientation, value, nameof(SelectedButtonOrientation)); }
        }

        private bool soundEnabled;
        public bool SoundEnabled
        {
            get { return soundEnabled; }
            set { SetProperty(ref this.soundEnabled, value, nameof(SoundEnabled)); }
        }
        
        private bool peakOnly;
        public bool PeakOnly
        {
            get { return peakOnly; }
            set { SetProperty(ref this.peakOnly, value, nameof(PeakOnly)); }
        }

        public ObservableCollection<ArrowFunctionPickerItem> ArrowFunctionItems { get; } = new ObservableCollection<ArrowFunctionPickerItem>();
        private ArrowFunctionPickerItem selectedArrowFunction;
        public ArrowFunctionPickerItem SelectedArrowFunction
        {
            get { return selectedArrowFunction; }
            set { SetProperty(ref this.selectedArrowFunction, value, nameof(SelectedArrowFunction)); }
        }


        /// <summary>
        /// Text handed to the base class for confirming a back press.
        /// </summary>
        protected override string BackButtonWarningMessage
        {
            get
            {
                return "Going back will lose any unsaved changes to Setting. Proceed?";
            }
        }

        /// <summary>
        /// Abbreviation for the unit from GetUnits, embedded in the force labels and strings; the
        /// refresh raises a change for it.
        /// </summary>
        private string ForceUnitsString
        {
            get
            {
                return ForceUnitsEnumHelper.GetAbbreviationForForceUnits(GetUnits());
            }
        }

        /// <summary>
        /// Guard shared by the bulk loaders, the refresh and PopulateDisplayItems: while true,
        /// setters skip their conversions and refresh, and PopulateDisplayItems returns at once. It
        /// is a plain bool, not a counter, so each user clears it on exit; SetProperties clears it
        /// before calling RefreshAdditionalProperties, which sets and clears it again.
        /// </summary>
        private bool refreshInProgress = false;
        #endregion

        #region Methods

        /// <summary>
        /// Looks the setting up by SettingId among all stored options; when nothing matches it
        /// returns null and leaves the fields as they are.
        /// </summary>
        public HHDSettingOption RefreshFromDatabase()
        {
            var current = HHDSettingOptionRepository.Instance.GetAll().FirstOrDefault(s => s.Id == SettingId);
            if (current != null)
            {
                SetProperties(current);
            }

            return current;
        }

        private double? ConvertForceToUnits(double? forceInPounds)
        {
            // Rounded in the target unit, for display.
            return ForceUnitsUtility.GetRoundedForceInUnits(forceInPounds, GetUnits());
        }

        private double? ConvertForceToPounds(double? forceInUnits)
        {
            // The result is the pounds value that gets saved.
            return ForceUnitsUtility.GetForceInPoundsForDatabase(forceInUnits, GetUnits());
        }

        private ForceUnitsEnum GetUnits()
        {
            // The per-setting kilopascal flag overrides the app-wide force unit.
            if (UsesKilopascals)
            {
                return ForceUnitsEnum.Kilopascals;
            }

            return AppSettingRepository.Instance.ForceUnits;
        }

        /// <summary>
        /// Initialize the properties
        /// </summary>
        /// <param name="settingBase"></param>
        private void SetProperties(HHDSettingBase settingBase)
        {
            // Set first so each setter below only stores its value; conversions and derived limits
            // run once in RefreshAdditionalProperties, after all inputs, including the start type
            // it reads, are in place.
            refreshInProgress = true;

            UsesKilopascals = DataHelpers.BoolForInt(settingBase.UsesKilopascals);
            SettingNumber = settingBase.SettingNumber;
            IsDefault = DataHelpers.BoolForInt(settingBase.IsDefault);
            // Name and Abbreviation still go through IsStringValid, so a stored value over the
            // limits is reported and not applied.
            Name = settingBase.Name;
            Abbreviation = settingBase.Abbreviation;
            // A new picker item rather than an entry of StartTypes; whether the picker shows it as
            // selected depends on the item's equality.
            SelectedStartType = new StartTypePickerItem(false, StartTypeEnumHelper.GetStartTypeForDatabaseString(settingBase.StartType));
            // Only the pounds value is loaded here; the display-unit value is derived in the
            // refresh below.
            StartingForcePounds = settingBase.StartForcePounds;
            StartingDelay = settingBase.StartTimeDelaySeconds;
            UsesStopForce = DataHelpers.BoolForInt(settingBase.UsesStopForceThreshold);
            StoppingForcePounds = settingBase.StopForceThresholdPounds;
            UsesMetronome = DataHelpers.BoolForInt(settingBase.UsesMetronome);
            if (settingBase.MetronomeCadenceBpm.HasValue)
            {
                MetronomeCadence = settingBase.MetronomeCadenceBpm.Value;
            }
            else
            {
                // Intentionally not using default method, since we don't want to default the unused value
                MetronomeCadence = HHDSettingOption.CadenceDefaultValue;
            }
            TestDuration = settingBase.TestDuration;
            AutoClear = DataHelpers.BoolForInt(settingBase.AutoClear);
            UsesDynamometerButtons = DataHelpers.BoolForInt(settingBase.UsesDynamometerButtons);

            refreshInProgress = false;

            // With the flag cleared, this computes StartingForceInUnits, the limits, the use flags
            // and the clamped stopping force from the loaded pounds.
            RefreshAdditionalProperties();

            // Display, button, sound, peak and arrow fields exist only on HHDSettingOption. For
            // another HHDSettingBase they keep their current values, and after the
            // existing-setting constructor the display lists stay empty.
            if (settingBase is HHDSettingOption hhSetting)
            {
                // Backing fields are written directly so the setters don't rebuild the lists three
                // times with a half-loaded selection; one PopulateDisplayItems call follows, then
                // explicit notifications because the setters were bypassed.
                this.selectedDisplayOne = new DisplayOptionsPickerItem(false, DisplayOptionsEnumHelper.GetDisplayOptionForDatabaseString(hhSetting.DisplayOne));
                this.selectedDisplayTwo = new DisplayOptionsPickerItem(false, DisplayOptionsEnumHelper.GetDisplayOptionForDatabaseString(hhSetting.DisplayTwo));
                this.selectedDisplayThree = new DisplayOptionsPickerItem(false, DisplayOptionsEnumHelper.GetDisplayOptionForDatabaseString(hhSetting.DisplayThree));
                PopulateDisplayItems();
                OnPropertyChanged(nameof(SelectedDisplayOne));
                OnPropertyChanged(nameof(SelectedDisplayTwo));
                OnPropertyChanged(nameof(SelectedDisplayThree));
                SelectedButtonOrientation = new ButtonOrientationPickerItem(false, ButtonOrientationEnumHelper.GetButtonOrientationForDatabaseString(hhSetting.ButtonOrientation));
                SoundEnabled = DataHelpers.BoolForInt(hhSetting.SoundEnabled);
                PeakOnly = DataHelpers.BoolForInt(hhSetting.PeakOnly);
                SelectedArrowFunction = new ArrowFunctionPickerItem(false, ArrowFunctionEnumHelper.GetArrowFunctionForDatabaseString(hhSetting.ArrowFunction));
            }
        }

        /// <summary>
        /// Disable each of the other items that are selected in the other Column so that
        /// the user can't select to show the same item twice
        /// </summary>
        private void PopulateDisplayItems()
        {
            // Returns during a bulk load or while a rebuild is already running, which is what
            // stops the Selected* assignments below from recursing.
            if (refreshInProgress)
            {
                return;
            }

            refreshInProgress = true;

            // Captured before the rebuild and assigned back afterwards, so if anything bound to
            // the list alters the selection while items are removed or inserted, the prior choice
            // returns. The explicit notification makes the picker read it again even when the
            // value is unchanged.
            var oldSelection = SelectedDisplayOne;
            RefreshDisplayOptions(DisplayOneItems, SelectedDisplayOne, SelectedDisplayTwo, SelectedDisplayThree);
            SelectedDisplayOne = oldSelection;
            OnPropertyChanged(nameof(SelectedDisplayOne));

            var oldSelectionToo = SelectedDisplayTwo;
            // Each list excludes the current selections of the other two columns, read after the
            // previous column has been restored.
            RefreshDisplayOptions(DisplayTwoItems, SelectedDisplayTwo, SelectedDisplayOne, SelectedDisplayThree);
            SelectedDisplayTwo = oldSelectionToo;
            OnPropertyChanged(nameof(SelectedDisplayTwo));

            var oldSelectionLast = SelectedDisplayThree;
            RefreshDisplayOptions(DisplayThreeItems, SelectedDisplayThree, SelectedDisplayOne, SelectedDisplayTwo);
            SelectedDisplayThree = oldSelectionLast;
            OnPropertyChanged(nameof(SelectedDisplayThree));

            refreshInProgress = false;
        }

        /// <summary>
        /// Edits the collection in place rather than replacing it, so bound pickers keep the same
        /// list instance. It first removes entries equal to the other columns' selections, then
        /// inserts any missing option in a fixed order.
        /// </summary>
        private void RefreshDisplayOptions(ObservableCollection<DisplayOptionsPickerItem> collection, DisplayOptionsPickerItem selectedItem, params DisplayOptionsPickerItem[] exclusions)
        {
            List<DisplayOptionsPickerItem> itemsToExclude = exclusions.ToList();
            
            foreach (DisplayOptionsPickerItem opt in itemsToExclude)
            {
                // Lookups use Equals on freshly built items, so they match only if the item type
                // compares by option.
                if (collection.Contains(opt))
                {
                    collection.Remove(opt);
                }
            }

            // The canonical order every list is kept in.
            List<DisplayOptionsPickerItem> shouldContain = new List<DisplayOptionsPickerItem>();
            shouldContain.Add(new DisplayOptionsPickerItem(false, DisplayOptionsEnum.RealTime));
            shouldContain.Add(new DisplayOptionsPickerItem(false, DisplayOptionsEnum.TotalTime));
            shouldContain.Add(new DisplayOptionsPickerItem(false, DisplayOptionsEnum.TimePeak));
            shouldContain.Add(new DisplayOptionsPickerItem(false, DisplayOptionsEnum.AverageForce));
            shouldContain.Add(new DisplayOptionsPickerItem(false, DisplayOptionsEnum.EndForce));
            shouldContain.Add(new DisplayOptionsPickerItem(false, DisplayOptionsEnum.AveragePeakToEnd));
            shouldContain.Add(new DisplayOptionsPickerItem(false, DisplayOptionsEnum.PercentDecreasePeakToEnd));

            // Index of the last option found or inserted, so each missing option goes directly
            // after its predecessor in canonical order.
            int? foundSelectedIndex = null;
            foreach (DisplayOptionsPickerItem opt in shouldContain)
            {
                if (itemsToExclude.Contains(opt))
                {
                    continue;
                }

                // Example: a column-one list of RealTime, TimePeak, EndForce, AveragePeakToEnd,
                // PercentDecreasePeakToEnd, after column two switches from TotalTime to EndForce:
                // EndForce is removed above, RealTime is found at 0, and TotalTime is inserted at
                // 1.
                if (collection.Contains(opt))
                {
                    foundSelectedIndex = collection.IndexOf(opt);
                }
                else
                {
                    // From an empty list with TotalTime and AverageForce excluded: RealTime goes
                    // in at 0, TimePeak at 1, EndForce at 2, AveragePeakToEnd at 3 and
                    // PercentDecreasePeakToEnd at 4.
                    int index = (foundSelectedIndex.HasValue) ? foundSelectedIndex.Value + 1 : 0;
                    if (collection.Count < index)
                    {
                        // If we need to add to the end of the collection, use Add
                        collection.Add(opt);
                    }
                    else
                    {
                        // Otherwise Insert and take up the space
                        collection.Insert(index, opt);
                    }

                    foundSelectedIndex = index;
                }
            }
        }

        private void RefreshAdditionalProperties()
        {
            // Set so the assignments below neither recurse into this method nor convert back to
            // pounds.
            refreshInProgress = true;

            // The unit may have changed with the kilopascal flag.
            OnPropertyChanged(nameof(ForceUnitsString));

            // Recomputed from pounds on every call, so after a unit change the display value
            // follows the stored force.
            StartingForceInUnits = ConvertForceToUnits(StartingForcePounds);
            StartingForceMinimum = GetMinimumStartForce(GetUnits());
            StartingForceMaximum = ForceUnitsUtility.GetRoundedForceInUnits(300, GetUnits()).Value;

            double maxForce = 0;
            // Force-threshold mode: a start of 10 in the current unit gives a stopping maximum of
            // 9. A missing start force takes the unit minimum, e.g. 5 for newtons, and is stored
            // back as pounds.
            if (SelectedStartType.StartType == StartTypeEnum.ForceThreshold)
            {
                UsesStartForce = true;
                UsesStartDelay = false;

                if (!StartingForceInUnits.HasValue)
                {
                    StartingForceInUnits = GetMinimumStartForce(GetUnits());
                    StartingForcePounds = ConvertForceToPounds(StartingForceInUnits);
                }

                maxForce = StartingForceInUnits.Value - 1;
            }
            else if (SelectedStartType.StartType == StartTypeEnum.TimeDelay)
            {
                UsesStartDelay = true;
                UsesStartForce = false;

                if (!StartingDelay.HasValue)
                {
                    StartingDelay = 1;
                }

                maxForce = StartingForceMaximum - 1;
            }

            // A missing stop force becomes 0 pounds only when stop force is enabled.
            if (UsesStopForce)
            {
                if (!StoppingForcePounds.HasValue)
                {
                    StoppingForcePounds = 0;
                }
            }
            
            // Cleared before StoppingForceInUnits is assigned so its setter writes the possibly
            // clamped value back to StoppingForcePounds.
            refreshInProgress = false;

            double? newStoppingForceInUnits = ConvertForceToUnits(StoppingForcePounds);
            // Example: a stop force of 15 with a start of 10 becomes 9, and the setter then stores
            // 9 units' worth of pounds. This clamp applies whether or not stop force is in use.
            if (newStoppingForceInUnits.HasValue && newStoppingForceInUnits.Value > maxForce)
            {
                newStoppingForceInUnits = maxForce;
            }
            StoppingForceInUnits = newStoppingForceInUnits;

            StoppingForceMaximum = maxForce;

            OnPropertyChanged(nameof(StartingForceLabel));
            OnPropertyChanged(nameof(StoppingForceLabel));
        }

        /// <summary>
        /// Lowest allowed starting force per unit: 1 for pounds and kilograms-force, 5 for newtons,
        /// 50 for kilopascals, and 0 for any other unit.
        /// </summary>
        private double GetMinimumStartForce(ForceUnitsEnum forceUnits)
        {
            switch (forceUnits)
            {
                case ForceUnitsEnum.Pounds:
                case ForceUnitsEnum.KilogramsForce:
                    return 1;
                case ForceUnitsEnum.Newtons:
                    return 5;
                case ForceUnitsEnum.Kilopascals:
                    return 50;
                default:
                    return 0;
            }
        }

        private void SetDefaultValues()
        {
            // Same pattern as SetProperties: values are stored plainly, then one refresh derives
            // the rest.
            refreshInProgress = true;

            UsesKilopascals = false;
            // Must be an entry of StartTypes; First throws if the list has no force-threshold
            // item.
            SelectedStartType = StartTypes.First(st => st.StartType == StartTypeEnum.ForceThreshold);
            TestDuration = 3;
            // Pounds defaults; the display-unit values are derived in the refresh.
            StartingForcePounds = HHDSettingOption.StartForcePoundsDefaultValue;
            UsesStopForce = true;
            StoppingForcePounds = HHDSettingOption.StopForceThresholdPoundsDefaultValue;
            StartingDelay = 1;
            UsesMetronome = false;
            // The cadence is reset even though the metronome is off, so turning it on shows the
            // default value.
            MetronomeCadence = HHDSettingOption.CadenceDefaultValue;
            AutoClear = true;
            UsesDynamometerButtons = false;

            refreshInProgress = false;

            RefreshAdditionalProperties();

            // Default columns are TimePeak, TotalTime and AverageForce; as in SetProperties they
            // are written to the backing fields and the lists are rebuilt once.
            selectedDisplayOne = new DisplayOptionsPickerItem(false, DisplayOptionsEnum.TimePeak);
            selectedDisplayTwo = new DisplayOptionsPickerItem(false, DisplayOptionsEnum.TotalTime);
            selectedDisplayThree = new DisplayOptionsPickerItem(false, DisplayOptionsEnum.AverageForce);
            PopulateDisplayItems();
            OnPropertyChanged(nameof(SelectedDisplayOne));
            OnPropertyChanged(nameof(SelectedDisplayTwo));
            OnPropertyChanged(nameof(SelectedDisplayThree));
            SelectedButtonOrientation = new ButtonOrientationPickerItem(false, ButtonOrientationEnum.Right);
            SoundEnabled = true;
            PeakOnly = false;
            SelectedArrowFunction = new ArrowFunctionPickerItem(false, ArrowFunctionEnum.Scroll);
        }

        /// <summary>
        /// Save the setting to the database
        /// </summary>
        /// <returns></returns>
        private bool SaveSettingToDatabase()
        {
            // Every check below runs and sets this one flag, so the user gets a single general
            // message rather than one per field.
            bool hasError = false;

            if (string.IsNullOrEmpty(Name))
            {
                hasError = true;
            }

            // Only the delay or force required by the chosen type is checked; the other may stay
            // null.
            if (SelectedStartType == null || SelectedStartType.StartType == StartTypeEnum.NotSelected)
            {
                hasError = true;
            }
            else if (SelectedStartType.StartType == StartTypeEnum.ForceThreshold)
            {
                if (!StartingForcePounds.HasValue)
                {
                    hasError = true;
                }
            }
            else if (SelectedStartType.StartType == StartTypeEnum.TimeDelay)
            {
                if (!StartingDelay.HasValue)
                {
                    hasError = true;
                }
            }

            // A disabled stop force may be null.
            if (UsesStopForce)
            {
                if (!StoppingForcePounds.HasValue)
                {
                    hasError = true;
                }
            }

            if (!TestDuration.HasValue)
            {
                hasError = true;
            }

            if (SelectedDisplayOne == null || SelectedDisplayTwo == null || SelectedDisplayThree == null)
            {
                hasError = true;
            }

            if (SelectedButtonOrientation == null)
            {
                hasError = true;
            }

            // Missing values are reported first, so the duplicate test runs only once all three
            // display selections are known to be non-null; picker-item equality decides what
            // counts as a duplicate.
            if (hasError)
            {
                ApplicationHelpers.NotifyUser("Ensure all values are correct and try again", false, false);
                return false;
            }
            else if (SelectedDisplayOne.Equals(SelectedDisplayTwo) || SelectedDisplayOne.Equals(SelectedDisplayThree) || SelectedDisplayTwo.Equals(SelectedDisplayThree))
            {
                ApplicationHelpers.NotifyUser("Duplicate Display Options are not Allowed", false, false);
                return false;
            }
            
            // Create a setting object
            HHDSettingOption setting = new HHDSettingOption()
            {
                SettingNumber = this.SettingNumber,
                IsDefault = DataHelpers.IntForBool(this.IsDefault),
                Name = this.Name,
                Abbreviation = this.Abbreviation,

                StartType = StartTypeEnumHelper.GetDatabaseStringForStartType(SelectedStartType.StartType),
                StartForcePounds = this.StartingForcePounds,
                StartTimeDelaySeconds = this.StartingDelay,
                UsesStopForceThreshold = DataHelpers.IntForBool(this.UsesStopForce),
                StopForceThresholdPounds = StoppingForcePounds,
                UsesMetronome = DataHelpers.IntForBool(this.UsesMetronome),
                MetronomeCadenceBpm = this.UsesMetronome ? this.MetronomeCadence : (double?)null,
                UsesKilopascals = DataHelpers.IntForBool(this.UsesKilopascals),
                TestDuration = this.TestDuration,
                AutoClear = DataHelpers.IntForBool(this.AutoClear),
                UsesDynamometerButtons = DataHelpers.IntForBool(this.UsesDynamometerButtons),

                DisplayOne = DisplayOptionsEnumHelper.GetDatabaseStringForDisplayOption(SelectedDisplayOne.DisplayOption),
                DisplayTwo = DisplayOptionsEnumHelper.GetDatabaseStringForDisplayOption(SelectedDisplayTwo.DisplayOption),
                DisplayThree = DisplayOptionsEnumHelper.GetDatabaseStringForDisplayOption(SelectedDisplayThree.DisplayOption),
                ButtonOrientation = ButtonOrientationEnumHelper.GetDatabaseStringForButtonOrientation(SelectedButtonOrientation.ButtonOrientation),
                SoundEnabled = DataHelpers.IntForBool(SoundEnabled),
                PeakOnly = DataHelpers.IntForBool(PeakOnly),
                ArrowFunction = ArrowFunctionEnumHelper.GetDatabaseStringForArrowFunction(SelectedArrowFunction.ArrowFunction),

                Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
            };

            // The object stores pounds, not display units; cadence is written only when the
            // metronome is on, so loading it later falls back to the default cadence; Modified is
            // DateTime.Now as a Unix timestamp. The Id is set only for an existing setting, and a
            // new one takes the id the repository returns.
            if (SettingId.HasValue)
            {
                setting.Id = SettingId.Value;
            }

            try
            {
                // A failed save returns -1 (already reported): the id is kept and false returned,
                // so the page stays with its edits.
                int savedId = HHDSettingOptionRepository.Instance.Save(setting);
                if (savedId == -1)
                {
                    return false;
                }
                // The returned id replaces SettingId, so another save from this model carries that
                // Id, and SettingSaved subscribers receive it.
                SettingId = savedId;
                if (SettingId.HasValue)
                {
                    SettingSaved?.Invoke(this, SettingId.Value);
                }
            }
            catch(Exception ex)
            {
                // A handled error becomes a false return that keeps the page open; an unhandled
                // one propagates.
                if (!ApplicationHelpersLocal.HandleException(ex, true))
                {
                    throw;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if a String is Valid
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="valueToCheck"></param>
        /// <param name="maxCharacters"></param>
        /// <param name="maxWidth"></param>
        /// <returns></returns>
        private bool IsStringValid(string propertyName, string valueToCheck, int maxCharacters, int maxWidth)
        {
            // Null passes, so Name and Abbreviation can be set to null; saving then rejects an
            // empty Name.
            if (valueToCheck == null)
            {
                return true;
            }

            // Checks run in order: character count, then the width lookup, then total width. Each
            // failure raises a change for the property so the bound control reads the unchanged
            // value again, shows a message and returns false.
            if (valueToCheck.Length > maxCharacters)
            {
                OnPropertyChanged(propertyName);
                ApplicationHelpers.NotifyUser(propertyName + " Limited to " + maxCharacters.ToString() + " Characters", false, false);
                return false;
            }

            // When GetWidthForString returns no width, the string is reported as containing an
            // invalid character.
            int? stringWidth = CharacterWidths.GetWidthForString(valueToCheck);
            if (!stringWidth.HasValue)
            {
                OnPropertyChanged(propertyName);
                ApplicationHelpers.NotifyUser("Invalid Character for " + propertyName, false, false);
                return false;
            }

            if (stringWidth > maxWidth)
            {
                OnPropertyChanged(propertyName);
                ApplicationHelpers.NotifyUser("String too wide for " + propertyName, false, false);
                return false;
            }

            return true;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Seeds one default setting and nine numbered custom ones through the same validation and
        /// save used by the page.
        /// </summary>
        public static void InitializeSettingsTable()
        {
            // Default setting
            SettingViewModel defaultVM = new SettingViewModel(true, true)
            {
                Name = "Default",
                Abbreviation = "Default"
            };
            // The constructor flags clear SettingNumber and set IsDefault for this record.
            defaultVM.SaveSettingToDatabase();

            // Numbers 1 to 9; i = 3 gives "Custom Settings 3" with abbreviation "Custm3". The
            // object initializer can set SettingNumber because its private setter is reachable
            // inside the class, and no SettingId is set, so each is saved without an Id.
            for (int i = 1; i <= 9; i++)
            {
                SettingViewModel settingVM = new SettingViewModel(true, false)
                {
                    SettingNumber = i,
                    Name = "Custom Settings " + i,
                    Abbreviation = "Custm" + i,
                };
                settingVM.SaveSettingToDatabase();
            }
        }

        #endregion
    }
}
