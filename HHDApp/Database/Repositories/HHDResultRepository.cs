/*
 * Removes test results together with the rows that depend on them. RemoveById opens a transaction
 * under the shared lock and passes a query for the result to RemoveCascade. RemoveCascade deletes
 * each result's time-force points, its muscle-group-used row and its setting-used row through
 * their repositories, and then deletes the result itself.
 */
using System.Collections.Generic;
using System.Linq;
using HHDApp.Database.Models;
using LorsaLio.Data;
using System;
using SQLite;

namespace HHDApp.Database.Repositories
{
    public class HHDResultRepository : DataRepositoryBase<HHDResult>
    {
        private static HHDResultRepository instance = null;

        public static HHDResultRepository Instance
        {
            get
            {
                return instance ?? (instance = new HHDResultRepository());
            }
        }

        public static void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// For each result, the dependent rows are deleted first and the result last. All deletes
        /// use the caller's connection, so they share one transaction.
        /// </summary>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<HHDResult> results)
        {
            foreach (var result in results)
            {
                var tableTimeForcePoints = dbConnection.Table<HHDTimeForcePoint>().Where(tfp => tfp.HHDResultId == result.Id);

                if (tableTimeForcePoints.Any())
                {
                    HHDTimeForcePointRepository.Instance.RemoveCascade(dbConnection, tableTimeForcePoints);
                }

                // Dependent rows are matched by the ids stored on the result, so only the single
                // muscle-group-used row and the single setting-used row it points to are removed.
                var tableMuscleGroupsUsed = dbConnection.Table<HHDMuscleGroupUsed>().Where(mgu => mgu.Id == result.HHDMuscleGroupUsedId);
                if (tableMuscleGroupsUsed.Any())
                {
                    HHDMuscleGroupUsedRepository.Instance.RemoveCascade(dbConnection, tableMuscleGroupsUsed);
                }

                var tableSettingsUsed = dbConnection.Table<HHDSettingUsed>().Where(su => su.Id == result.HHDSettingUsedId);

                if (tableSettingsUsed.Any())
                {
                    HHDSettingUsedRepository.Instance.RemoveCascade(dbConnection, tableSettingsUsed);
                }

                dbConnection.Delete(result);
            }

        }

        public void RemoveById(int id)
        {
            try
            {
                lock(DataHelpers.DatabaseLock)
                {
                    // Running inside a transaction means that a failure partway through leaves
                    // every row in place. An id with no matching result deletes nothing.
                    DataHelpers.Connection.RunInTransaction(() =>
                    {
                        var tableQuery = DataHelpers.Connection.Table<HHDResult>().Where(result => result.Id == id);

                        RemoveCascade(DataHelpers.Connection, tableQuery);
                    });
                }
            }
            catch (Exception e)
            {
                if (!DranoNex.ApplicationHelpersLocal.HandleException(e, true))
                {
                    throw;
                }
            }
        }
    }
}
