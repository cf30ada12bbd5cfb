// Stand-in for the Xamarin.Forms.DataGrid package (not served here): a Grid with the sizes the
// project sets.
namespace Xamarin.Forms.DataGrid
{
    public class DataGrid : Grid
    {
        public double FontSize { get; set; }

        public int RowHeight { get; set; }

        public int HeaderHeight { get; set; }
    }

    public static class DataGridComponent
    {
        public static void Init()
        {
        }
    }
}
