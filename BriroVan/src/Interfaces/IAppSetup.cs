namespace BriroVan.Interfaces
{
    /// <summary>
    /// Preparazione della piattaforma all'avvio: database locale e suo percorso.
    /// </summary>
    public interface IAppSetup
    {
        void SetupDB();

        string GetLocalFilePath();
    }
}
