/*
 * Reads the time-force samples of one test result, and deletes samples when a result is removed
 * together with its related rows.
 */
using System.Collections.Generic;
using System.Linq;
using HHDApp.Database.Models;
using LorsaLio.Data;
using SQLite;

namespace HHDApp.Database.Repositories
{
    public class HHDTimeForcePointRepository : DataRepositoryBase<HHDTimeForcePoint>
    {
        private static HHDTimeForcePointRepository instance = null;

        public static HHDTimeForcePointRepository Instance
        {
            get
            {
                return instance ?? (instance = new HHDTimeForcePointRepository());
            }
        }

        public static void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Filters the GetAll result by the result's Id and sorts by ElapsedTimeSeconds in
        /// ascending order, so the samples come back in the order they were recorded.
        /// </summary>
        public IEnumerable<HHDTimeForcePoint> GetAllForResult(HHDResult result)
        {
            return Instance.GetAll().Where(res => res.HHDResultId == result.Id).OrderBy(item => item.ElapsedTimeSeconds);
        }

        /// <summary>
        /// Uses the caller's connection so these deletes join its transaction.
        /// </summary>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<HHDTimeForcePoint> timeForcePoints)
        {
            //There are no additional actions to cascade
            foreach (var timeForcePoint in timeForcePoints)
            {
                dbConnection.Delete(timeForcePoint);
            }
        }
    }
}
