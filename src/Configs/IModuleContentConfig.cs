using Elvavex.Config;
using Elvavex.Persistency;

namespace Elvavex.WebModules.Configs;

/// <summary>
/// Rozhraní pro konfigurace modulů obsahující stránkovací kody
/// </summary>
public interface IModuleContentConfig: IModuleConfig, ISitePersistable
{
    /// <summary>
    /// Repozitář pro přístup k obsahu
    /// </summary>
    string RepositoryName { get; set; }
    /// <summary>
    /// Složka pro práci z dokumenty
    /// </summary>
    string FolderName { get; set; }
    /// <summary>
    /// Zapíná/vypíná zobrazování detailu položky
    /// </summary>
    bool HasDetail { get; set; }
    /// <summary>
    /// Řetězec pro tvorbu detailu stránky, <see cref="string.Format(string,object)"/>
    /// </summary>
    string DetailUrlFormat { get; set; }

    /// <summary>
    /// Šířka zmenčeného obrázu
    /// </summary>
    int PreviewWidth { get; set; }
    /// <summary>
    /// Výška zmenčeného obrázku
    /// </summary>
    int PreviewHeight { get; set; }
    /// <summary>
    /// Používat lightbox
    /// </summary>
    bool Lightbox { get; set; }
    /// <summary>
    /// Šířka obrázku v detailu
    /// </summary>
    int LightboxWidth { get; set; }
    /// <summary>
    /// Výška obrázku v detailu
    /// </summary>
    int LightboxHeight { get; set; }
    /// <summary>
    /// Velikost stránky
    /// </summary>
    int PageSize { get; set; }
    /// <summary>
    /// Způsob stránkování
    /// </summary>
    PaggingType PaggingType { get; set; }
    /// <summary>
    /// Paramentr stránkování v URL. Pokud je prázdný, nebude používán.
    /// </summary>
    string PageParamName { get; set; }
    /// <summary>
    /// Počet dat celkem
    /// </summary>
    int DataCount { get; set; }
    /// <summary>
    /// Seznam pravidel pro výběr a třídění dat
    /// </summary>
    ListOrderConfigItems Orders { get; set; }
    /// <summary>
    /// Skryje blok na webu
    /// </summary>
    bool HideOnEmpty { get; set; }
}
