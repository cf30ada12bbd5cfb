using LorsaLio.Data;
using SQLite;

namespace HHDApp.Database.Models
{
    /// <summary>
    /// StoredDevice class, represents a device that has been connected to,
    /// as written to/read from the database.
    /// </summary>
    public class StoredDevice : IDataModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string DeviceType { get; set; }

        /// <summary>
        /// Together with DeviceSerialNumber, this is what UpdateStoredDevice matches on; DeviceType
        /// is not part of the match.
        /// </summary>
        public string DeviceAddress { get; set; }

        public string DeviceSerialNumber { get; set; }

        /// <summary>
        /// Modified Time, number of seconds since 1970
        /// </summary>
        public int Modified { get; set; }
    }
}
