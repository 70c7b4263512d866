/*
 * Sets up an autocomplete field whose choices are the layout names of one site, read through the
 * injected layout service and sorted by title; each name serves as both the shown text and the
 * stored value.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Configs;
using System.Linq;

namespace Elvavex.WebModules.Editables.Editors
{
    public class LayoutSelect : ISimpleEditor
    {
        /// <summary>
        /// The site is read inside the lambda each time items are requested, so a change made after
        /// Init still affects later lookups.
        /// </summary>
        public string SiteName { get; set; } = "base";

        private IPersistableService<Layout> layoutService;
        public LayoutSelect(IPersistableService<Layout> layoutService)
        {
            this.layoutService = layoutService;
        }

        public void Init(EditableFieldInfo field)
        {
            field
                .WithEditor(EditFieldType.Autocomplete)
                .WithSelectItems((t, f, filter) =>
                {
                    // The filter argument is not applied here; every call returns the site's full
                    // layout list, re-sorted.
                    return (from it in layoutService.All(new Layout(new Sites.Site( SiteName), "*") { })
                            select new FieldSelectItem()
                            {
                                Title = it.Name,
                                Value = it.Name
                            }).OrderBy(it => it.Title);
                });
        }
    }
}
