// Stand-in for Syncfusion.SfPopupLayout.XForms.Android (SfPopupLayoutRenderer.Init): the popup
// layout stand-in is a plain Xamarin.Forms view that the phone shows like any other, so the
// renderer has nothing to prepare.
namespace Syncfusion.XForms.Android.PopupLayout
{
	public static class SfPopupLayoutRenderer
	{
		public static void Init() { }
	}
}
