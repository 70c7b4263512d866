/*
 * Edits the set of tree categories attached to a content item and persists each change through
 * TreeService as it happens. Initialization reads MultiCategoryOptions, loads the categories
 * already attached to the target content, and configures a field control that wraps RenderEditor.
 * RenderEditor offers the unselected categories in a dropdown and lists the selected ones with
 * remove buttons. Both lists are dictionaries mapping a tree node to its path label joined with "
 * / ", and entries are matched by UUID rather than by instance.
 */
using Elvavex.Contents;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Editables.Options;


namespace Elvavex.WebModules.Components.Editors;

public class MultiCategoryEditor : EditableContentComponentBase {
    /// <summary>
    /// This is the full category list, loaded on the first getCategories call and then cached;
    /// addCategory looks entries up here, so it depends on RenderEditor having run first.
    /// </summary>
    private Dictionary<Models.Tree, String>? categories = null;
    /// <summary>
    /// These are the categories attached to parentContent, kept in step with the service calls in
    /// addCategory and removeCategory.
    /// </summary>
    private Dictionary<Models.Tree, String>? selectedCategories = null;

    [Inject] TreeService treeService { get; set; } = default!;

    private MultiCategoryOptions options = default!;
    private ContentBase parentContent = default!;
    private IEditableFieldControl fieldControl = default!;
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // fieldControl is assigned only at the end of OnInitializedAsync, after base is awaited,
        // so any earlier render outputs nothing.
        if(fieldControl != null) {
            __builder.AddContent(0, fieldControl.RenderField(() => RenderEditor()));
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // options must be read first, since its TreeConfig and CategoryKey drive both category
        // queries.
        options = GetControlParam<ControlParam<MultiCategoryOptions>>().Param;
        parentContent = EditableContext.GetTarget<ContentBase>()!;
        // Passing parentContent limits the query to categories already attached to it, whereas
        // getCategories passes null to get the full set.
        selectedCategories = treeService.GetMultiCategories(options.TreeConfig, parentContent, options.CategoryKey, " / ");

        fieldControl = Environment.GetService<IEditableFieldControl>()!;
        fieldControl.Field = Field;
        fieldControl.Editable = Editable;
        fieldControl.EditableContext = EditableContext;

        await InvokeAsync(StateHasChanged);
    }

    private Dictionary<Models.Tree, String> getCategories() {
        // Selected categories are filtered out by UUID; for example, with A, B and C loaded and B
        // selected, the dropdown offers A and C.
        if(categories == null) categories = treeService.GetMultiCategories(options.TreeConfig, null, options.CategoryKey, " / ");
        return categories
            .Where(it => !selectedCategories!.Any(s => s.Key.UUID == it.Key.UUID))
            .ToDictionary(it => it.Key, it => it.Value);
    }

    private void addCategory(ChangeEventArgs e) {
        // The placeholder option's empty value matches no UUID, so FirstOrDefault yields a default
        // pair with a null Key and nothing is added.
        var tree = (categories!.FirstOrDefault(it => it.Key.UUID == (String)e.Value!));
        if(tree.Key != null) {
            treeService.AddMulticategory(parentContent, options.CategoryKey, new [] { tree.Key });
            // The guard keeps Dictionary.Add from throwing when the category is already present
            // locally.
            if(!selectedCategories!.Any(it => it.Key.UUID == tree.Key.UUID)) selectedCategories!.Add(tree.Key, tree.Value);
        }
        StateHasChanged();
    }

    private void removeCategory(Models.Tree category) {
        treeService.RemoveMulticategory(parentContent, options.CategoryKey, new [] { category });
        // The local key is looked up by UUID because the passed instance may not be the same
        // object used as the dictionary key.
        selectedCategories!.Remove(selectedCategories!.FirstOrDefault(it => it.Key.UUID == category.UUID).Key);
        StateHasChanged();
    }

    public RenderFragment RenderEditor() {
        var cats = getCategories();

        return (RenderTreeBuilder __builder2) => {
            __builder2.OpenElement(1, "div");
            __builder2.AddAttribute(2, "class", "custom-control custom-multicategory");
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "add-category");
            __builder2.OpenElement(5, "select");
            __builder2.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, addCategory));
            // The id embeds the number of offered categories, so it changes whenever a category is
            // added or removed.
            __builder2.AddAttribute(7, "id", "mcsel_" + cats.Count().ToString());
            __builder2.OpenElement(8, "option");
            __builder2.AddAttribute(9, "selected");
            __builder2.AddAttribute(10, "value");
            __builder2.AddMarkupContent(11, "přidat kategorii");
            __builder2.CloseElement();
            // Options are ordered by their path label, after the empty placeholder.
            foreach(var category in cats.OrderBy(it => it.Value))
            {
                __builder2.OpenElement(12, "option");
                __builder2.AddAttribute(13, "value", category.Key.UUID);
                __builder2.AddContent(14, category.Value);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(15, "\r\n\r\n            ");

            __builder2.OpenElement(16, "div");
            __builder2.AddAttribute(17, "class", "list-categories");
            foreach(var category in selectedCategories!.OrderBy(it => it.Value)) {
                __builder2.OpenElement(18, "div");
                __builder2.AddAttribute(19, "class", "category-item");
                __builder2.OpenElement(20, "span");
                __builder2.AddContent(21, category.Value);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(22, "\r\n                        ");
                __builder2.OpenElement(23, "button");
                __builder2.AddAttribute(24, "class", "remove-multicategory btn btn-sm");
                // Each button's lambda captures its own loop category, so a click removes that
                // entry.
                __builder2.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => { removeCategory(category.Key); }));
                __builder2.OpenElement(26, "i");
                __builder2.AddAttribute(27, "class", IconPrefix + " " + IconPrefix + "-trash");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
        };
    }

}
