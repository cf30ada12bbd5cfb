using LorsaLio.Data;
using SQLite;


namespace HHDApp.Database.Models
{
    /// <summary>
    /// Database version setting
    /// </summary>
    public class DatabaseVersion : IDataModel
    {
        /// <summary>
        /// DatabaseVersion Table Id
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Database version
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Modified Time
        /// </summary>
        public int Modified { get; set; }
    }
}
