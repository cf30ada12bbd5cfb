using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using LorsaLio.Data;
using System.Collections.Generic;
using System.Linq;


namespace HHDApp.Database.DebugData
{
    /// <summary>
    /// Handles the management of mock data that can be generated for testing purposes.
    /// </summary>
    public static class DebugData
    {
        /// <summary>
        /// Entry point for populating the database with mock data; currently creates nothing.
        /// </summary>
        public static void CreateDummyData()
        {

        }
    }

    /// <summary>
    /// Defines the base properties shared by all debug items.
    /// </summary>
    public abstract class DebugItemBase
    {
        /// <summary>
        /// Gets or sets the model used to hold information about this data item.
        /// </summary>
        public IDataModel DataModel { get; protected set; }
    }

    /// <summary>
    /// Defines the properties of a muscle group option used for testing purposes.
    /// </summary>
    public class MuscleGroupOptionDebugItem : DebugItemBase
    {
        /// <summary>
        /// Mocks the properties of a muscle group option.
        /// </summary>
        private MuscleGroupOptionDebugItem(string name, int displayOrder)
        {
            // Every mock option gets the same fixed instruction text; only the name and the
            // display order differ between items.
            DataModel = new HHDMuscleGroupOption
            {
                Name = name,
                Instructions = "Do Something.",
                DisplayOrder = displayOrder,
                Modified = RandomItemGenerator.CurTime
            };
        }

        /// <summary>
        /// Creates mock data for muscle group options.
        /// </summary>
        /// <returns>A list of any created muscle group options.</returns>
        public static List<HHDMuscleGroupOption> GenerateMuscleGroupOptions()
        {
            var names = new List<string>();
            names.Add("Shoulder abduction");
            names.Add("Hip abduction");
            names.Add("Elbow flexion");
            names.Add("Neck flexion");
            names.Add("Hip extension");
            names.Add("Wrist extension");

            // Display orders start at 1 and follow the order the names were added, so the six
            // names get 1 through 6.
            var debugItemList = new List<MuscleGroupOptionDebugItem>();
            var displayOrder = 1;
            foreach (var name in names)
            {
                var item = new MuscleGroupOptionDebugItem(name, displayOrder);
                debugItemList.Add(item);
                displayOrder++;
            }

            // This cast holds because the private constructor only ever stores an
            // HHDMuscleGroupOption in DataModel.
            var muscleTestOptions =
                debugItemList.Select(muscleGroupOption => (HHDMuscleGroupOption)muscleGroupOption.DataModel)
                    .ToList();
            // All options are saved in one batch, and the returned list holds the same objects
            // that were passed to SaveBunch.
            HHDMuscleGroupOptionRepository.Instance.SaveBunch(muscleTestOptions);

            return muscleTestOptions;
        }
    }

    /// <summary>
    /// Defines the properties of a used muscle group for testing purposes.
    /// </summary>
    public class MuscleGroupUsedDebugItem : DebugItemBase
    {
        /// <summary>
        /// Mocks the properties of a used muscle group.
        /// </summary>
        private MuscleGroupUsedDebugItem(HHDMuscleGroupOption muscleGroupOption)
        {
            // The option's Id is copied as the link, so an option that has not been saved yet
            // gives a link of 0.
            DataModel = HHDMuscleGroupUsed.CreateUsedForOption(muscleGroupOption);
        }

        /// <summary>
        /// Creates and saves a mock used muscle group.
        /// </summary>
        /// <returns>The result of saving the used muscle group.</returns>
        public static int GenerateMuscleGroupUsed(HHDMuscleGroupOption muscleGroupOption)
        {
            var muscleTest = new MuscleGroupUsedDebugItem(muscleGroupOption);
            // This cast holds because the constructor stores the result of CreateUsedForOption;
            // the return value is whatever Save returns.
            return HHDMuscleGroupUsedRepository.Instance.Save((HHDMuscleGroupUsed)muscleTest.DataModel);
        }
    }
}
