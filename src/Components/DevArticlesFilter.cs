/*
 * A Blazor component that shows a year and month filter for articles and keeps that choice between
 * visits. On initialization it subscribes to the scoped event bus and loads the stored filter
 * under the key from getFilterKey. After the first render that has a filter, it publishes a copy
 * of it once. Each year or month click changes currentFilter, saves it through the article service
 * and publishes a copy. HandleAsync accepts only filters with this component's key and calls
 * Reload when the filter differs. The year and month choices and their counts come from Data,
 * grouped by each article's Date.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.WebModules.EventBus;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Linq;
using System.Linq.Expressions;

namespace Elvavex.WebModules.Components
{
    public class DevArticlesFilter : FrontComponentContentBase<Configs.ArticleConfig, Article>
    {
        /// <summary>
        /// Stays null until a stored filter loads, an event with this key arrives or a year is
        /// first clicked; the markup treats null as "no year, no month".
        /// </summary>
        protected ArticleFilterEvent? currentFilter = null;
        protected bool filterVisible = false;
        /// <summary>
        /// Makes sure the restored filter is published only once, even though OnAfterRenderAsync
        /// runs after every render.
        /// </summary>
        protected bool restoredFilterPublished = false;

        [Inject]
        ArticleService articleService { get; set; } = default!;

        [Inject]
        Web.EventBus.IScopedEventBus eventBus { get; set; } = default!;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The loaded filter is passed as the model, but renderComponent reads currentFilter
            // directly rather than its model argument.
            __builder.AddContent(0, this.RenderContent<ArticleFilterEvent>(currentFilter, renderComponent(), null));
        }

        /// <summary>
        /// With ModuleKey "news" the key is "Articles.Filter_news". Storage and event matching both
        /// use this one key, so an override changes both together.
        /// </summary>
        protected virtual string getFilterKey() => "Articles.Filter_" + ModuleKey;

        protected async override Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // The subscription is made before the awaited filter load.
            eventBus.Subscribe(this);
            // Load filter state
            currentFilter = await articleService.GetFilterModel<ArticleFilterEvent>(getFilterKey());

            // Renders again so the loaded filter shows; InvokeAsync puts the call on the
            // renderer's dispatcher.
            await InvokeAsync(StateHasChanged);

        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // The restored filter is announced once, after the first render that has it (the stored
            // filter may load after the first render), so listeners on the page receive the
            // persisted state after this component has subscribed and rendered.
            if (!restoredFilterPublished && currentFilter != null)
            {
                restoredFilterPublished = true;
                // A clone is published because filterYear and filterMonth later change
                // currentFilter in place, and listeners must not share that object.
                await eventBus.PublishAsync(ReflectionHelper.Clone(currentFilter));
            }
        }

        /// <summary>
        /// The query from the article service combines the caller's filter with currentFilter. The
        /// pageIndex argument is ignored, and -1 is always passed to the base.
        /// </summary>
        protected async override Task<PagedList<Article>> getData(Func<RepositoryDbContext, IQueryable<Article>, IQueryable<Article>>? filter = null, bool? filterVisibility = null, int? pageIndex = null)
        {
            return await base.getData(
                await articleService.GetData<Configs.ArticleConfig, Article>(
                    this,
                    filter,
                    currentFilter
                ),
                filterVisibility,
                -1
            );
        }

        async Task setFilterVisible(bool visible = true)
        {
            filterVisible = visible;
            await InvokeAsync(StateHasChanged);
        }

        public async Task HandleAsync(ArticleFilterEvent message)
        {

            var update = false;
            var key = getFilterKey();
            if (message.Key == key)
            {
                // With no current filter, any matching message counts as a change. Otherwise
                // IsChanged decides, so a message equal to the current state does not trigger a
                // Reload.
                update = currentFilter == null || message.IsChanged(currentFilter);
                // Replaced even when unchanged, so the component then holds the received object
                // itself.
                currentFilter = message;
            }


            if (update)
                await Reload();


        }

        /// <summary>
        /// Passing 0 clears the year. Clicking the year that is already selected only re-renders.
        /// </summary>
        async Task filterYear(int year)
        {
            // Update filter state

            if (currentFilter == null) currentFilter = new ArticleFilterEvent
            {
                Key = getFilterKey()
            };

            if (currentFilter.Year != year)
            {
                currentFilter.Year = year;
                // The month belongs to the old year, so it is reset. For example, Year 2021 with
                // Month 5 becomes Year 2022 with Month 0 when 2022 is clicked.
                currentFilter.Month = 0;

                // The filter is saved before it is published, so the stored state matches what
                // listeners receive.
                await articleService.SetFilterModel(currentFilter, getFilterKey());

                await eventBus.PublishAsync(ReflectionHelper.Clone(currentFilter));
            }

            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// A month is accepted only while a year is set. Unlike filterYear, it saves and publishes
        /// even if the month did not change.
        /// </summary>
        async Task filterMonth(int month)
        {
            // Update filter state
            if ((currentFilter?.Year ?? 0) != 0)
            {
                currentFilter!.Month = month;

                await articleService.SetFilterModel(currentFilter, getFilterKey());

                await eventBus.PublishAsync(ReflectionHelper.Clone(currentFilter));
            }

            await InvokeAsync(StateHasChanged);
        }

        public virtual RenderFragment<ArticleFilterEvent> renderComponent() => model => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "articles-filter ");

            builder.OpenElement(2, "div");
            // "!= false" covers both a null filter and an empty one, so the button is marked
            // "empty" in both cases.
            builder.AddAttribute(3, "class", "show-filter-btn " + (currentFilter?.IsEmpty != false ? "empty" : ""));
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => setFilterVisible(!filterVisible)));
            builder.AddContent(5, Label("articles-filter_filter", "Filtrovat"));
            builder.CloseElement();

            // The info chips appear only when a filter exists and IsEmpty is false.
            if (currentFilter?.IsEmpty == false)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "filter-info");
                if (currentFilter?.Year > 0)
                {
                    builder.OpenElement(8, "div");
                    builder.OpenElement(9, "span");
                    builder.AddContent(10, currentFilter.Year);
                    builder.CloseElement();
                    builder.AddMarkupContent(11, " ");
                    builder.OpenElement(12, "span");
                    builder.AddAttribute(13, "class", "remove");
                    // Removing the year goes through filterYear(0), which also resets the month.
                    builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => filterYear(0)));
                    builder.AddContent(15, "x");
                    builder.CloseElement();
                    builder.CloseElement();

                    if (currentFilter?.Month > 0)
                    {
                        builder.OpenElement(16, "div");
                        builder.OpenElement(17, "span");
                        builder.AddContent(18, currentFilter.GetMonthName());
                        builder.CloseElement();
                        builder.AddMarkupContent(19, " ");
                        builder.OpenElement(20, "span");
                        builder.AddAttribute(21, "class", "remove");
                        // Removing the month keeps the year selected.
                        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => filterMonth(0)));
                        builder.AddContent(23, "x");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "filter-box " + (filterVisible ? "visible" : ""));
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "filter-box-in");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "filter-box-close");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => setFilterVisible(false)));
            builder.AddContent(31, "X");
            builder.CloseElement();

            builder.AddMarkupContent(32, "<h2>Filtrace článků</h2>");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "articles-filter-years");
            builder.OpenElement(35, "span");
            // "All years" is selected when no filter exists or its Year is 0.
            builder.AddAttribute(36, "class", "filter-item " + ((currentFilter?.Year ?? 0) == 0 ? "selected" : ""));
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => filterYear(0)));
            builder.AddContent(38, Label("articles-filter_all-years", "Všechny roky"));
            builder.CloseElement();
            // Undated articles form a null group and are skipped. Counts come from the data
            // currently loaded, for example "2023 (4)".
            foreach (var group in Data.GroupBy(it => it.Date?.Year))
            {
                if (group.Key != null)
                {
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "filter-item " + (currentFilter?.Year == group.Key ? "selected" : ""));
                    // The lambda captures this iteration's group, so each button passes its own
                    // year.
                    builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => filterYear(group.Key!.Value)));
                    builder.AddContent(42, $"{group.Key} ({group.Count()})");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            // The month list is shown only after a year is chosen.
            if ((currentFilter?.Year ?? 0) != 0)
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "articles-filter-months");
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "filter-item " + ((currentFilter?.Month ?? 0) == 0 ? "selected" : ""));
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => filterMonth(0)));
                builder.AddContent(48, Label("articles-filter_all-months", "Všechny měsíce"));
                builder.CloseElement();
                // Only dated articles pass the Where: a null Date gives a null year, which cannot
                // equal the nonzero Year. So Date! has a value when months are grouped.
                foreach (var group in this.Data.Where(it => it.Date?.Year == currentFilter!.Year).GroupBy(it => it.Date!.Value.Month))
                {
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "filter-item " + ((currentFilter?.Month ?? 0) == group.Key ? "selected" : ""));
                    builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => filterMonth(group.Key)));
                    // Each label is the month name followed by that month's article count in the
                    // chosen year.
                    builder.AddContent(52, $"{currentFilter!.GetMonthName(group.Key)} ({group.Count()})");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "filter-box-show");
            // This button only closes the box, because each year or month click has already
            // applied the filter.
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => setFilterVisible(false)));
            builder.AddContent(56, Label("articles-filter_filter", "Filtrovat"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        };
    }
}
