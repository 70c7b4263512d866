using System.ComponentModel;

namespace Elvavex.WebModules.Models;

/// <summary>
/// Typ parametru
/// </summary>
public enum ParameterType
{
    /// <summary>
    /// Výběr z daného seznamu hodnot
    /// </summary>
    [Description("Výběr z hodnot")]
    Selection = 10,
    /// <summary>
    /// Vstup je číselná hodnota
    /// </summary>
    [Description("Číselná hodnota")]
    Number = 20
}
