/*
 * Sets up an autocomplete field listing the pages of one site from the page manager, sorted by
 * page Name, which is what the user sees.
 */
using Elvavex.Contents;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using System.Linq;

namespace Elvavex.WebModules.Editables.Editors
{
    public class PageSelect : ISimpleEditor
    {
        public string SiteName { get; set; } = "base";

        IPageManager pageManager;
        public PageSelect(IPageManager pageManager)
        {
            this.pageManager = pageManager;
        }

        public void Init(EditableFieldInfo field)
        {
            field
                .WithEditor(EditFieldType.Autocomplete)
                .WithSelectItems((t, f, filter) =>
                {
                    return (from it in pageManager.AllPages(new Sites.Site(SiteName))
                            select new FieldSelectItem()
                            {
                                // The shown text is the short Name but the saved value is
                                // FullName, so the stored value can differ from what the list
                                // displays.
                                Title = it.Name,
                                Value = it.FullName,
                            }).OrderBy(it => it.Title);
                });
        }
    }
}
