/*
 * Reports the device's current locale to the shared localization base class and is registered with
 * the Xamarin.Forms dependency service.
 */
using Android.Content;
using Xamarin.Forms;
using BriroVan.Droid;
using BriroVan.Interfaces;

[assembly:Dependency(typeof(Localization))]
namespace BriroVan.Droid
{
	public class Localization : LocalizedBase
	{
		static Localization _localization;

		public Localization()
		{
		}

		public static Localization GetLocalization
		{
			get
			{
				// One instance is created on first access and reused after that.
				if (_localization == null)
				{
					_localization = new Localization();
				}

				return _localization;
			}
		}

		public override string GetSystemLanguage()
		{
			// Java's Locale.toString joins language and country with an underscore, for example
			// en_US.
			var language = Android.App.Application.Context.Resources.Configuration.Locale.ToString();
			return language;
		}
	}
}
