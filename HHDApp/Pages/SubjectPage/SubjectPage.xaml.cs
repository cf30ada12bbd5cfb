/*
 * Code-behind that only loads the XAML layout of the subject page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HHDApp.Pages.SubjectPage
{
	public partial class SubjectPage : NoNavigationContentPageHandleBackPress
	{
		public SubjectPage ()
		{
			InitializeComponent ();
		}
	}
}
