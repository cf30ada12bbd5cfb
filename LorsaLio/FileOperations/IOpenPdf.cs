/*
 * Opens a PDF by full path, with an optional app chooser.
 */
namespace LorsaLio.FileOperations
{
    public interface IOpenPdf
    {
        void OpenPdf(string fullPath, bool showChooser = false);
    }
}
