using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HHDApp.Database.Repositories;
using HHDApp.Database.Models;
using HHDApp.DranoNex;

namespace HHDApp.Pages.MuscleGroupPage
{
    public partial class MuscleGroupPage : NoNavigationContentPageHandleBackPress
    {
        public MuscleGroupPage()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Edits one muscle group. MuscleGroupId being null means the group has not been saved yet.
    /// </summary>
    public class MuscleGroupViewModel : VerifyBackPressBaseViewModel
    {
        #region Private Member Variables

        // Holds our muscle group name
        private string name;

        // Holds our muscle group instructions
        private string instructions;

        #endregion


        #region Public Events

        /// <summary>
        /// Raised with the saved row id after each successful save.
        /// </summary>
        public event EventHandler<int> MuscleGroupSaved;

        #endregion


        #region Constructor(s)

        /// <summary>
        /// Constructor for a muscle group that already exists.
        /// </summary>
        public MuscleGroupViewModel(HHDMuscleGroupOption muscleGroupOption)
            : this()
        {
            // The id and display order are kept so a save updates this row in place and keeps its
            // position.
            MuscleGroupId = muscleGroupOption.Id;
            MuscleGroupDisplayOrder = muscleGroupOption.DisplayOrder;
            SetProperties(muscleGroupOption);
        }

        /// <summary>
        /// Constructor for a muscle group we haven't seen yet.
        /// </summary>
        public MuscleGroupViewModel() : base(true, Color.Purple, Color.Orange)
        {
            // Create our save and delete commands
            SaveMuscleGroupCommand = new Command(async (_) =>
            {
                try
                {
                    // Stop the click messing up the app
                    if (ApplicationHelpers.CheckForMultiplePresses("MuscleGroupPage"))
                        return;

                    if (!SaveMuscleGroupToDatabase())
                        return;

                    await Navigation.Pop(true);
                }
                catch (Exception e)
                {
                    if (ApplicationHelpersLocal.HandleException(e))
                        return;
                    else
                        throw;
                }
            });

            DeleteMuscleGroupCommand = new Command(async (_) =>
            {
                if (ApplicationHelpers.CheckForMultiplePresses("MuscleGroupPage"))
                    return;

                // Delete does nothing for a muscle group that has never been saved.
                if (MuscleGroupId == null)
                    return;

                if (!await Application.Current.MainPage.DisplayAlert("Confirm Delete", "Are you sure you wish to delete this muscle group?", "Yes", "No"))
                    return;

                HHDMuscleGroupOptionRepository.Instance.RemoveById(MuscleGroupId.Value);
                await Navigation.Pop(true);
            });
        }

        #endregion

        #region Public Properties

        public ICommand SaveMuscleGroupCommand { get; }
        public ICommand DeleteMuscleGroupCommand { get; }

        /// <summary>
        /// The repository ID of the muscle group we're viewing.
        /// </summary>
        public int? MuscleGroupId { get; private set; }

        /// <summary>
        /// The display order of this muscle group.
        /// </summary>
        public int? MuscleGroupDisplayOrder { get; private set; }

        /// <summary>
        /// The name of the muscle group.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                SetProperty(ref name, value);
            }
        }

        /// <summary>
        /// The instructions for this muscle group.
        /// </summary>
        public string Instructions
        {
            get
            {
                return instructions;
            }

            set
            {
                SetProperty(ref instructions, value);
            }
        }

        // Warning message
        protected override string BackButtonWarningMessage
        {
            get
            {
                return "Going back will lose any unsaved changes to Muscle Group. Proceed?";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes the data from the corresponding repository.
        /// </summary>
        public void RefreshFromDatabase()
        {
            // Find the muscle group in the repository
            HHDMuscleGroupOption muscleGroupOption = HHDMuscleGroupOptionRepository.Instance.GetAll().FirstOrDefault(m => m.Id == MuscleGroupId);

            if (muscleGroupOption != null)
            {
                // Populate our properties
                SetProperties(muscleGroupOption);
            }
        }

        #endregion

        #region Private Methods

        // Updates the local properties from a muscle group option
        private void SetProperties(HHDMuscleGroupOption muscleGroupOption)
        {
            Name = muscleGroupOption.Name;
            Instructions = muscleGroupOption.Instructions;
        }

        /// <summary>
        /// Saves the current muscle group to the database.
        /// </summary>
        private bool SaveMuscleGroupToDatabase()
        {
            // Can't save a blank muscle group
            if (string.IsNullOrEmpty(Name))
            {
                ApplicationHelpers.NotifyUser("Enter muscle group information and try again");
                return false;
            }

            // Determine our display order
            int displayOrder = 0;

            // A new group goes after the current last one. For example, with display orders 1, 2
            // and 5 it gets 6; with no groups it gets 1.
            if (MuscleGroupDisplayOrder != null)
            {
                // We are updating an existing muscle group
                displayOrder = MuscleGroupDisplayOrder.Value;
            }
            else
            {
                // We need to create a new muscle group
                // Find the max display order
                List<HHDMuscleGroupOption> options = HHDMuscleGroupOptionRepository.Instance.GetAllInDisplayOrder().ToList();

                int maxDisplayOrder = 0;

                if (options.Count > 0)
                {
                    // Last() gives the highest value only because GetAllInDisplayOrder returns the
                    // groups sorted by display order.
                    maxDisplayOrder = options.Last().DisplayOrder;
                }

                // Increment by one from the max display order
                displayOrder = (maxDisplayOrder + 1);
            }

            HHDMuscleGroupOption muscleGroupOption = new HHDMuscleGroupOption
            {
                Name = Name,
                Instructions = Instructions,
                DisplayOrder = displayOrder,
                Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
            };

            // Setting the id makes Save update the existing row; without it a new row is inserted.
            if (MuscleGroupId != null)
            {
                muscleGroupOption.Id = MuscleGroupId.Value;
            }

            // Save it to the database
            try
            {
                // After the first save MuscleGroupId is set, so saving again on this page updates
                // that row instead of adding another. A failed save returns -1 (already reported):
                // the id is kept and false returned, so the page stays with its edits.
                int savedId = HHDMuscleGroupOptionRepository.Instance.Save(muscleGroupOption);
                if (savedId == -1)
                {
                    return false;
                }
                MuscleGroupId = savedId;

                if (MuscleGroupId != null)
                {
                    MuscleGroupSaved?.Invoke(this, MuscleGroupId.Value);
                }
            }
            catch (Exception e)
            {
                // A handled exception returns false, so the caller keeps the page and its edits,
                // as nothing was saved.
                if (ApplicationHelpersLocal.HandleException(e))
                    return false;
                else
                    throw;
            }

            // Return our result
            return true;
        }


        #endregion
    }
}
