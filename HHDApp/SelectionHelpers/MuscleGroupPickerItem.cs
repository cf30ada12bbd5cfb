/*
 * A muscle-group picker entry that is either the "Show All" placeholder or wraps one
 * HHDMuscleGroupOption. Equality and hashing follow the same placeholder-or-group split, so picker
 * selections can be matched.
 */
using LorsaLio.Controls;

using HHDApp.Database.Models;

namespace HHDApp.SelectionHelpers
{
    public class MuscleGroupPickerItem : PickerItemBase
    {
        public MuscleGroupPickerItem(bool isShowAll, HHDMuscleGroupOption muscleGroup = null) : base(isShowAll) { MuscleGroup = muscleGroup; }

        public HHDMuscleGroupOption MuscleGroup { get; }

        public override string ToString()
        {
            if (IsListPlaceholder)
            {
                return "Show All";
            }
            else
            {
                return MuscleGroup.Name;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is MuscleGroupPickerItem item)
            {
                // When this item is the placeholder, it equals only another placeholder.
                if (IsListPlaceholder)
                {
                    return item.IsListPlaceholder;
                }
                
                return MuscleGroup == item.MuscleGroup;
            }

            return false;
        }

        /// <summary>
        /// All placeholders share -1. Other items hash by the group's Id.
        /// </summary>
        public override int GetHashCode() => IsListPlaceholder ? -1 : MuscleGroup.Id;
    }
}
