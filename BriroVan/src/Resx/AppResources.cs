using System.Resources;

namespace BriroVan.Resx
{
    /// <summary>
    /// La tabella dei testi dell'app (AppResources.resx, risorsa incorporata).
    /// </summary>
    public static class AppResources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("BriroVan.Resx.AppResources", typeof(AppResources).Assembly);
    }
}
