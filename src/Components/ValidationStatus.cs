namespace Elvavex.WebModules.Components;

/// <summary>
/// Stav validace
/// </summary>
public enum ValidationStatus
{
    /// <summary>
    /// Bez stavu
    /// </summary>
    None,
    /// <summary>
    /// Ok
    /// </summary>
    Success,
    /// <summary>
    /// Chyba
    /// </summary>
    Error
}
