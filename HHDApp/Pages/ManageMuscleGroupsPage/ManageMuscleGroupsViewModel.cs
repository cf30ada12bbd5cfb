/*
 * Lists muscle group options in their stored display order, opens the editor page for a selected
 * or new group, and reorders groups by drag and drop. PopulateMuscleGroups fills MuscleGroups from
 * the repository and appends one placeholder item that has no muscle group. The drag commands work
 * through each item's IsBeingDragged and IsBeingDraggedOver flags. A drag marks one item and a
 * hover marks the target. A drop moves the dragged item to the target's position and saves
 * renumbered display orders for every real group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using HHDApp.SelectionHelpers;
using LorsaLio;
using LorsaLio.AppStructure;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HHDApp.Pages.ManageMuscleGroupsPage
{
    public class ManageMuscleGroupsViewModel : BaseViewModel
    {
        #region Constructor

        public ManageMuscleGroupsViewModel()
        {
            AddMuscleGroupCommand = new Command(async exec => ExecuteAddMuscleGroupCommand());

            ItemDragged = new Command<MuscleGroupItemViewModel>(OnItemDragged);
            ItemDraggedOver = new Command<MuscleGroupItemViewModel>(OnItemDraggedOver);
            ItemDragLeave = new Command<MuscleGroupItemViewModel>(OnItemDragLeave);
            ItemDropped = new Command<MuscleGroupItemViewModel>(i => OnItemDropped(i));
        }

        #endregion
        #region Properties

        public ICommand ItemDragged { get; }
        public ICommand ItemDraggedOver { get; }
        public ICommand ItemDragLeave { get; }
        public ICommand ItemDropped { get; }
        public ICommand AddMuscleGroupCommand { get; }

        private MuscleGroupItemViewModel selectedMuscleGroup;
        public MuscleGroupItemViewModel SelectedMuscleGroup
        {
            get => selectedMuscleGroup;
            // Selecting a non-null item at once pushes that group's editor page; setting null only
            // updates the property.
            set
            {
                SetProperty(ref selectedMuscleGroup, value);
                if (value != null)
                {
                    ShowMuscleGroup(selectedMuscleGroup);
                }
            }
        }

        private ObservableCollection<MuscleGroupItemViewModel> muscleGroups = new ObservableCollection<MuscleGroupItemViewModel>();
        public ObservableCollection<MuscleGroupItemViewModel> MuscleGroups
        {
            get { return muscleGroups; }
            set { SetProperty(ref muscleGroups, value); }
        }

        #endregion
        #region Methods

        public void PopulateMuscleGroups()
        {
            try
            {
                // The collection is cleared and refilled rather than replaced, so bound views keep
                // the same instance and receive change notifications.
                var muscleGroups = HHDMuscleGroupOptionRepository.Instance.GetAllInDisplayOrder();

                // The placeholder appended after the loop is always last. It has no MuscleGroup,
                // cannot be dragged and is skipped when orders are saved, but it can still be a
                // drop target, which moves a group to the end.
                if (MuscleGroups == null) MuscleGroups = new ObservableCollection<MuscleGroupItemViewModel>();

                MuscleGroups.Clear();
                foreach (var muscleGroup in muscleGroups)
                {
                    MuscleGroups.Add(new MuscleGroupItemViewModel(muscleGroup));
                }

                // Placeholder
                MuscleGroups.Add(new MuscleGroupItemViewModel());
            }
            catch(Exception exc)
            {
                if (!exc.HandleException(true)) throw;
            }
        }

        private async void ExecuteAddMuscleGroupCommand()
        {
            try
            {
                if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManageMuscleGroupsPage), 1000)) return;
                // Uses the parameterless constructor, whereas ShowMuscleGroup passes the selected
                // item's option.
                MuscleGroupPage.MuscleGroupViewModel viewModel = new MuscleGroupPage.MuscleGroupViewModel();
                await Navigation.Push(ViewFactory.CreatePage(viewModel));
            }
            catch(Exception exc)
            {
                if (!exc.HandleException(true)) throw;
            }
        }

        private async void ShowMuscleGroup(MuscleGroupItemViewModel muscleGroup)
        {
            MuscleGroupPage.MuscleGroupViewModel viewModel = new MuscleGroupPage.MuscleGroupViewModel(muscleGroup.MuscleGroup);
            await Navigation.Push(ViewFactory.CreatePage(viewModel));
        }

        void OnItemDragged(MuscleGroupItemViewModel item)
        {
            // Flags only the item passed in and clears the flag on every other item, so at most
            // one item is marked as dragged.
            MuscleGroups.ForEach(i => i.IsBeingDragged = item == i);
        }
        void OnItemDraggedOver(MuscleGroupItemViewModel item)
        {
            var itemBeingDragged = muscleGroups.FirstOrDefault(i => i.IsBeingDragged);
            // Only the hovered item is marked, and hovering over the dragged item itself marks
            // nothing.
            MuscleGroups.ForEach(i => i.IsBeingDraggedOver = item == i && item != itemBeingDragged);
        }
        void OnItemDragLeave(MuscleGroupItemViewModel item)
        {
            // Clears hover on all items, not only the one the pointer left.
            MuscleGroups.ForEach(i => i.IsBeingDraggedOver = false);
        }
        async Task OnItemDropped(MuscleGroupItemViewModel item)
        {
            var itemBeingDragged = MuscleGroups.First(i => i.IsBeingDragged);
            MuscleGroupItemViewModel itemOver = item;

            if (itemBeingDragged == null || itemOver == null || itemBeingDragged == itemOver)
                return;

            // Removing first shifts later indices down by one, so IndexOf then returns the
            // target's new position and the dragged item lands just before the target. Example: in
            // [A,B,C,D], dragging A onto C gives [B,C,D] with C at index 1, then [B,A,C,D];
            // dragging D onto B gives [A,D,B,C].
            MuscleGroups.Remove(itemBeingDragged);
            int index = MuscleGroups.IndexOf(itemOver);
            MuscleGroups.Insert(index, itemBeingDragged);

            itemBeingDragged.IsBeingDragged = false;
            itemOver.IsBeingDraggedOver = false;

            // Save order
            List<HHDMuscleGroupOption> muscleGroups = new List<HHDMuscleGroupOption>();
            // Orders start at 1 and count only real groups, so the placeholder takes no number and
            // the orders stay contiguous. Each option's DisplayOrder is changed in place, and all
            // options are saved in one SaveBunch call.
            int order = 0;
            for(int i = 0; i < MuscleGroups.Count; i++)
            {
                MuscleGroupItemViewModel muscleGroup = MuscleGroups[i];
                if (muscleGroup.MuscleGroup != null)
                {
                    order++;
                    var dbMuscleGroup = muscleGroup.MuscleGroup;
                    dbMuscleGroup.DisplayOrder = order;
                    muscleGroups.Add(dbMuscleGroup);
                }
            }
            HHDMuscleGroupOptionRepository.Instance.SaveBunch(muscleGroups);
        }

        #endregion
    }
}
