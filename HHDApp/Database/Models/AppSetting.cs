using LorsaLio.Data;
using SQLite;


namespace HHDApp.Database.Models
{
    /// <summary>
    /// App setting
    /// </summary>
    public class AppSetting : IDataModel
    {
        /// <summary>
        /// AppSetting Table Id
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Forced force units
        /// </summary>
        public string ForceUnits { get; set; }

        /// <summary>
        /// Use legacy download
        /// </summary>
        public int UseLegacyDownload { get; set; }

        /// <summary>
        /// Enable hardware specific settings
        /// </summary>
        public int EnableHardwareSpecificSettings { get; set; }

        /// <summary>
        /// Modified Time
        /// </summary>
        public int Modified { get; set; }
    }
}
