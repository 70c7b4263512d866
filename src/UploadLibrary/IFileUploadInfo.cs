namespace Elvavex.WebModules.UploadLibrary.Interfaces;

/// <summary>
/// Nahraný soubor
/// </summary>
public interface IFileUploadInfo
{
    /// <summary>
    /// Název souboru včetně přípony
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Zapíše obsah souboru do proudu
    /// </summary>
    Task WriteToStreamAsync(Stream stream);
}
