using LorsaLio.Data;
using SQLite;


namespace HHDApp.Database.Models
{
    /// <summary>
    /// App state that needs to persist when the app is closed
    /// </summary>
    public class LastAppState : IDataModel
    {
        /// <summary>
        /// LastAppState Table Id
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Last Used Muscle Group Id
        /// </summary>
        public int? LastUsedMuscleGroupId { get; set; }

        /// <summary>
        /// Last Used Setting Id
        /// </summary>
        public int? LastUsedSettingId { get; set; }

        /// <summary>
        /// Modified Time
        /// </summary>
        public int Modified { get; set; }
    }
}
