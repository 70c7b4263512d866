/*
 * Lookup source that offers component content names from ComponentContentService as plain strings,
 * with an empty string first. The string itself is used as the list text, the selected text and
 * the stored value.
 */
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Services;
using Elvavex.WebModules.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Editables.Options
{
    public class ContentComponentLookupOptions : LookupOptions
    {
        private ComponentContentService service;

        public ContentComponentLookupOptions(ComponentContentService service) 
        {
            this.service = service;
        }
        public override Task<IEnumerable> GetData(string search)
        {
            // Union puts the empty entry first and drops duplicate names. Matching is a
            // case-insensitive substring test on the trimmed search, so " Foot" matches "footer";
            // a null, empty or blank search keeps every name.
            return Task.FromResult((IEnumerable)new string[] { "" }.Union(service.GetAllContentNames().Where(it => string.IsNullOrEmpty(search) || it.ToLower().Contains(search.ToLower().Trim()))));
        }

        public override string GetLookupText(object item)
        {
            return (string)item;
        }

        public override Task<string> GetSelectedText(object selectedValue)
        {
            return Task.FromResult((string)selectedValue);
        }

        public override string GetValue(object item)
        {
            return (string)item;
        }
    }
}
