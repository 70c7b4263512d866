namespace Elvavex.WebModules.Configs;

/// <summary>
/// Typ zobrazení tree menu
/// </summary>
public enum TreeType
{
    /// <summary>
    /// Vždy zobrazuje celý menu
    /// </summary>
    Full,
    /// <summary>
    /// Rozbalovací menu
    /// </summary>
    Expand
}
