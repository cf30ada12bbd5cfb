/*
 * Brings the app's SQLite database up to the current schema at startup and tears it down on
 * request. CreateDatabaseIfNeeded checks for the version table: if it is absent, it creates that
 * table and then every other table; otherwise it reads the stored version number and enters a
 * chain of step methods at the next version. Each step applies its own changes and then calls the
 * next, so entering at any point runs every later step through to the last one, which records
 * version 5. The steps share the static databaseNewlyCreated flag so that a freshly built database
 * skips the ALTER TABLE changes.
 */
using System;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using HHDApp.Pages.SettingPage;
using LorsaLio.Data;

namespace HHDApp.Database
{
    public class AppDatabaseHelper
    {
        /// <summary>
        /// Only CreateVersionOneAndAfterTables sets this. It stays false when an existing database
        /// is upgraded, which lets the later steps apply their column additions.
        /// </summary>
        private static bool databaseNewlyCreated = false;

        public static async System.Threading.Tasks.Task CreateDatabaseIfNeeded()
        {
            try
            {
                // Whether the DatabaseVersion table exists decides between building a new database
                // and upgrading an existing one.
                if (!DataHelpers.TableExists(await DataHelpers.ConnectionAsync(), typeof(Database.Models.DatabaseVersion).Name))
                {
                    DatabaseVersionRepository.Instance.CreateTable();
                    CreateVersionOneAndAfterTables();
                }
                else
                {
                    var dbVersion = DatabaseVersionRepository.Instance.RetrieveVersion();

                    // Example: a stored version of 2 enters at step three, runs the version 3 and
                    // version 4 column additions, creates the password table and stores 5. A
                    // stored 5, or any other value without a case, falls through and changes
                    // nothing.
                    switch (dbVersion.Version)
                    {
                        case 1:
                            CreateVersionTwoAndAfterTables();
                            break;
                        case 2:
                            CreateVersionThreeAndAfterTables();
                            break;
                        case 3:
                            CreateVersionFourAndAfterTables();
                            break;
                        case 4:
                            CreateVersionFiveAndAfterTables();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions that the shared handler reports as handled are swallowed; all others
                // are rethrown with their original stack.
                if(!ApplicationHelpersLocal.HandleException(e, true))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// After the database is removed, each listed repository's cached instance is cleared so
        /// that the next Instance access builds a new object rather than reusing one that holds
        /// values from the deleted data.
        /// </summary>
        public static void DeleteDatabase()
        {
            DataHelpers.DeleteDatabase();
            AppSettingRepository.ResetInstance();
            PasswordSettingRepository.ResetInstance();
            SubjectRepository.ResetInstance();
            HHDResultRepository.ResetInstance();
            HHDTimeForcePointRepository.ResetInstance();
            HHDMuscleGroupOptionRepository.ResetInstance();
            HHDMuscleGroupUsedRepository.ResetInstance();
            HHDSettingOptionRepository.ResetInstance();
            HHDSettingUsedRepository.ResetInstance();
            StoredDeviceRepository.ResetInstance();
            LastAppStateRepository.ResetInstance();
        }

        /// <summary>
        /// Builds the tables for a new database and seeds the settings. It then marks the database
        /// as new before running the remaining steps, so those steps skip their ALTER statements on
        /// tables that were just created.
        /// </summary>
        private static void CreateVersionOneAndAfterTables()
        {
            //Add all V1 tables
            AppSettingRepository.Instance.CreateTable();
            SubjectRepository.Instance.CreateTable();
            HHDResultRepository.Instance.CreateTable();
            HHDTimeForcePointRepository.Instance.CreateTable();
            HHDMuscleGroupOptionRepository.Instance.CreateTable();
            HHDMuscleGroupUsedRepository.Instance.CreateTable();
            HHDSettingOptionRepository.Instance.CreateTable();
            HHDSettingUsedRepository.Instance.CreateTable();
            StoredDeviceRepository.Instance.CreateTable();
            LastAppStateRepository.Instance.CreateTable();

            SettingViewModel.InitializeSettingsTable();

            databaseNewlyCreated = true;

            CreateVersionTwoAndAfterTables();
        }

        /// <summary>
        /// Version 2 adds UsesDynamometerButtons to both setting tables. An ALTER that adds a
        /// column the table already has would fail, which is why a new database skips this step.
        /// </summary>
        private static void CreateVersionTwoAndAfterTables()
        {
            //Only alter the tables if the database existed before
            if (!databaseNewlyCreated)
            {
                //Version 2 changes
                DataHelpers.Connection.Execute("ALTER TABLE HHDSettingOption ADD UsesDynamometerButtons INTEGER");
                DataHelpers.Connection.Execute("ALTER TABLE HHDSettingUsed ADD UsesDynamometerButtons INTEGER");
            }

            CreateVersionThreeAndAfterTables();
        }

        private static void CreateVersionThreeAndAfterTables()
        {
            //Only alter the tables if the database existed before
            if (!databaseNewlyCreated)
            {
                //Version 3 changes
                DataHelpers.Connection.Execute("ALTER TABLE HHDMuscleGroupOption ADD DisplayOrder INTEGER");
                DataHelpers.Connection.Execute("ALTER TABLE HHDResult ADD Description TEXT");
            }

            CreateVersionFourAndAfterTables();
        }

        private static void CreateVersionFourAndAfterTables()
        {
            //Only alter the tables if the database existed before
            if (!databaseNewlyCreated)
            {
                //Version 4 changes
                DataHelpers.Connection.Execute("ALTER TABLE AppSetting Add EnableHardwareSpecificSettings INTEGER");
                DataHelpers.Connection.Execute("ALTER TABLE HHDSettingOption ADD DisplayOne TEXT");
                DataHelpers.Connection.Execute("ALTER TABLE HHDSettingOption ADD DisplayTwo TEXT");
                DataHelpers.Connection.Execute("ALTER TABLE HHDSettingOption ADD DisplayThree TEXT");
                DataHelpers.Connection.Execute("ALTER TABLE HHDSettingOption ADD ButtonOrientation TEXT");
                DataHelpers.Connection.Execute("ALTER TABLE HHDSettingOption ADD SoundEnabled INTEGER");
                DataHelpers.Connection.Execute("ALTER TABLE HHDSettingOption ADD PeakOnly INTEGER");
                DataHelpers.Connection.Execute("ALTER TABLE HHDSettingOption ADD ArrowFunction TEXT");
            }

            CreateVersionFiveAndAfterTables();
        }

        /// <summary>
        /// Runs on every path, new or upgraded. It creates the password setting table and writes 5
        /// as the stored version, and that stored value is what keeps a later start from running
        /// the earlier steps again.
        /// </summary>
        private static void CreateVersionFiveAndAfterTables()
        {
            PasswordSettingRepository.Instance.CreateTable();

            DatabaseVersionRepository.Instance.UpdateVersion(5);
        }
    }
}
