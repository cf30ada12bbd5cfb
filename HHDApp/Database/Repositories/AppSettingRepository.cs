/*
 * Keeps the app's single settings row, Id 1, and mirrors its values in properties on a cached
 * instance. Instance builds the repository lazily, and the constructor loads the row when the
 * table exists. CreateTable seeds a default row, and writes made through
 * SaveAndUpdateGlobalVariables refresh the mirrored properties.
 */
using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;
using LorsaLio.Data;
using System;
using System.Linq;

namespace HHDApp.Database.Repositories
{
    public class AppSettingRepository : DataRepositoryBase<AppSetting>
    {
        private static AppSettingRepository instance = null;
        private const int SettingRowId = 1;

        public AppSettingRepository()
        {
            // If the table has not been created yet, the properties keep their defaults until
            // CreateTable seeds the row.
            if(DataHelpers.TableExists(DataHelpers.Connection, typeof(AppSetting).Name))
            {
                SetGlobalVariables(RetrieveSetting());
            }
        }

        public static AppSettingRepository Instance
        {
            get
            {
                return instance ?? (instance = new AppSettingRepository());
            }
        }

        public static void ResetInstance()
        {
            instance = null;
        }

        public ForceUnitsEnum ForceUnits { get; private set; }
        public bool UseLegacyDownload { get; private set; }
        public bool EnableHardwareSpecificSettings { get; private set; }

        public override void CreateTable()
        {
            base.CreateTable();

            try
            {
                lock(DataHelpers.DatabaseLock)
                {
                    // Seeding happens only when the table is empty, so calling CreateTable again
                    // leaves existing settings intact. The default row uses pounds, with legacy
                    // download and hardware-specific settings turned off.
                    if (!DataHelpers.Connection.Table<AppSetting>().Any())
                    {
                        var initialSetting = new AppSetting
                        {
                            Id = SettingRowId,
                            ForceUnits = ForceUnitsEnumHelper.GetDatabaseStringForForceUnits(ForceUnitsEnum.Pounds),
                            UseLegacyDownload = DataHelpers.IntForBool(false),
                            EnableHardwareSpecificSettings = DataHelpers.IntForBool(false),
                            Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
                        };

                        DataHelpers.Connection.Insert(initialSetting);
                        SetGlobalVariables(initialSetting);
                    }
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

        /// <summary>
        /// Reads the stored row, changes only its force units and saves it, so the other settings
        /// keep their stored values.
        /// </summary>
        public void UpdateForceUnits(ForceUnitsEnum forceUnits)
        {
            var setting = RetrieveSetting();
            setting.ForceUnits = ForceUnitsEnumHelper.GetDatabaseStringForForceUnits(forceUnits);

            SaveAndUpdateGlobalVariables(setting);
        }

        /// <summary>
        /// Saving through the base Save alone would leave the mirrored properties stale; this
        /// method keeps the row and the properties in step.
        /// </summary>
        public void SaveAndUpdateGlobalVariables(AppSetting appSetting)
        {
            base.Save(appSetting);

            SetGlobalVariables(appSetting);
        }

        public AppSetting RetrieveSetting()
        {
            return GetById(SettingRowId);
        }

        private void SetGlobalVariables(AppSetting appSetting)
        {
            // Booleans are stored as integers and the force units as a database string, so each
            // value is converted back here.
            ForceUnits = ForceUnitsEnumHelper.GetForceUnitsForDatabaseString(appSetting.ForceUnits);
            UseLegacyDownload = DataHelpers.BoolForInt(appSetting.UseLegacyDownload);
            EnableHardwareSpecificSettings = DataHelpers.BoolForInt(appSetting.EnableHardwareSpecificSettings);
        }
    }
}
