#pragma warning disable 1591
// The Android resource ids of Resources/ (the layouts Tabbar and Toolbar), written by hand in the
// shape that Xamarin.Android's resource designer gives, since no Android build runs here.

[assembly: global::Android.Runtime.ResourceDesignerAttribute("BriroVan.Droid.Resource", IsApplication=true)]

namespace BriroVan.Droid
{
	public partial class Resource
	{
		public partial class Id
		{
			// aapt resource value: 0x7F080001
			public const int sliding_tabs = 2131230721;

			// aapt resource value: 0x7F080002
			public const int toolbar = 2131230722;
		}

		public partial class Layout
		{
			// aapt resource value: 0x7F0B0001
			public const int Tabbar = 2131427329;

			// aapt resource value: 0x7F0B0002
			public const int Toolbar = 2131427330;
		}
	}
}
#pragma warning restore 1591
