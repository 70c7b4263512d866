namespace Elvavex.WebModules.Models;

/// <summary>
/// Rozhraní pro obsah kde se definuje aktuální stav
/// </summary>
public interface IStateContent
{
    /// <summary>
    /// Stav
    /// </summary>
    string State { get; set; }
}
