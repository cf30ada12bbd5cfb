/*
 * Reads muscle group options in their display order and builds the list shown in the muscle group
 * picker.
 */
using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;
using LorsaLio.Data;
using System.Collections.ObjectModel;
using System.Linq;

namespace HHDApp.Database.Repositories
{
    public class HHDMuscleGroupOptionRepository : DataRepositoryBase<HHDMuscleGroupOption>
    {
        private static HHDMuscleGroupOptionRepository instance = null;

        public static HHDMuscleGroupOptionRepository Instance
        {
            get
            {
                return instance ?? (instance = new HHDMuscleGroupOptionRepository());
            }
        }

        public static void ResetInstance()
        {
            instance = null;
        }

        public IOrderedEnumerable<HHDMuscleGroupOption> GetAllInDisplayOrder()
        {
            return Instance.GetAll().OrderBy(item => item.DisplayOrder);
        }

        /// <summary>
        /// The first entry is a placeholder with no option, which DataTables treats as no muscle
        /// group filter. The stored options follow, sorted by DisplayOrder. With no stored options,
        /// the list holds only the placeholder.
        /// </summary>
        public ObservableCollection<MuscleGroupPickerItem> GetPickerItems()
        {
            var allItems = Instance.GetAllInDisplayOrder();

            var results = new ObservableCollection<MuscleGroupPickerItem>();
            //Add in the placeholder
            results.Add(new MuscleGroupPickerItem(true, null));

            //Then get all the items and display them
            foreach (var item in allItems)
            {
                results.Add(new MuscleGroupPickerItem(false, item));
            }

            return results;
        }
    }
}
