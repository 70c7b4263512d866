using Elvavex.WebModules.Models;
using System.Collections.Generic;

namespace Elvavex.WebModules.Configs;

/// <summary>
/// Info o nastavení stavu
/// </summary>
public interface IStateConfig
{
    /// <summary>
    /// Název webu
    /// </summary>
    string SiteName { get; set; }

    /// <summary>
    /// Počáteční stav pro správu položek
    /// </summary>
    string InitialState { get; set; }

    /// <summary>
    /// Struktura stavů pro modul
    /// </summary>
    List<State> States { get; set; }
}
