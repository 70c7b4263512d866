// Stand-in for the package BlazorIntersectionObserver (not served by the registry).
using Blazor.IntersectionObserver.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Blazor.IntersectionObserver
{
    /// <summary>Holds the element that the child content captures for observing.</summary>
    public class IntersectionObserverRef
    {
        public ElementReference Current { get; set; }
    }

    /// <summary>What <see cref="IntersectionObserve"/> gives its child content.</summary>
    public class IntersectionObserverContext
    {
        /// <summary>The child content sets the observed element here (with an element reference capture).</summary>
        public IntersectionObserverRef Ref { get; } = new();

        /// <summary>Whether the element was in the viewport at the last change.</summary>
        public bool IsIntersecting { get; internal set; }
    }

    /// <summary>
    /// Scoped: the JS module (wwwroot/observer.js, served as _content/Blazor.IntersectionObserver/observer.js),
    /// imported once per circuit (it lives as long as the circuit).
    /// </summary>
    public class IntersectionObserverService
    {
        private const string ModulePath = "./_content/Blazor.IntersectionObserver/observer.js";
        private readonly IJSRuntime jsRuntime;
        private Task<IJSObjectReference> module;

        public IntersectionObserverService(IJSRuntime jsRuntime)
        {
            this.jsRuntime = jsRuntime;
        }

        /// <summary>Starts observing the element; the callback's OnIntersectionChanged gets each change. Returns the observer's id.</summary>
        public async Task<int> ObserveAsync<T>(ElementReference element, DotNetObjectReference<T> callback) where T : class
        {
            var js = await (module ??= jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath).AsTask());
            return await js.InvokeAsync<int>("observe", element, callback);
        }

        public async Task UnobserveAsync(int id)
        {
            if (module == null) return;
            var js = await module;
            await js.InvokeVoidAsync("unobserve", id);
        }
    }

    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddIntersectionObserver(this IServiceCollection services)
        {
            services.AddScoped<IntersectionObserverService>();
            return services;
        }
    }
}

namespace Blazor.IntersectionObserver.Components
{
    /// <summary>
    /// Renders its child content and reports through <see cref="IsIntersectingChanged"/> when the
    /// element the content captured in <c>context.Ref.Current</c> enters or leaves the viewport.
    /// </summary>
    public class IntersectionObserve : ComponentBase, IAsyncDisposable
    {
        private readonly IntersectionObserverContext context = new();
        private DotNetObjectReference<IntersectionObserve> selfReference;
        private int? observerId;

        [Inject] private IntersectionObserverService observerService { get; set; }

        [Parameter] public EventCallback<bool> IsIntersectingChanged { get; set; }

        [Parameter] public RenderFragment<IntersectionObserverContext> ChildContent { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.AddContent(0, ChildContent?.Invoke(context));
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (observerId != null || string.IsNullOrEmpty(context.Ref.Current.Id)) return;
            selfReference ??= DotNetObjectReference.Create(this);
            observerId = await observerService.ObserveAsync(context.Ref.Current, selfReference);
        }

        [JSInvokable]
        public async Task OnIntersectionChanged(bool isIntersecting)
        {
            if (context.IsIntersecting == isIntersecting) return;
            context.IsIntersecting = isIntersecting;
            await IsIntersectingChanged.InvokeAsync(isIntersecting);
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                if (observerId != null) await observerService.UnobserveAsync(observerId.Value);
            }
            catch (JSDisconnectedException)
            {
            }
            selfReference?.Dispose();
        }
    }
}
