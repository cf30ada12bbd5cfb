/*
 * Deletes the muscle group rows recorded with a test, as one step in removing a result together
 * with its related rows.
 */
using System.Collections.Generic;
using HHDApp.Database.Models;
using LorsaLio.Data;
using SQLite;

namespace HHDApp.Database.Repositories
{
    public class HHDMuscleGroupUsedRepository : DataRepositoryBase<HHDMuscleGroupUsed>
    {
        private static HHDMuscleGroupUsedRepository instance = null;

        public static HHDMuscleGroupUsedRepository Instance
        {
            get
            {
                return instance ?? (instance = new HHDMuscleGroupUsedRepository());
            }
        }

        public static void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Deletes through the connection it is given rather than its own, so the deletes join the
        /// caller's open transaction and are rolled back with it.
        /// </summary>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<HHDMuscleGroupUsed> muscleGroupsUsed)
        {
            //There are no additional actions to cascade because this is the
            //last of the "used" objects
            foreach (var muscleGroupUsed in muscleGroupsUsed)
            {
                dbConnection.Delete(muscleGroupUsed);
            }
        }
    }
}
