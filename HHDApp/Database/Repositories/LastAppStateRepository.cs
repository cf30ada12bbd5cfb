using HHDApp.Database.Models;
using HHDApp.DranoNex;
using LorsaLio.Data;
using System;
using System.Linq;


namespace HHDApp.Database.Repositories
{
    /// <summary>
    /// Class for CRUD operations on LastAppState
    /// </summary>
    public class LastAppStateRepository : DataRepositoryBase<LastAppState>
    {
        /// <summary>
        /// the app state is stored in Row 1 of this table
        /// </summary>
        private const int AppStateRowId = 1;

        private static LastAppStateRepository instance;

        /// <summary>
        /// Created on first access. After ResetInstance, the next access builds a new instance that
        /// reads the stored state again.
        /// </summary>
        public static LastAppStateRepository Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LastAppStateRepository();
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the last used muscle group id.
        /// </summary>
        /// <value>null if the muscle group Id is null</value>
        public int? LastUsedMuscleGroupId { get; private set; }

        /// <summary>
        /// Gets or sets the last used setting Id
        /// </summary>
        /// <value>null if the setting Id is null</value>
        public int? LastUsedSettingId { get; private set; }

        /// <summary>
        /// Before the table exists, both ids stay null until CreateTable inserts the row and sets
        /// them.
        /// </summary>
        public LastAppStateRepository()
        {
            // Only read the stored state when the table already exists
            if (DataHelpers.TableExists(DataHelpers.Connection, typeof(LastAppState).Name))
            {
                SetGlobalVariables(RetrieveLastAppState());
            }
        }

        /// <summary>
        /// Resets the instance.
        /// </summary>
        public static void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        public override void CreateTable()
        {
            base.CreateTable();

            lock (DataHelpers.DatabaseLock)
            {
                // The row is inserted only into an empty table, so calling CreateTable again keeps
                // the stored ids. A new row starts with no muscle group and setting id 1.
                if (DataHelpers.Connection.Table<LastAppState>().Any() == false)
                {
                    var newState = new LastAppState()
                    {
                        Id = AppStateRowId,
                        LastUsedMuscleGroupId = null,
                        LastUsedSettingId = 1,
                        Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now),
                    };
                    DataHelpers.Connection.Insert(newState);

                    // Keeps the cached properties in step with the row just inserted.
                    SetGlobalVariables(newState);
                }
            }
        }

        /// <summary>
        /// Updates the ids for the given muscle group and setting.
        /// </summary>
        /// <param name="muscleGroupId">Used Muscle Group id</param>
        /// <param name="settingId">setting id</param>
        public void UpdateLastUsedItems(int muscleGroupId, int settingId)
        {
            // Reads the stored row first so that only the two ids change and the other columns are
            // written back as read.
            LastAppState lastAppState = this.RetrieveLastAppState();

            lastAppState.LastUsedMuscleGroupId = muscleGroupId;
            lastAppState.LastUsedSettingId = settingId;
            this.SaveAndUpdateGlobalVariables(lastAppState);
        }

        /// <summary>
        /// Saves the app state that is modified
        /// </summary>
        /// <param name="lastAppState"></param>
        private void SaveAndUpdateGlobalVariables(LastAppState lastAppState)
        {
            // The row is saved before the cache is updated, so if Save throws, the properties keep
            // their old values.
            Save(lastAppState);
            SetGlobalVariables(lastAppState);
        }

        /// <summary>
        /// Retrieves the LastAppState from the data source.
        /// </summary>
        /// <returns>The LastAppState to retrieve</returns>
        private LastAppState RetrieveLastAppState()
        {
            LastAppState lastAppState;
            lock (DataHelpers.DatabaseLock)
            {
                lastAppState = GetById(AppStateRowId);
            }
            return lastAppState;
        }

        /// <summary>
        /// Sets member variables to the values in the provided app state
        /// </summary>
        /// <param name="lastAppState">The app state to set the global variables to</param>
        private void SetGlobalVariables(LastAppState lastAppState)
        {
            this.LastUsedMuscleGroupId = lastAppState.LastUsedMuscleGroupId;
            this.LastUsedSettingId = lastAppState.LastUsedSettingId;
        }
    }
}
