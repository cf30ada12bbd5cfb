/*
 * Wraps one muscle group option for the list, or, through the parameterless constructor, a
 * placeholder with no option. Placeholders show an empty name and cannot be dragged. The two flags
 * hold drag and hover state set by the list view model and raise change notifications.
 */
using HHDApp.Database.Models;
using LorsaLio.AppStructure;

namespace HHDApp.Pages.ManageMuscleGroupsPage
{
    public class MuscleGroupItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only by the parameterless constructor; MuscleGroup stays null in that case.
        /// </summary>
        private bool isPlaceholder;

        public MuscleGroupItemViewModel(HHDMuscleGroupOption muscleGroup)
        {
            MuscleGroup = muscleGroup;
        }

        public MuscleGroupItemViewModel()
        {
            isPlaceholder = true;
        }

        public HHDMuscleGroupOption MuscleGroup { get; private set; }

        public string Name
        {
            get
            {
                if (!isPlaceholder) return MuscleGroup.Name;
                return string.Empty;
            }
        }

        public bool AllowDrag => !isPlaceholder;

        bool isBeingDragged;
        public bool IsBeingDragged
        {
            get => isBeingDragged;
            set { SetProperty(ref isBeingDragged, value); }
        }

        bool isBeingDraggedOver;
        public bool IsBeingDraggedOver
        {
            get => isBeingDraggedOver;
            set { SetProperty(ref isBeingDraggedOver, value); }
        }
    }
}
