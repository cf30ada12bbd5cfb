using LorsaLio.Data;
using SQLite;

namespace HHDApp.Database.Models
{
    /// <summary>
    /// HHDResult class, represents a single Handheld result as written to/read from the database.
    /// </summary>
    public class HHDResult : IDataModel
    {
        /// <summary>
        /// Gets or sets the HHDResult Id. 
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the Subject Id. 
        /// </summary>
        public int? SubjectId { get; set; }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Id of the used muscle group copy that holds the name and instructions in force for this
        /// result.
        /// </summary>
        public int HHDMuscleGroupUsedId { get; set; }

        /// <summary>
        /// Id of the option that copy came from, kept alongside the copy's own Id.
        /// </summary>
        public int HHDMuscleGroupOptionId { get; set; }

        /// <summary>
        /// Id of the used setting copy that holds the values this test ran with.
        /// </summary>
        public int HHDSettingUsedId { get; set; }

        /// <summary>
        /// Id of the setting option that copy came from.
        /// </summary>
        public int HHDSettingOptionId { get; set; }

        /// <summary>
        /// Gets or sets the Average Force Pounds.
        /// </summary>
        public double AverageForcePounds { get; set; }

        /// <summary>
        /// Gets or sets the Peak Force Pounds.
        /// </summary>
        public double PeakForcePounds { get; set; }

        /// <summary>
        /// Gets or sets the Peak Force Time.
        /// </summary>
        public double PeakForceTime { get; set; }

        /// <summary>
        /// Gets or sets the Duration in seconds
        /// </summary>
        public double DurationSeconds { get; set; }

        /// <summary>
        /// Gets or sets the End Force in pounds
        /// </summary>
        public double EndForcePounds { get; set; }

        /// <summary>
        /// Gets or sets the Percent Decrease Peak To End.
        /// </summary>
        public double PercentDecreasePeakToEnd { get; set; }

        /// <summary>
        /// Gets or sets the Average Force Pounds for the time period from the peak force to the end.
        /// </summary>
        public double AverageForcePoundsPeakToEnd { get; set; }

        /// <summary>
        /// Gets or sets the Modified time of the record.
        /// </summary>
        public int Modified { get; set; }

        /// <summary>
        /// Gets the result string
        /// </summary>
        [Ignore]
        public string ResultString
        {
            // Despite its name, this is the Modified time (seconds since 1970) as text, formatted
            // by the default DateTime.ToString.
            get { return DataHelpers.ConvertFromUnixTimestamp(Modified).ToString(); }
        }

    }
}
