/*
 * Reads test setting options ordered by Id, both as a plain observable list and as picker items.
 */
using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;
using LorsaLio.Data;
using System.Collections.ObjectModel;
using System.Linq;

namespace HHDApp.Database.Repositories
{
    public class HHDSettingOptionRepository : DataRepositoryBase<HHDSettingOption>
    {
        private static HHDSettingOptionRepository instance = null;

        public static HHDSettingOptionRepository Instance
        {
            get
            {
                return instance ?? (instance = new HHDSettingOptionRepository());
            }
        }

        public static void ResetInstance()
        {
            instance = null;
        }

        public ObservableCollection<HHDSettingOption> GetObservableCollection()
        {
            return new ObservableCollection<HHDSettingOption>(Instance.GetAll().OrderBy(item => item.Id));
        }

        /// <summary>
        /// Follows the same shape as the muscle group picker. A placeholder with no setting comes
        /// first, meaning no setting filter in DataTables, followed by every stored option in Id
        /// order.
        /// </summary>
        public ObservableCollection<TestSettingPickerItem> GetPickerItems()
        {
            var allItems = Instance.GetAll().OrderBy(item => item.Id);

            var results = new ObservableCollection<TestSettingPickerItem>();

            //Add in the placeholder
            results.Add(new TestSettingPickerItem(true, null));

            //Then get all the items and display them
            foreach (var item in allItems)
            {
                results.Add(new TestSettingPickerItem(false, item));
            }

            return results;
        }
    }
}
