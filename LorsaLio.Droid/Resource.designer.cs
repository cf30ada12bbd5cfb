#pragma warning disable 1591

namespace LorsaLio.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.0.0.73")]
	public partial class Resource {
		
		public partial class Id {
			
			// aapt resource value: 0x7f0a020d
			public static int snackbar_text = 2131362317;
			
			private Id() {
			}
		}
	}
}
#pragma warning restore 1591
