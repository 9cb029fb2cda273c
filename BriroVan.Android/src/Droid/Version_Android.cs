using Android.App;
using Android.Content.PM;
using BriroVan.Interfaces;

namespace BriroVan.Droid
{
	/// <summary>
	/// The app's version as installed: versionName (versionCode) from the package manifest.
	/// </summary>
	public class Version_Android : IAppVersion
	{
		public string Description
		{
			get
			{
				var context = Application.Context;
				PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
				return $"{info.VersionName} ({info.LongVersionCode})";
			}
		}
	}
}
