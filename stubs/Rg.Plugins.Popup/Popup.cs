// Stand-in for the Rg.Plugins.Popup package (not served here): the Android back key reaches the
// top popup first.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// With a popup open: the popup may keep the back key for itself, else it is closed; true
        /// either way. Without a popup: false, the key is the caller's.
        /// </summary>
        public static bool SendBackPressed()
        {
            var stack = Services.PopupNavigation.Instance.PopupStack;
            if (stack.Count == 0)
                return false;

            var top = stack[stack.Count - 1];
            if (!top.SendBackButtonPressed())
                Services.PopupNavigation.Instance.RemovePageAsync(top);
            return true;
        }
    }
}
