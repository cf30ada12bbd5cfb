namespace ElroRia
{
    /// <summary>
    /// A device's firmware version; versions are compared by MicroId, then Year, Month and Day.
    /// </summary>
    public class VersionInformation
    {
        public int MicroId { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
    }
}
