namespace Elvavex.WebModules.Components;

/// <summary>
/// Tlačítka pro editaci položek
/// </summary>
[Flags]
public enum ItemEditButtons
{
    /// <summary>
    /// Tlačítko pro úpravu položky
    /// </summary>
    Edit = 1,
    /// <summary>
    /// Tlačítko pro smazání položky
    /// </summary>
    Delete = 2,
    /// <summary>
    /// Tlačítko pro publikování položky
    /// </summary>
    Publish = 4,
    /// <summary>
    /// Tlačítko pro zrušení publikování položky
    /// </summary>
    Unpublish = 8
}
