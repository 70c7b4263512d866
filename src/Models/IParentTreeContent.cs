namespace Elvavex.WebModules.Models;

/// <summary>
/// Obsah s definicí kategorie, lze použít pouze pro obsah založený na <see cref="Elvavex.Contents.ContentBase"/>
/// </summary>
public interface IParentTreeContent
{
    /// <summary>
    /// UUID kategorie
    /// </summary>
    string TreeUUID { get; set; }
}
