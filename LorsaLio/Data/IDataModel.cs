/*
 * Gives stored data models an integer identifier that can be read and set.
 */
namespace LorsaLio.Data
{
    public interface IDataModel
    {
        int Id { get; set; }
    }
}
