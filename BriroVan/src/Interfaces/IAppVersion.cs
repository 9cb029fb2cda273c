namespace BriroVan.Interfaces
{
    /// <summary>
    /// Versione dell'app come la descrive la piattaforma (App.Version).
    /// </summary>
    public interface IAppVersion
    {
        string Description { get; }
    }
}
