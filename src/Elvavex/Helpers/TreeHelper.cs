using Elvavex.Contents;
using Elvavex.Web.Extensions;
using Elvavex.Web.Models;
using Elvavex.WebModules.Editables;
using Elvavex.WebModules.Models;

namespace Elvavex.Helpers;

/// <summary>
/// Funkce pro práci se stromy
/// </summary>
public static class TreeHelper
{
    /// <summary>
    /// Nastavuje vyhledávče ve stromech
    /// </summary>
    /// <param name="field">Info o poli</param>
    /// <param name="context">Kontext editoru</param>
    /// <param name="initOptions">Inicializace možností</param>
    /// <returns>Info o poli</returns>
    public static EditableFieldInfo WithTreeLookupEditor(this EditableFieldInfo field, EditableContext context, Action<TreeLookupOptions>? initOptions = null)
    {
        // The cast throws if the edited target is not a content item. The repository always
        // defaults to the target's own repository.
        var target = (ContentBase)context.Target;
        var opts = new TreeLookupOptions()
        {
            RepositoryName = target.Repository
        };

        if (target is Tree tree)

        {
            // Only the parent field of a tree is limited. The tree itself and all of its
            // descendants are disabled, so a node cannot become its own ancestor and form a cycle.
            if (field.Name == "ParentTreeUUID")
            {
                var currentTree = context.GetTarget<Tree>();

                opts.FolderName = currentTree?.FolderName;
                // This expects a tree target here and fails on null.
                var disabled = currentTree!.GetAllSlaves().Select(it => it.UUID).ToList();
                disabled.Add(currentTree.UUID);
                opts.DisabledUUIDs = disabled.ToArray();
            }
        }
        
        // The caller's callback runs last, so it can override the defaults set above, including
        // the disabled UUIDs.
        initOptions?.Invoke(opts);

        return field.WithLookupEditor(() => opts);
    }
}
