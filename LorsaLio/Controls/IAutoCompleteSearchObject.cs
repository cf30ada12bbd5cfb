/*
 * Gives objects the text an auto-complete search matches against.
 */
namespace LorsaLio.Controls
{
    public interface IAutoCompleteSearchObject
    {
        string StringToSearchBy();
    }
}
