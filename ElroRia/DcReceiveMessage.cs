/*
 * Handler shape for messages a device sends, tagged with their connection key.
 */
namespace ElroRia
{
    public delegate void DcReceiveMessage(object sender, DevComPassthroughMessage e);
}
