/*
 * Holds the main Android activity statically so platform code can reach it.
 */
namespace ElroRia
{
    public class DroidAppSpecific
    {
        public static Android.App.Activity MainActivity { get; set; }
        public DroidAppSpecific()
        {

        }
    }
}
