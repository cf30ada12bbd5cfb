using LorsaLio.Data;
using SQLite;

namespace HHDApp.Database.Models
{
    /// <summary>
    /// TimeForcePoint class, represents a single TimeForcePoint as written to/read from the database.
    /// </summary>
    public class HHDTimeForcePoint : IDataModel
    {
        /// <summary>
        /// Gets or sets the TimeForcePoint Id. 
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the HHDResult Id. 
        /// </summary>
        public int HHDResultId { get; set; }

        /// <summary>
        /// Gets or sets the elapsed time in seconds
        /// </summary>
        public double ElapsedTimeSeconds { get; set; }

        /// <summary>
        /// Gets or sets the Force in Pounds
        /// </summary>
        public double ForcePounds { get; set; }
    }
}
