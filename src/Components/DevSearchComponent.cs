/*
 * Renders a search box with a text input, a submit button and, when an autocomplete config key
 * resolves to a config, a debounced suggestion list. Typing only stores the term; each non-Enter
 * key release restarts a 500 ms one-shot timer whose handler runs the search and re-renders, while
 * Enter or the button navigates to the results URL. The timer callback and the UI share searchTerm
 * and results, so the render reads results once into a local. toggleSearchClass flips a mobile CSS
 * class, and Dispose releases the timer.
 */
using Elvavex.Web.Components;
using Elvavex.Contents;
using Elvavex.WebModules.Configs;
using Elvavex.Web.Services;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Elvavex.Helpers;
using System;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Components;

public class DevSearchComponent<TItem> : FrontComponentBase where TItem : ContentBase
{
    [Parameter] public string SearchPage { get; set; }
    /// <summary>
    /// gotoSearch appends the escaped term to this path, so "abc" becomes "/vysledky-hledani/abc"
    /// when no SearchPage is resolved.
    /// </summary>
    [Parameter] public string SearchUrl { get; set; } = "/vysledky-hledani/";
    [Parameter] public string AutocompleteSearchConfigKey { get; set; }

    /// <summary>
    /// Set by dependency injection; the null initializer is replaced before OnInitializedAsync
    /// runs.
    /// </summary>
    [Inject] private SearchService searchService { get; set; } = null;

    private IEnumerable<TItem> results = null;
    private string searchTerm;
    /// <summary>
    /// Stays null when no config key is given or the config lookup returns null; keyUp and Dispose
    /// use ?. for that case.
    /// </summary>
    private System.Timers.Timer keyTimer;
    private bool searchClass = false;
    /// <summary>
    /// When null, no timer exists and the render skips the suggestion list entirely.
    /// </summary>
    private ContentConfigBase<TItem> itemConfig;
    string whatSearchLabel;
    string searchLabel;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        if (!string.IsNullOrEmpty(AutocompleteSearchConfigKey))
        {
            // Casting through object lets the returned value convert to the generic config type;
            // null passes through, and a value of another type throws InvalidCastException.
            itemConfig = (ContentConfigBase<TItem>)(object)searchService.GetItemConfig<TItem>(AutocompleteSearchConfigKey, site.Name);

            if (itemConfig != null)
            {
                // With AutoReset off, the timer fires once, 500 ms after the last restart, so a
                // burst of keystrokes triggers a single search.
                keyTimer = new System.Timers.Timer(500);
                keyTimer.AutoReset = false;
                // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the
                // render is requested through InvokeAsync.
                keyTimer.Elapsed += async delegate (object source, ElapsedEventArgs e)
                {
                    // A null term becomes empty so the Length check below cannot throw.
                    if (searchTerm == null) searchTerm = "";

                    // Suggestions shown before are cleared from the page by a new render.
                    bool hadResults = results != null;

                    // Only terms longer than three characters search: "abcd" queries, "abc" clears
                    // the results.
                    if (searchTerm.Length > 3) results = searchService.Search<TItem>(searchTerm, AutocompleteSearchConfigKey, 0, null, "base",!isAdmin);
                    else results = null;

                    // Re-renders when there are results, or when earlier results are cleared.
                    if (hadResults || results != null)
                    {
                        // InvokeAsync runs StateHasChanged on the renderer's synchronization
                        // context, as the timer thread cannot render directly.
                        await InvokeAsync(StateHasChanged);
                    }
                };
            }
        }

        // Labels come from editableService with the given text as fallback, and are read once at
        // initialization.
        whatSearchLabel= editableService.LabelValue("what-search", "Co potřebujete najít?", site.FullName, "front");
        searchLabel= editableService.LabelValue("search", "HLEDAT", site.FullName, "front");

    }

    protected Task searchInput(ChangeEventArgs e)
    {
        // Only stores the term, with no render and no search; searching waits for the key-up
        // timer.
        if (searchTerm != (string)e.Value) searchTerm = (string)e.Value;
        return Task.CompletedTask;
    }

    protected void keyUp(KeyboardEventArgs e)
    {
        // e.Code names the physical key, so both the main and the numpad Enter keys submit.
        if (e.Code == "Enter" || e.Code== "NumpadEnter")
        {
            gotoSearch();
        }
        else
        {
            // Stop then Start restarts the countdown from zero on every key.
            keyTimer?.Stop();
            keyTimer?.Start();
        }
    }

    protected void gotoSearch()
    {
        // An empty or null term does nothing.
        if (string.IsNullOrEmpty(searchTerm)) return;

        // The field itself is replaced by its escaped form, so "a b" becomes "a%20b" in both the
        // fallback URL and the page URL helper.
        searchTerm = Uri.EscapeDataString(searchTerm);
        string url = SearchUrl + searchTerm;
        if (!string.IsNullOrWhiteSpace(SearchPage))
        {
            var page = new Page(site, SearchPage).AsActual();
            // Falls back to SearchUrl plus the term when the page does not resolve or the helper
            // returns null.
            url = (page != null ? PageHelper.GetPageUrl(page, site, new { searchTerm }) : null) ?? url;
        }

        // forceLoad true makes the browser load the URL in full instead of routing on the client.
        navigationManager.NavigateTo(url, true);
    }

    protected void toggleSearchClass()
    {
        searchClass = !searchClass;
        // Re-renders so the outer div picks up the toggled class.
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Adds "search-box-mob" while toggled on; otherwise the class ends with a trailing space.
        builder.AddAttribute(1, "class", "search-box " + (searchClass ? "search-box-mob" : ""));

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "search-box-in");

        builder.OpenElement(4, "a");
        builder.AddAttribute(5, "href", "javascript:void(0);");
        builder.AddAttribute(6, "class", "search-close");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggleSearchClass));
        builder.CloseElement();

        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "type", "text");
        builder.AddAttribute(10, "placeholder", whatSearchLabel);
        builder.AddAttribute(11, "class", "search-pole");
        // Bound one way; the oninput handler updates searchTerm without triggering a render.
        builder.AddAttribute(12, "value", searchTerm);
        builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, searchInput));
        builder.AddAttribute(14, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, keyUp));
        builder.CloseElement();

        // The suggestion list is rendered only when there is at least one result. The timer may
        // replace results meanwhile, so the render reads them once.
        var shownResults = results;
        if (itemConfig != null && (shownResults?.Any() ?? false))
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "search-autocomplete");
            // Sequence numbers 17 to 21 repeat for every item because Blazor sequence numbers
            // identify source positions, not loop iterations.
            foreach (var item in shownResults)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "search-result");
                builder.OpenElement(19, "a");
                // GetUrl joins the item's formatted detail URL with the site path.
                builder.AddAttribute(20, "href", itemConfig.GetUrl(item, site));
                builder.AddContent(21, searchService.GetItemTitle<TItem>(AutocompleteSearchConfigKey, item));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.AddMarkupContent(22, "<div class=\"search-icon\"></div>");

        builder.OpenElement(23, "input");
        builder.AddAttribute(24, "type", "submit");
        builder.AddAttribute(25, "class", "search-btn fx");
        builder.AddAttribute(26, "value", searchLabel);
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, gotoSearch));
        builder.CloseElement();

        builder.AddMarkupContent(28, "<div class=\"cl\"></div>");

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "a");
        builder.AddAttribute(30, "href", "javascript:void(0);");
        builder.AddAttribute(31, "class", "search-ico");
        // Same handler as the close link, so the icon opens the box and the close link shuts it.
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggleSearchClass));
        builder.CloseElement();
    }

    public override void Dispose()
    {
        // Disposes the timer only when one was created.
        keyTimer?.Dispose();
        base.Dispose();
    }
}
