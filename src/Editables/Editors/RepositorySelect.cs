/*
 * Sets up an autocomplete field offering every repository returned by the injected service. Each
 * option is stored by its Name and listed alphabetically by its display text.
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
    public class RepositorySelect : ISimpleEditor
    {
        IPersistableService<Repository> service;

        public RepositorySelect(IPersistableService<Repository> service)
        {
            this.service = service;           
        }

        public void Init(EditableFieldInfo field)
        {
            field
                .WithEditor(EditFieldType.Autocomplete)
                .WithSelectItems((t, f, filter) =>
                {
                    return (from it in service.All(new Repository("*"))
                            select new FieldSelectItem()
                            {
                                // If DisplayName is null or empty, the plain Name is shown;
                                // otherwise, for example, DisplayName "Shop" and Name "shop1" give
                                // "Shop (shop1)".
                                Title = string.IsNullOrEmpty(it.DisplayName) ? it.Name : it.DisplayName + " (" + it.Name + ")",
                                Value = it.Name
                            }).OrderBy(it => it.Title);
                });
        }
    }
}
