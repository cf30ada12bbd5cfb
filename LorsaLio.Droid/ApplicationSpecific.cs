using System;
using System.Collections.Generic;
using Android.App;
using System.Reflection;

namespace LorsaLio.Droid
{
    /// <summary>
    /// Process-wide settings held in static properties with public setters, so they have no values
    /// until startup code assigns them and every reader sees the last value set.
    /// </summary>
    public class ApplicationSpecific
    {
        public static string AppName { get; set; }
        public static Assembly ExecutingAssembly { get; set; }
        public static Activity MainActivity { get; set; }
        /// <summary>
        /// A Type rather than an instance, used to look up raw resources by reflection.
        /// </summary>
        public static Type RawResourceType { get; set; }

        /// <summary>
        /// Nullable, so null is a third state besides true and false.
        /// </summary>
        public static bool? PlaceDatabaseInExternalStorage { get; set; }



        /// <summary>
        /// Name of String in both application string resources and in database strings
        /// </summary>
        public static string DatabaseNameBase { get; set; }

        public static string DatabaseNameExtension { get; set; }

        /// <summary>
        /// For versions that use the manual asset for help, this is the
        /// current manual name
        /// </summary>
        public static string CurrentManualName { get; set; }

        /// <summary>
        /// For versions that use the manual asset for help, 
        /// these are the names of the older manuals
        /// </summary>
        public static List<string> OldManualNames { get; set; }

        /// <summary>
        /// string to append to package name when setting up FileProviderAttribute.
        /// If Kotlin is installed, this needs to be .Native
        /// </summary>
        public static string FileProviderSuffix { get; set; }
    }
}
