#pragma warning disable 1591

namespace ElroRia
{
	public partial class Resource
	{
		
		public partial class Styleable
		{
			
			/// <summary>
			/// Private constructor stops instantiation of this static-only group.
			/// </summary>
			private Styleable()
			{
			}
		}
		
		public partial class Xml
		{
			
			// aapt resource value: 0x7f0e0000
			public static int image_share_filepaths = 2131755008;
			
			// aapt resource value: 0x7f0e0001
			public static int standalone_badge = 2131755009;
			
			// aapt resource value: 0x7f0e0002
			public static int standalone_badge_gravity_bottom_end = 2131755010;
			
			// aapt resource value: 0x7f0e0003
			public static int standalone_badge_gravity_bottom_start = 2131755011;
			
			// aapt resource value: 0x7f0e0004
			public static int standalone_badge_gravity_top_start = 2131755012;
			
			// aapt resource value: 0x7f0e0005
			public static int standalone_badge_offset = 2131755013;
			
			// aapt resource value: 0x7f0e0006
			public static int xamarin_essentials_fileprovider_file_paths = 2131755014;
			
			static Xml()
			{
				// Runs before any Xml field is first read, so ids baked in at build time can be
				// replaced with the values assigned when the app's resources are finally merged.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// Private constructor keeps this holder of static ids from being instantiated.
			/// </summary>
			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
