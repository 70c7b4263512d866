namespace Elvavex.WebModules.Configs;

/// <summary>
/// Typ tagování článků
/// </summary>
public enum ArticleTagging
{
    /// <summary>
    /// Bez podpory pro tagování
    /// </summary>
    None,
    /// <summary>
    /// Pouze předdefinované tagy
    /// </summary>
    Predefined,
    /// <summary>
    /// Povoleno uživatelské tagování
    /// </summary>
    User
}
