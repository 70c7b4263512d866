namespace Elvavex.WebModules.Configs;

/// <summary>
/// Info o konfiguraci pro nastavení stormu v category tree
/// </summary>
public interface IParentTreeConfig
{
    /// <summary>
    /// Název konfiguračního souboru stromu
    /// </summary>
    string TreeConfig { get; set; }

    /// <summary>
    /// Umožnit vybrat hlavní strom jako kategorii
    /// </summary>
    bool AllowRoot { get; set; }

    /// <summary>
    /// Zapíná/vypíná menu se seznamem uzlů stormu
    /// </summary>
    bool ShowCascade { get; set; }

    /// <summary>
    /// Klíč kterým se identifikuje seznam hodnot v seznamu
    /// </summary>
    string MultiCategoryKey { get; set; }

    /// <summary>
    /// Nadřazený modul ve tvaru "konfigurace|..."
    /// </summary>
    string WithParent { get; set; }

    /// <summary>
    /// Maximální úroveň zanoření, null bez omezení
    /// </summary>
    int? MaximumLevel { get; set; }
}
