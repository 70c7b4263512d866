using System.ComponentModel;

namespace Elvavex.WebModules.Models;

/// <summary>
/// Typ filtrování parametrů
/// </summary>
public enum ParameterFiltrationType
{
    /// <summary>
    /// Nepoužívá se pro filtorvání
    /// </summary>
    [Description("Nefiltrovat")]
    NoFilter = 10,
    /// <summary>
    /// Zobrazuje se jako zaškrtávátka
    /// </summary>
    [Description("Zaškrtávátka")]
    Checkboxes = 20,
    /// <summary>
    /// Zobrazuje se jako barvy v kruzích
    /// </summary>
    [Description("Barvy")]
    Colours = 30
}
