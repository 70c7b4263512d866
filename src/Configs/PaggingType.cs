namespace Elvavex.WebModules.Configs;

/// <summary>
/// Typy srtánkování
/// </summary>
public enum PaggingType
{
    /// <summary>
    /// Bez stránkování
    /// </summary>
    None,
    /// <summary>
    /// Zobrazuje odkazy na stáky
    /// </summary>
    Pages,
    /// <summary>
    /// Zobraení odkazu pro příchozí několik dat
    /// </summary>
    LoadMore,
    /// <summary>
    /// Zobraení odkazu pro příchozí několik dat s podporou stránkování
    /// </summary>
    LoadMoreWithPages,
    /// <summary>
    /// Automatické načítání dat při scrollu
    /// </summary>
    AutoLoad
}
