using System.Globalization;
using BriroVan.Resx;

namespace BriroVan.Interfaces
{
    /// <summary>
    /// Legge i testi dalla tabella Resx/AppResources.resx nella lingua del sistema; la piattaforma
    /// dice quale con GetSystemLanguage.
    /// </summary>
    public class LocalizedBase : ILocalized
    {
        /// <summary>
        /// A name such as "it-IT" or "en_US"; the table falls back to its Italian texts.
        /// </summary>
        public virtual string GetSystemLanguage()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        public string GetString(string key)
        {
            CultureInfo culture;
            try
            {
                culture = new CultureInfo(GetSystemLanguage().Replace('_', '-'));
            }
            catch (CultureNotFoundException)
            {
                culture = CultureInfo.InvariantCulture;
            }
            return AppResources.ResourceManager.GetString(key, culture);
        }
    }
}
