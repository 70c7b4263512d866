using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Models;
using Elvavex.Contents;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Editables
{
    /// <summary>
    /// Lookup over ViewTree rows; the stored value is the row's UUID and the shown text is its
    /// TitlePath.
    /// </summary>
    public class TreeLookupOptions : LookupOptions
    {       
        public Func<IQueryable<ViewTree>, IQueryable<ViewTree>> OnQuery { get; set; }       

        public string[] DisabledUUIDs { get; set; }

        public override string GetLookupText(object item)
        {
            return ((ViewTree)item).TitlePath;
        }

        public override Task<string> GetSelectedText(object selectedValue)
        {
            string uuid = (string)selectedValue;
            // A null or empty UUID means nothing is selected, so no database context is opened and
            // the text is empty.
            if (string.IsNullOrEmpty(uuid)) return Task.FromResult("");

            using (var ctx = RepositoryDbContext.Create(RepositoryName))
            {
                // An unknown UUID falls back to an empty string, so a deleted category shows a
                // blank selection rather than failing.
                return Task.FromResult(ctx.Set<ViewTree>().Where(it => it.UUID == uuid).Select(it => it.TitlePath).FirstOrDefault() ?? "");
            }
        }

        public override string GetValue(object item)
        {
            return ((ViewTree)item).UUID;
        }
    }
}
