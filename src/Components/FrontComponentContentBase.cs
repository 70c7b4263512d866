/*
 * Loads content items from a repository into a paged list and renders them as images, admin edit
 * controls and paging for a Blazor front-end module. On initialization the base initializes first.
 * The component then resolves the repository, falling back to the site's repository for dummy
 * configs, and loads data through checkData, reloadData and getData. getData returns
 * prerender-persisted data when it is available. Otherwise it combines filters, queries through
 * ConfigModuleDataService with customizeSet and dataSort, and slices the result by the page index.
 * Add, edit and delete open modal dialogs whose callbacks save or delete and then reload Data.
 * Paging renders page links or load-more and auto-load controls that append the next page to Data.
 */
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text.Json;
using Blazor.IntersectionObserver;
using Blazor.IntersectionObserver.Components;
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Services;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Helpers;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.WebModules.Components;

#pragma warning disable BL0005

public partial class FrontComponentContentBase<TConfig, TContent> : FrontComponentConfigBase<TConfig>
    where TConfig : class, IModuleConfig, IModuleContentConfig, new()
    where TContent : ContentBase, new()
{


    [Parameter] public bool AllowAdd { get; set; } = true;
    [Parameter] public bool AllowList { get; set; } = false;
    [Parameter] public string? EditTitle { get; set; }
    [Parameter] public string? UserKey { get; set; }
    /// <summary>
    /// Passed to getPages as the limit on how many page links the paging bar shows.
    /// </summary>
    [Parameter] public int MaxPagesVisible { get; set; } = 3;
    /// <summary>
    /// Not a component parameter. getData composes it with its own filter argument, and dataService
    /// calls made directly, as in listItems, do not apply it.
    /// </summary>
    public Func<RepositoryDbContext, IQueryable<TContent>, IQueryable<TContent>>? CustomDataFilter { get; set; }
    /// <summary>
    /// When it returns a non-null query, dataSort uses that query and ignores Config.Orders
    /// entirely.
    /// </summary>
    public Func<RepositoryDbContext, IQueryable<TContent>, IQueryable<TContent>>? CustomDataSort { get; set; }
    /// <summary>
    /// Restricts the query in getData and listItems, and when set it overrides the parent UUID that
    /// AddItem derives from Config.ParentConfig.
    /// </summary>
    [Parameter] public string? ParentUUID { get; set; }
    /// <summary>
    /// GetLightboxId prefers this value over Config.UUID.
    /// </summary>
    [Parameter] public string? LightboxId { get; set; }

    [Inject] protected RepositoryService RepositoryService { get; set; }
    [Inject] protected ImageService imageService { get; set; }
    [Inject] protected ModuleManager moduleManager { get; set; }
    [Inject] protected ConfigModuleDataService dataService { get; set; }



    /// <summary>
    /// Replaced on every checkData call that has a repository name, while Schema below is checked
    /// only while it is still null.
    /// </summary>
    protected Repository Repository { get; set; } = null!;
    protected Schema Schema { get; set; } = null!;
    /// <summary>
    /// Assigned by getData and reloadData, rebuilt by loadNextPage to hold all loaded items, and
    /// persisted under the prerender key.
    /// </summary>
    protected virtual PagedList<TContent> Data { get; set; }
    /// <summary>
    /// Holds the error from a failed Config.Orders sort so the query still runs unsorted, and
    /// EditItemMenu shows the error to admins.
    /// </summary>
    protected Exception moduleException = null;
    /// <summary>
    /// True while loadNextPage runs, which adds the "loading" class to the load-more container.
    /// </summary>
    protected bool pageIsLoadning = false;

    protected override async Task OnInitializedAsync()
    {

        // The base runs first so Config and site are available before the repository name is
        // resolved.
        await base.OnInitializedAsync();
        using (withoutRender())
        {
            // A dummy config takes the site's repository. If site is null the name stays null and
            // getData returns an empty list.
            if (Config.IsDummy)
            {
                Config.RepositoryName = this.site?.Repository;
            }
            // Passes false so no extra StateHasChanged is queued while the component is still
            // initializing.
            await checkData(false);
        }
    }
    /// <summary>
    /// Returning null from this hook makes Image render nothing for the item.
    /// </summary>
    protected virtual string getContentImage(TContent content) => null;
    protected virtual string getContentTitle(TContent content) => null;
    protected virtual string getContentAlt(TContent content) => getContentTitle(content);

    /// <summary>
    /// Default flags for EditItemMenu. Any nonzero set shows the admin hover, and EditItemButtons
    /// draws buttons only for the Edit and Delete flags.
    /// </summary>
    protected virtual ItemEditButtons getItemEditButtons(TContent item)
        => ItemEditButtons.Edit | ItemEditButtons.Publish;

    /// <summary>
    /// Reloads data even when RepositoryName is empty, in which case getData returns the empty
    /// list.
    /// </summary>
    protected virtual async Task checkData(bool invokeStateHasChanged)
    {
        if (!string.IsNullOrEmpty(Config.RepositoryName))
        {
            Repository = new Repository(Config.RepositoryName);
            // AsActualOrCreate may return a different instance, so the property is assigned again
            // with its result.
            Repository = Repository.AsActualOrCreate();
            if (Schema == null)
                Schema = RepositoryService.CheckSchema<TContent>(Config.RepositoryName, true);
        }
        await reloadData(invokeStateHasChanged);
    }

    public virtual MarkupString GetDetailUrl(TContent content, Site _site = null)
        => (this.Config as ContentConfigBase<TContent>)?.GetUrl(content, _site ?? this.site) ?? new MarkupString();

    public virtual string GetLightboxId()
    {
        // Fallback order is LightboxId, then Config.UUID, then an empty string.
        return !string.IsNullOrEmpty(LightboxId) ? LightboxId : Config?.UUID ?? "";
    }


    // Reload all component by state
    public Task Reload() => reloadData(true);

    // Reload all component by state
    protected virtual async Task reloadData(bool invokeStateChanged = true)
    {
        // The step is named after the runtime type, so each derived module's query is reported
        // separately.
        using (DebugHelper.Step(GetType().Name + ".getData"))
            Data = await getData();
        if (invokeStateChanged)
            await InvokeAsync(StateHasChanged);
    }




    protected override Task saveDataInPrerender(string key)
    {
        try
        {
            // Stores the list under its non-generic PagedList type. getData reads it back with the
            // runtime content type.
            PrerenderState.PersistAsJson<PagedList>(key, Data);
        }
        catch (ArgumentException ex)
        {
            // Only a duplicate persist for the same key is tolerated. Every other
            // ArgumentException propagates.
            if (!ex.Message.Contains("already a persisted object"))
                throw;
        }
        return Task.CompletedTask;
    }

    protected override string getPrerenderCacheKey()
        => $"{GetType().Name}_{Config?.ModuleKey ?? ModuleKey}_{ModuleKeyInstance}";

    // Get data for all component from DB
    protected virtual async Task<PagedList<TContent>> getData(
        Func<RepositoryDbContext, IQueryable<TContent>, IQueryable<TContent>> filter = null,
        bool? filterVisibility = null,
        int? pageIndex = null)
    {
        if (string.IsNullOrEmpty(Config.RepositoryName))
            return PagedList<TContent>.Empty;

        PagedList? preloadedList = null;
        var cacheKey = getPrerenderCacheKey();

        if (!string.IsNullOrEmpty(cacheKey))
        {
            // When prerendered data exists under the key, it is converted back to a typed list
            // using the runtime type of the TContent service and returned without a query. The
            // filter, filterVisibility and pageIndex arguments are then ignored.
            if (PrerenderState.TryTakeFromJson<PagedList>(cacheKey, out preloadedList))
            {
                Data = preloadedList.GetPagedList(Environment.GetService<TContent>().GetType());
                return Data;
            }

            preloadedList = null;
        }

        if (CustomDataFilter != null)
        {
            // The current filter is captured first. A lambda that used the reassigned filter
            // variable would call itself.
            var innerFilter = filter;
            // With a given filter f and CustomDataFilter c, the query becomes c(ctx, f(ctx, q)),
            // so the custom filter runs on the already filtered query.
            filter = innerFilter == null
                ? CustomDataFilter
                : (ctx, q) => CustomDataFilter(ctx, innerFilter(ctx, q));
        }

        // The context exists only for this call and is disposed when getData returns.
        using var context = RepositoryDbContext.Create(Config.RepositoryName);

        // The visibility flag is true only when filterVisibility is not explicitly false and the
        // user is not an admin, so admins also see unpublished items.
        var data = await dataService.GetData<TContent, TConfig>(Config, context, customizeSet, ParentUUID,
            filter, (filterVisibility ?? true) && !this.isAdmin, dataSort);

        // An explicit pageIndex wins. Otherwise, with paging on, the URL parameter is used. For
        // example, PageSize 10 and "?page=2" give index 2 and the list is sliced by
        // GetPagedList(2, 10). With PageSize 0 the index is always 0.
        var index = pageIndex ?? (Config.PageSize > 0
            ? rawUrl.GetParam<int>(Config.PageParamName ?? "page", 0)
            : 0);
        // An index of -1 returns all items on one page (index 0, size 0: no paging) instead of a page.
        if (index == -1)
            return data.GetPagedList(0, 0);

        // The -1 branch above returns without assigning Data, but reloadData assigns the returned
        // list anyway.
        var pageList = data.GetPagedList(index, Config.PageSize);

        Data = pageList;
        return pageList;
    }

    // Sort query
    protected virtual Task<IQueryable<TContent>> dataSort(
        RepositoryDbContext ctx, IQueryable<TContent> q)
    {
        // Tracks whether CustomDataSort produced a query, because Config.Orders is only used when
        // it did not.
        bool changed = false;
        if (CustomDataSort != null)
        {
            var custom = CustomDataSort(ctx, q);
            if (custom != null)
            {
                changed = true;
                q = custom;
            }
        }

        // Config.Orders is applied only if at least one order names a property. A null Orders list
        // counts as none.
        if (!changed && (Config.Orders?.Any(it => !string.IsNullOrEmpty(it.Property)) ?? false))
        {
            try
            {
                q = q.SortQuery(Config.Orders);
            }
            catch (Exception ex)
            {
                // A failing sort does not abort loading. The query is returned unsorted and the
                // error is kept for the admin view.
                moduleException = ex;
            }
        }

        return Task.FromResult(q);
    }

    // Get all pages to remder in paging
    protected virtual IEnumerable<KeyValuePair<int, bool>> getPages(IPagedList list)
        => list.GetPages(MaxPagesVisible);

    protected virtual Task navigateTo(string url)
    {
        // Skips "#" and the javascript:void(0); href that pageUrl gives to disabled and current
        // links.
        if (url != "#" && !url.StartsWith("javascript:"))
        {
            // forceLoad makes a full page load, so the next getData reads the new page parameter
            // from the URL.
            navigationManager.NavigateTo(url, forceLoad: true);
        }

        return Task.CompletedTask;
    }

    // On Load more page
    protected virtual async Task loaderIntersecting(bool isIntersecting)
    {
        // Only AutoLoad paging reacts to the observer, and only when the observed element becomes
        // visible.
        if (isIntersecting && Config.PaggingType == PaggingType.AutoLoad)
        {
            // For example, PageSize 10, TotalCount 25 and PageIndex 1 give Math.Min(10, 25 - 10) =
            // 10, so the next page is loaded.
            var remainingCount = Math.Min(Data.PageSize, Data.TotalCount - (Data.PageIndex * Data.PageSize));
            if (remainingCount > 0)
            {
                await loadNextPage();
            }
        }
    }

    // On Load more page
    protected virtual async Task loadNextPage()
    {
        // The flag is set and rendered before the query so the loading state shows while data is
        // fetched.
        pageIsLoadning = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // The current items must be copied before calling getData, because getData replaces
            // Data with the new page alone.
            var data = Data.Items.ToList();
            // The explicit pageIndex bypasses the URL parameter and the prerender data is normally
            // already taken.
            var newdata = await getData(pageIndex: Data.PageIndex + 1);
            data.AddRange(newdata.Items);
            // The merged list keeps the new page's index, size and total, so PageIndex tracks the
            // last loaded page while Items holds all loaded pages.
            Data = new PagedList<TContent>(
                data.ToArray(),
                newdata.PageIndex,
                newdata.PageSize,
                newdata.TotalCount
            );
        }
        catch (Exception ex)
        {
            // Errors are shown in a modal rather than thrown, and the loading flag is reset either
            // way.
            await modalService.ShowExceptionAsync(ex);
        }
        pageIsLoadning = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Name under which frontRequestInfoService stores the current content user key.
    /// </summary>
    protected virtual string ContentUserKey => "ContentUserKey";
    // Get user key from url or request info service
    protected virtual TContent getFromUrlUserKey()
    {
        // The "UserKey" route value wins. Otherwise the UserKey parameter is used, or the stored
        // value if the parameter is empty.
        var userKey = frontRequestInfoService.GetRouteValue<string>("UserKey", null);
        var contentUserKey =
            string.IsNullOrEmpty(UserKey)
                ? frontRequestInfoService.GetValue<string>(ContentUserKey, null)
                : UserKey;
        if (string.IsNullOrEmpty(userKey))
            userKey = contentUserKey;
        else
        if (userKey != contentUserKey)
            frontRequestInfoService.SetValue(ContentUserKey, userKey);

        if (string.IsNullOrEmpty(userKey)) return default;
        if (string.IsNullOrEmpty(Config.RepositoryName)) return default;
        using var context = RepositoryDbContext.Create(Config.RepositoryName);
        // customizeSet is called with forDetail true. The first item whose UserKey matches is
        // returned, or null if none matches.
        var dbset = customizeSet(context, context.Set<TContent>(), forDetail: true);
        return dbset
            .Where(it => it.UserKey == userKey)
            .FirstOrDefault();
    }
    /// <summary>
    /// Hook passed as a delegate to dataService in getData and listItems, and called directly with
    /// forDetail true in getFromUrlUserKey.
    /// </summary>
    protected virtual IQueryable<TContent> customizeSet(RepositoryDbContext ctx, IQueryable<TContent> dbset, bool forDetail)
        => dbset;


    protected virtual Task<TContent> initNewItem(TContent dummy, Func<TContent, TContent> init = null)
    {
        // If the init delegate returns null, the unchanged dummy is used.
        return Task.FromResult(init?.Invoke(dummy) ?? dummy);
    }

    public virtual async Task AddItem(Func<TContent, TContent> init = null)
    {
        var dummy = ContentBase.Create<TContent>();
        var editable = editableService.GetEditable(dummy);

        // The context is built again after initNewItem, because the editable or the init function
        // may swap the dummy for a new instance.
        var editableContext = new EditableContext(dummy, Config?.ModuleKey, true);
        if (editable != null)
        {
            // An editable registered for the type may supply its own new instance in place of the
            // created dummy.
            dummy = (TContent)editable.CreateNew(editableContext);
        }

        // Repository and folder are filled from Config only when the editable or Create left them
        // null.
        dummy.Repository ??= Config.RepositoryName;
        dummy.FolderName ??= Config.FolderName;
        if (!string.IsNullOrEmpty(Config.ParentConfig))
            dummy.ParentUUID = moduleManager.GetParentContentUUID(Config.ParentConfig);
        // The ParentUUID parameter is assigned after the ParentConfig lookup, so it takes
        // precedence.
        if (ParentUUID != null)
            dummy.ParentUUID = ParentUUID;
        dummy = await initNewItem(dummy, init);
        editableContext = new EditableContext(dummy, Config?.ModuleKey, true);

        await modalService.EditableAsync(
            EditTitle,
            null,
            editableContext,
            async (b, e) =>
            {
                if (b && e != null)
                {
                    // The item is saved only when the modal reports confirmation and returns an
                    // item. Data is reloaded even after a cancel.
                    e.Save();
                }

                await reloadData();

                // Returns true to the modal service after every outcome.
                return true;
            });
    }
    public async Task EditItem(TContent item)
    {
        await modalService.EditableAsync(
            EditTitle,
            null,
            new EditableContext(item, Config?.ModuleKey, false),
            async (b, e) =>
            {
                if (b && e != null)
                {
                    // Same flow as AddItem: save only on confirmation, then always reload.
                    e.Save();
                }

                await reloadData();

                return true;
            });
    }

    public async Task DeleteItem(TContent item)
    {
        var editable = editableService.GetEditable(item);
        var context = new EditableContext(item, Config?.ModuleKey, false);
        // The editable's options supply the confirmation text for this item.
        var cfg = editable.GetOptions(context);

        await modalService.ShowConfirmAsync("Odebrat položku", cfg.GetDeleteConfirm(context),
            async b =>
            {
                if (b == ModalButtonType.Ok)
                {
                    // The item is deleted only on the OK button, and the list is reloaded whatever
                    // the answer.
                    item.Delete();
                }

                await reloadData();

                return true;
            });
    }

    /// <summary>
    /// Lists every item of the module, unpublished ones too, in a message for the administrator.
    /// </summary>
    protected virtual async Task listItems()
    {
        using var context = RepositoryDbContext.Create(Config.RepositoryName);
        // Passes no filter and false for visibility so unpublished items are included.
        // CustomDataFilter is not applied here, but dataSort still orders the items.
        var items = await dataService.GetData<TContent, TConfig>(Config, context, customizeSet, ParentUUID, null, false, dataSort);
        // Each item is shown by its UserKey, or by its UUID when the UserKey is null.
        await modalService.ShowMessageAsync(MessageLevel.Info, string.Join(", ", items.AsEnumerable().Select(it => it.UserKey ?? it.UUID)));
    }

    public virtual MarkupString GetItemClass(TContent item, int index, string prefix)
    {
        // For example, prefix "news", a published item with UserKey "top" and index 2 give
        // "news-item published-true news-top index-2".
        if (!prefix.EndsWith('-')) prefix += "-";
        // A null item counts as unpublished, giving "published-false".
        string result = prefix + "item published-" + ((item?.Published ?? false).ToString().ToLower());
        if (!string.IsNullOrEmpty(item?.UserKey)) result += " " + prefix + item?.UserKey;
        if (index >= 0) result += $" index-{index}";
        return new MarkupString(result);
    }



    #region Render

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }

    public virtual RenderFragment Image(TContent model, bool isDetail = false, string lightboxKey = null)
    {
        var imgUrl = getContentImage(model);
        // Items without an image URL produce an empty fragment, so no image wrapper is rendered.
        if (imgUrl == null) return __builder2 => { };
        var imgTitle = getContentTitle(model);
        var imgAlt = getContentAlt(model);

        // The detail URL uses the component's site. Image later ignores it when it is empty or the
        // view is already a detail.
        var detail = this.GetDetailUrl(model, site).ToString();
        return Image(imgUrl, imgAlt, imgTitle, detail, isDetail, lightboxKey);
    }

    public virtual RenderFragment Image(string imgUrl, string alt, string title, string detailUrl = null,
        bool isDetail = false, string lightboxKey = null)
    {
        // Existence is checked once when the fragment is created, not each time it renders.
        bool imageExists = imageService.ImageExist(imgUrl);
        return __builder2 =>
        {
            __builder2.OpenElement(0, "span");
            // A missing image keeps the wrapper but adds "image-empty" for styling.
            __builder2.AddAttribute(1, "class", "image " + (imageExists ? "" : "image-empty"));

            // A detail link takes precedence over the lightbox. It needs HasDetail, a non-detail
            // view and a non-blank URL.
            if (Config.HasDetail && !isDetail && !string.IsNullOrWhiteSpace(detailUrl))
            {
                __builder2.OpenElement(2, "a");
                __builder2.AddAttribute(3, "href", (MarkupString)detailUrl);
                __builder2.AddContent(4, ImageTagHelper
                    .Create(imgUrl, Config.PreviewWidth, Config.PreviewHeight, alt, title, crop: true)
                    .SetTitle(title)
                    .Render());
                __builder2.CloseElement();
            }
            else
            {
                if (Config.Lightbox)
                {
                    __builder2.OpenElement(5, "a");
                    // Images that share a data-lightbox value are grouped. The group is
                    // lightboxKey or else Config.UUID.
                    __builder2.AddAttribute(6, "data-lightbox", lightboxKey ?? Config.UUID);
                    __builder2.AddAttribute(7, "href",
                        imageService.GetCachedImageUrl(imgUrl ?? "", Config.LightboxWidth, Config.LightboxHeight));
                    __builder2.AddContent(8, ImageTagHelper
                        .Create(imgUrl, Config.PreviewWidth, Config.PreviewHeight, alt, title, crop: true)
                        .SetTitle(title)
                        .Render());
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.AddContent(9, ImageTagHelper
                        .Create(imgUrl, Config.PreviewWidth, Config.PreviewHeight, alt, title, crop: true)
                        .SetTitle(title)
                        .Render());
                }
            }

            __builder2.CloseElement();
            __builder2.AddMarkupContent(10, "\r\n");
        };
    }

    public virtual RenderFragment EditItemMenu(TContent item, RenderFragment content = null)
    {
        return __builder2 =>
        {
            // Everything in this menu, including the error details, is rendered only for admins.
            if (isAdmin)
            {
                var buttons = getItemEditButtons(item);

                // A stored sort error is shown with its full stack trace above the item buttons.
                if (moduleException != null)
                {
                    __builder2.OpenElement(11, "div");
                    __builder2.AddAttribute(12, "class", "module-exception");
                    __builder2.AddContent(13, moduleException.Message);
                    __builder2.AddMarkupContent(14, "\r\n                        ");
                    __builder2.OpenElement(15, "div");
                    __builder2.AddAttribute(16, "class", "stack");
                    __builder2.AddContent(17, ReflectionHelper.GetFullStackTrace(moduleException, true));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                // An empty flag set renders no admin hover at all.
                if (buttons != 0)
                {
                    __builder2.AddContent(18, AdminHover(
                        EditItemButtons(item, buttons)));
                }

                if (content != null)
                {
                    __builder2.AddContent(19, content);
                }
            }
        };
    }
    public virtual RenderFragment EditItemButtons(TContent item, ItemEditButtons buttons)
    {
        return __builder2 =>
        {
            // Flags are tested bitwise, so one item can show both buttons.
            if ((buttons & ItemEditButtons.Edit) == ItemEditButtons.Edit)
                __builder2.AddContent(20, EditMenu(() => EditItem(item), withAdminHover: false, title: "Upravit", cssClass: "edit"));
            if ((buttons & ItemEditButtons.Delete) == ItemEditButtons.Delete)
                __builder2.AddContent(21, EditMenu(() => DeleteItem(item), withAdminHover: false, title: "Odebrat", cssClass: "delete"));
        };
    }

    protected override RenderFragment RenderContent<TModel>(TModel model,
        RenderFragment<TModel> defaultRender, RenderFragment componentMenu = null)
    {
        // Nothing is rendered while rendering is not allowed.
        if (!allowRender) return __builder2 => { };

        // HideOnEmpty hides a null or empty model only from non-admins, so admins can still reach
        // the edit controls.
        if (Config?.HideOnEmpty ?? false)
            if ((model?.IsEmpty ?? true) && (!isAdmin))
                return __builder2 => { };

        return base.RenderContent(model, defaultRender, componentMenu);
    }

    public override RenderFragment ComponentMenu(bool allowEditConfig, RenderFragment content)
        => base.ComponentMenu(true, __builder2 =>
        {
            if (content != null)
            {
                __builder2.AddContent(22, content);
            }

            if (AllowAdd)
            {
                __builder2.OpenElement(23, "component-button");
                __builder2.AddAttribute(24, "class", "add");
                __builder2.AddAttribute(25, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => AddItem()));
                __builder2.AddContent(26, "add");
                __builder2.CloseElement();
            }

            if (AllowList)
            {
                __builder2.OpenElement(27, "component-button");
                __builder2.AddAttribute(28, "class", "list");
                __builder2.AddAttribute(29, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => listItems()));
                __builder2.AddContent(30, "list");
                __builder2.CloseElement();
            }
        });

    public virtual RenderFragment Paging(IPagedList list, string cssClass = "")
    {
        return __builder2 =>
        {
            // Paging appears only when a page size is set and there is more than one page.
            if (list != null && list.PageSize > 0 && list.PageCount > 1)
            {
                if (Config.PaggingType == PaggingType.LoadMore
                    || Config.PaggingType == PaggingType.LoadMoreWithPages
                    || Config.PaggingType == PaggingType.AutoLoad
                   )
                {
                    // The count is the number of items after the current page, capped at the page
                    // size. For example, PageSize 10, TotalCount 25 and PageIndex 1 give
                    // Math.Min(10, 5) = 5. At PageIndex 2 the result is negative and no control is
                    // rendered.
                    var max = Math.Min(list.PageSize, list.TotalCount - ((list.PageIndex + 1) * list.PageSize));
                    if (max > 0)
                    {
                        __builder2.OpenElement(31, "div");
                        __builder2.AddAttribute(32, "class",
                            "load-more-container load-more-" + Config.PaggingType.ToString().ToLower() + " " +
                            (pageIsLoadning ? "loading" : ""));
                        if (Config.PaggingType == PaggingType.AutoLoad)
                        {
                            // The observer watches the div below. The reference captured into
                            // context.Ref tells it which element to track, and visibility changes
                            // call loaderIntersecting.
                            __builder2.OpenComponent<IntersectionObserve>(33);
                            __builder2.AddComponentParameter(34, "IsIntersectingChanged",
                                EventCallback.Factory.Create<Boolean>(this, loaderIntersecting));
                            __builder2.AddAttribute(35, "ChildContent",
                                (RenderFragment<IntersectionObserverContext>)(context =>
                                    (__builder3 =>
                                    {
                                        __builder3.OpenElement(36, "div");
                                        __builder3.AddAttribute(37, "class", "loading-observer");
                                        __builder3.AddElementReferenceCapture(38,
                                            __value => { context.Ref.Current = __value; });
                                        __builder3.CloseElement();
                                    })));
                            __builder2.CloseComponent();
                        }
                        else
                        {
                            // LoadMore and LoadMoreWithPages render a button whose label ends with
                            // the count max and which calls loadNextPage.
                            __builder2.OpenElement(39, "input");
                            __builder2.AddAttribute(40, "type", "button");
                            __builder2.AddAttribute(41, "class", "button-load-more");
                            __builder2.AddAttribute(42, "value", "Načíst dalších " + max.ToString());
                            __builder2.AddAttribute(43, "onclick",
                                EventCallback.Factory.Create<MouseEventArgs>(this, loadNextPage));
                            __builder2.CloseElement();

                            __builder2.AddMarkupContent(44, "<br>");
                        }

                        __builder2.AddMarkupContent(45,
                            "<div class=\"load-more-gif\"><img src=\"/Cms_Data/Sites/base/Themes/default/images/ajax-loader.gif\" alt=\"loading\" title></div>");
                        __builder2.CloseElement();
                    }
                }

                // LoadMoreWithPages renders both the load-more control above and this page bar.
                if (Config.PaggingType == PaggingType.Pages || Config.PaggingType == PaggingType.LoadMoreWithPages)
                {
                    __builder2.OpenElement(46, "div");
                    __builder2.AddAttribute(47, "class", "pages " + cssClass);
                    __builder2.OpenElement(48, "div");
                    __builder2.AddAttribute(49, "class", "pagination");
                    __builder2.OpenElement(50, "span");
                    __builder2.AddAttribute(51, "class", "page-stats");
                    // With the default label, PageIndex 1, PageSize 10 and TotalCount 25 give "11
                    // - 20 z 25", and the last page gives "21 - 25 z 25".
                    __builder2.AddContent(52,
                        RawLabelString("{0} - {1} z {2}").ToString().FormatWith(
                            list.PageIndex * list.PageSize + 1,
                            Math.Min((list.PageIndex + 1) * list.PageSize, list.TotalCount),
                            list.TotalCount));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(53, "\r\n                        ");
                    __builder2.OpenElement(54, "span");
                    __builder2.AddAttribute(55, "class", "page-items");

                    // Previous
                    __builder2.AddContent(56,
                        pageUrl(list, list.PageIndex - 1, "<span>« </span>" + RawLabelString("Předchozí"), "page-prev"));
                    // Page
                    foreach (var i in getPages(list))
                        __builder2.AddContent(57, pageUrl(list, i.Key, (i.Value ? ((i.Key + 1)).ToString() : "..."),
                            ""));
                    // Next
                    __builder2.AddContent(58,
                        pageUrl(list, list.PageIndex + 1, RawLabelString("Další") + "<span> »</span>", "page-next"));

                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
            }
        };
    }

    protected virtual RenderFragment pageUrl(IPagedList list, int index, string title, string addClass = "")
    {
        var cssClass = (string.IsNullOrEmpty(addClass) ? "" : addClass + " ");

        // An index outside the page range drops addClass and becomes "disabled". The current page
        // becomes "disabled current".
        if (index < 0 || index >= list.PageCount) cssClass = "disabled";

        if (index == list.PageIndex) cssClass = "disabled current";
        string rel = "";
        Uri u = null;

        // Later rules win. With PageCount 3 and PageIndex 1, index 2 first gets "next" and is then
        // overwritten with "last", and index 0 gets "first".
        if (index + 1 == list.PageIndex) rel = "prev";
        if (index - 1 == list.PageIndex) rel = "next";
        if (index <= 0) rel = "first";
        if (index >= list.PageCount - 1) rel = "last";

        // The first page passes null for the page parameter. Other pages set the parameter to
        // their index.
        u = new Uri(rawUrl).ChangeQuery(new Dictionary<string, object>(){
            {Config.PageParamName ?? "page", index <= 0 ? null : index},
        });

        // Only in-range pages other than the current one get a real URL. All others keep the no-op
        // href.
        var url = "javascript:void(0);";

        if (u != null)
        {
            if ((index) != list.PageIndex)
            {
                if (index >= 0 && index < list.PageCount)
                      url = u.ToString();

            }
        }

        return __builder2 =>
        {
            __builder2.OpenElement(59, "span");
            __builder2.AddAttribute(60, "class", "page-item page-item-" + index + " " + cssClass);
            __builder2.OpenElement(61, "a");
            __builder2.AddAttribute(62, "href", url);
            __builder2.AddAttribute(63, "rel", rel);

            // The default click is prevented. navigateTo forces a full load for real URLs and
            // ignores "#" and the no-op href.
            __builder2.AddEventPreventDefaultAttribute(64, "onclick", true);
            __builder2.AddAttribute(65, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(
                    this,
                    async () => await navigateTo(url)
                ));

            // The title is cast to markup so the span tags in the previous and next labels render
            // as HTML.
            __builder2.AddContent(66, (MarkupString)title);
            __builder2.CloseElement();
            __builder2.CloseElement();
        };
    }

    #endregion
}
