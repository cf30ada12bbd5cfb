using LorsaLio.Data;
using SQLite;
using System;

namespace HHDApp.Database.Models
{
    /// <summary>
    /// HHDMuscleGroup Base (Abstract) class, common properties of muscle group options
    /// and used muscle groups.
    /// </summary>
    public abstract class HHDMuscleGroupBase : IDataModel
    {
        /// <summary>
        /// The database assigns the Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }
        public string Instructions { get; set; }

        /// <summary>
        /// Modified Time, number of seconds since 1970
        /// </summary>
        public int Modified { get; set; }
    }

    /// <summary>
    /// HHDMuscleGroups class, represents a HHDMuscleGroups as written to/read from the database.
    /// </summary>
    public class HHDMuscleGroupOption : HHDMuscleGroupBase
    {
        /// <summary>
        /// Display Order, used for sorting the muscle test selection
        /// </summary>
        public int DisplayOrder { get; set; }
    }

    /// <summary>
    /// HHDMuscleGroups class, represents a HHDMuscleGroups as written to/read from the database.
    /// </summary>
    public class HHDMuscleGroupUsed : HHDMuscleGroupBase
    {
        /// <summary>
        /// Id of the option this used group was copied from.
        /// </summary>
        public int HHDMuscleGroupOptionId { get; set; }

        /// <summary>
        /// Copies the name and instructions instead of referring to them, so later edits to the
        /// option leave this row unchanged. DisplayOrder is not copied, and a null option throws
        /// here.
        /// </summary>
        public static HHDMuscleGroupUsed CreateUsedForOption(HHDMuscleGroupOption option)
        {
            var groupUsed = new HHDMuscleGroupUsed
            {
                HHDMuscleGroupOptionId = option.Id,
                Name = option.Name,
                Instructions = option.Instructions,
                Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
            };
            return groupUsed;
        }
    }
}
