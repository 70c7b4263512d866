using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Services;

/// <summary>
/// Služba pro práci se stavy obsahu
/// </summary>
public interface IStateService: IKeyService<string>
{
    /// <summary>
    /// Vytvoření nového záznamu
    /// </summary>
    /// <param name="content">Obsah</param>
    /// <param name="stateConfig">Konfigurace stavu</param>
    /// <returns>Stav provedení operace</returns>
    Task<bool> SaveNew(ContentBase content, Configs.IStateConfig stateConfig);
    /// <summary>
    /// Odeslání e-mailů pro změnu stavu
    /// </summary>
    /// <param name="content">Obsah</param>
    /// <param name="state">Stav na který přecházím</param>
    /// <param name="siteName">Název webu</param>
    /// <returns>Stav provedení operace</returns>
    Task<bool> SendEmails(ContentBase content, State state, string siteName);
    /// <summary>
    /// Změna stavu
    /// </summary>
    /// <param name="content">Obsah</param>
    /// <param name="newState">Nový stav</param>
    /// <param name="siteName">Název webu</param>
    /// <param name="sendMails">Odeslat emaily</param>
    /// <param name="saveTarget">Uložit obsah po změně</param>
    /// <returns>Stav provedení operace</returns>
    Task<bool> ChangeState(ContentBase content, State newState, string siteName, bool sendMails, bool saveTarget);
}
