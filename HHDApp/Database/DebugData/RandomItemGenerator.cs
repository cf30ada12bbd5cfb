using LorsaLio.Data;
using System;

namespace HHDApp.Database.DebugData
{
    /// <summary>
    /// Random values for mock data and simulated trials.
    /// </summary>
    public static class RandomItemGenerator
    {
        private static readonly string[] FirstNames = { "Anna", "Ben", "Clara", "David", "Emma", "Frank", "Grace", "Henry" };
        private static readonly string[] LastNames = { "Adams", "Baker", "Clark", "Davis", "Evans", "Fisher", "Green", "Hill" };

        public static Random Generator { get; } = new Random();

        /// <summary>
        /// The current time as a Unix timestamp.
        /// </summary>
        public static int CurTime => DataHelpers.ConvertToUnixTimestamp(DateTime.Now);

        /// <summary>
        /// A random first name on each read.
        /// </summary>
        public static string FirstName => FirstNames[Generator.Next(FirstNames.Length)];

        /// <summary>
        /// A random last name on each read.
        /// </summary>
        public static string LastName => LastNames[Generator.Next(LastNames.Length)];
    }
}
