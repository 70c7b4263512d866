namespace Elvavex.WebModules.Configs;

/// <summary>
/// Umístění titulku u obrázku
/// </summary>
public enum ImageCaptionPosition
{
    /// <summary>
    /// Nezobrazovat titulek
    /// </summary>
    None,
    /// <summary>
    /// Zobrazit titulek před obrázkem
    /// </summary>
    Before,
    /// <summary>
    /// Zobrazit titulek po obrázku
    /// </summary>
    After
}
