/*
 * Lookup source for choosing a category from a repository's ViewTree rows. Each call opens its own
 * short-lived database context. GetData narrows rows by an optional query hook, folder, excluded
 * UUIDs and search text, then returns them sorted by title path. Items are ViewTree rows whose
 * UUID is stored and whose TitlePath is shown, and GetSelectedText looks the path up again for a
 * stored UUID.
 */
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Models;
using Elvavex.Contents;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Editables
{
    public class TreeLookupOptions : LookupOptions
    {       
        /// <summary>
        /// Lets callers add their own conditions; it runs before the built-in filters below.
        /// </summary>
        public Func<IQueryable<ViewTree>, IQueryable<ViewTree>> OnQuery { get; set; }       

        /// <summary>
        /// UUIDs left out of the list; null or empty excludes nothing.
        /// </summary>
        public string[] DisabledUUIDs { get; set; }

        public string FolderName { get; set; }

        public override Task<IEnumerable> GetData(string search)
        {
            using (var ctx = RepositoryDbContext.Create(RepositoryName))
            {
                IQueryable<ViewTree> q = ctx.Set<ViewTree>();
                // The hook gets the raw set, so its conditions combine with the root-row, folder
                // and search filters that follow.
                if (OnQuery != null) q = OnQuery(q);

                // ViewTree holds one row per category and ancestor; the ParentTreeUUID of a row is
                // the parent of its RootUUID, so the row whose root has no parent carries the full
                // path, and each category keeps just that one.
                q = q.Where(it => it.ParentTreeUUID == null || it.ParentTreeUUID == "");

                // A null or empty folder name keeps rows from every folder.
                if (!string.IsNullOrEmpty(FolderName))
                    q = q.Where(it => it.FolderName == FolderName);

                if (DisabledUUIDs?.Any() == true)
                {
                    var disabled = DisabledUUIDs;
                    q = q.Where(it => !disabled.Contains(it.UUID));
                }

                if (!string.IsNullOrWhiteSpace(search))
                {
                    // The search is trimmed, lowercased and matched as a substring of the
                    // lowercased TitlePath. A path containing "Shoes" matches " shoes", and rows
                    // with no path never match a non-blank search.
                    var s = search.Trim().ToLower();
                    q = q.Where(it => it.TitlePath != null && it.TitlePath.ToLower().Contains(s));
                }

                // ToList runs the query while the context is still open, so the result does not
                // depend on the context after it is disposed.
                return Task.FromResult((IEnumerable)q.OrderBy(it => it.TitlePath).ToList());
            }
        }

        public override string GetLookupText(object item)
        {
            return ((ViewTree)item).TitlePath;
        }

        public override Task<string> GetSelectedText(object selectedValue)
        {
            string uuid = (string)selectedValue;
            // A null or empty value returns empty text without opening a database context.
            if (string.IsNullOrEmpty(uuid)) return Task.FromResult("");

            using (var ctx = RepositoryDbContext.Create(RepositoryName))
            {
                // A UUID with no matching row also gives empty text rather than null.
                return Task.FromResult(ctx.Set<ViewTree>().Where(it => it.UUID == uuid).Select(it => it.TitlePath).FirstOrDefault() ?? "");
            }
        }

        public override string GetValue(object item)
        {
            return ((ViewTree)item).UUID;
        }
    }
}
