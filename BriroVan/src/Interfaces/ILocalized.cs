namespace BriroVan.Interfaces
{
    /// <summary>
    /// Testi tradotti dell'app, ottenuti con DependencyService.Resolve&lt;ILocalized&gt;().
    /// </summary>
    public interface ILocalized
    {
        string GetString(string key);
    }
}
