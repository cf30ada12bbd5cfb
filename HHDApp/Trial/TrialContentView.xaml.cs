/*
 * Code-behind that only loads this view's XAML, which is parsed at run time, not compiled.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HHDApp.Trial
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class TrialContentView : ContentView
    {
        public TrialContentView()
        {
            InitializeComponent();
        }
    }
}
