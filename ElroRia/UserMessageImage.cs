/*
 * Names the image a UserMessage carries in its Image property.
 */
namespace ElroRia
{
    public enum UserMessageImage
    {
        None,
        Warning,
        Connected,
        Disconnected
    }
}
