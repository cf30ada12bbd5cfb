/*
 * Stores the schema version as a single row with Id 1. CreateTable seeds that row with version 1
 * when the table is empty, RetrieveVersion reads it, and UpdateVersion overwrites the number and
 * sets a fresh Modified timestamp. AppDatabaseHelper uses the stored number to decide which
 * upgrade steps to run.
 */
using HHDApp.Database.Models;
using HHDApp.DranoNex;
using LorsaLio.Data;
using System;
using System.Linq;

namespace HHDApp.Database.Repositories
{
    public class DatabaseVersionRepository : DataRepositoryBase<DatabaseVersion>
    {
        private static DatabaseVersionRepository instance = null;
        private const int VersionRowId = 1;

        public static DatabaseVersionRepository Instance
        {
            get
            {
                return instance ?? (instance = new DatabaseVersionRepository());
            }
        }

        public static void ResetInstance()
        {
            instance = null;
        }

        public override async void CreateTable()
        {
            base.CreateTable();

            try
            {
                var db = await DataHelpers.ConnectionAsync();

                lock(DataHelpers.DatabaseLock)
                {
                    // Only an empty table is seeded, so a repeated call keeps the existing
                    // version.
                    if (!db.Table<DatabaseVersion>().Any())
                    {
                        var initialVersion = new DatabaseVersion
                        {
                            Id = VersionRowId,
                            Version = 1,
                            Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
                        };

                        db.Insert(initialVersion);
                    }
                }
            }
            catch (Exception e)
            {
                if (!ApplicationHelpersLocal.HandleException(e, true))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Example: UpdateVersion(5) reads row 1, sets Version to 5 and Modified to the current
        /// time, and saves that same row.
        /// </summary>
        public void UpdateVersion(int newVersionNumber)
        {
            var version = RetrieveVersion();
            version.Version = newVersionNumber;
            version.Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now);

            Save(version);
        }

        public DatabaseVersion RetrieveVersion()
        {
            return GetById(VersionRowId);
        }
    }
}
