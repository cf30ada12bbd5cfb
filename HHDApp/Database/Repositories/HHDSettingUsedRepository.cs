/*
 * Deletes the setting rows recorded with a test, as one step in removing a result together with
 * its related rows.
 */
using System.Collections.Generic;
using HHDApp.Database.Models;
using LorsaLio.Data;
using SQLite;

namespace HHDApp.Database.Repositories
{
    public class HHDSettingUsedRepository : DataRepositoryBase<HHDSettingUsed>
    {
        private static HHDSettingUsedRepository instance = null;

        public static HHDSettingUsedRepository Instance
        {
            get
            {
                return instance ?? (instance = new HHDSettingUsedRepository());
            }
        }

        public static void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Uses the caller's connection so these deletes share the transaction opened by
        /// HHDResultRepository.RemoveById.
        /// </summary>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<HHDSettingUsed> settingsUsed)
        {
            //There are no additional actions to cascade because this is the
            //last of the "used" objects
            foreach (var settingUsed in settingsUsed)
            {
                dbConnection.Delete(settingUsed);
            }
        }
    }
}
