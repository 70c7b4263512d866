/*
 * Builds the content query for a configured module from the context's TContent set. It narrows by
 * folder and optionally by a parent subtree, then applies the ordering, visibility and caller
 * filter. The returned IQueryable has not been executed yet, so ctx must remain usable until the
 * caller enumerates it.
 */
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using System;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Contents;
using System.Linq.Expressions;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Services;

/// <summary>
/// Used For Article, Gallery, Movie, ...
/// </summary>
public class ConfigModuleDataService
{
    private ModuleManager moduleManager;

    public ConfigModuleDataService(ModuleManager moduleManager)
    {
        this.moduleManager = moduleManager;
    }

    /// <summary>
    /// Step order: customizeSet, then the config's folder, then the parent-tree restriction, then sorting, then visibility,
    /// then the caller filter. The caller filter runs last, so it sees the sorted, visible set.
    /// </summary>
    public virtual async Task<IQueryable<TContent>> GetData<TContent, TConfig>(
        TConfig Config,
        RepositoryDbContext ctx,
        Func<RepositoryDbContext, IQueryable<TContent>, bool, IQueryable<TContent>>? customizeSet = null,
        string? parentUUID = null,
        Func<RepositoryDbContext, IQueryable<TContent>, IQueryable<TContent>>? filter = null,
        bool? filterVisibility = true,
        Func<RepositoryDbContext, IQueryable<TContent>, Task<IQueryable<TContent>>>? dataSort = null)
        where TContent : ContentBase
        where TConfig : IModuleContentConfig
    {
        var set = ctx.Set<TContent>() as IQueryable<TContent>;
        if (customizeSet != null)
            set = customizeSet(ctx, set, false);
        // A module reads only the content of its own folder.
        var folderName = Config.FolderName;
        // An empty folder name leaves the set spanning all folders.
        if (!string.IsNullOrEmpty(folderName))
            set = set.Where(it => it.FolderName == folderName);

        switch (Config)
        {
            case IParentTreeConfig parentTree:
                if (!string.IsNullOrEmpty(parentTree.WithParent))
                {
                    // WithParent needs at least two '|'-separated parts, and only the first part
                    // is used, as the parent config name. With a single part, or with no
                    // parentUUID, no tree restriction is applied.
                    var arr = parentTree.WithParent?.Split('|');
                    if (arr != null && arr.Length > 1 && parentUUID != null)
                    {
                        string? parentPath = null;

                        // The restriction applies only after SetParentContentUUID has recorded a
                        // parent content for that config name. The parent config must also be a
                        // tree config itself.
                        var parentContentUUID = moduleManager!.GetParentContentUUID(arr[0]);
                        if (!string.IsNullOrEmpty(parentContentUUID))
                        {
                            var moduleConfig = moduleManager.GetModuleTargetConfig(arr[0], Config?.SiteName ?? ((ISitePersistableWithParent)Config!).Site!.Name, Config!.ModuleKey!);
                            if (moduleConfig != null && moduleConfig is IParentTreeConfig)
                            {
                                // Items are kept when their ParentPath starts with "|" plus
                                // parentUUID. For example, parentUUID "abc" matches a ParentPath
                                // of "|abc|x". MaximumLevel, when set, also caps their Level.
                                parentPath = "|" + parentUUID;

                                if (!string.IsNullOrEmpty(parentPath))
                                {
                                    set = set?.Where(ctx, it => it.ParentPath != null && it.ParentPath.StartsWith(parentPath) && (parentTree.MaximumLevel == null || it.Level <= parentTree.MaximumLevel));
                                }
                            }
                        }
                    }
                }
                break;
        }

        IQueryable<TContent> result = set;
        // A dataSort delegate replaces the config's Orders entirely. With neither, the set is left
        // unordered.
        if (dataSort != null)
            result = await dataSort(ctx, set);
        else
        if (Config.Orders != null && Config.Orders.Any())
            result = ModelHelper.SetOrderModifier(typeof(TContent), set, Config.Orders, null);

        if (filterVisibility != null && filterVisibility.Value)
            result = result.Where(ctx, it => it.Visible);

        if (filter != null)
            result = filter(ctx, result);

        return result;
    }
}
