// Stand-in for the Elvavex CMS framework: request state, 404, breadcrumbs and page head of the front end.
using Elvavex.Config;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Elvavex.Web.Services.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Services
{
    /// <summary>What the host knows about the request (or circuit) being served.</summary>
    public class FrontRequestState
    {
        public Site Site { get; set; }

        public Page Page { get; set; }

        /// <summary>The absolute URL of the request.</summary>
        public string RawUrl { get; set; }

        /// <summary>Values of the page's route (e.g. "UserKey" of a "#{UserKey}" route).</summary>
        public Dictionary<string, object> RouteValues { get; set; } = new(StringComparer.OrdinalIgnoreCase);

        public bool IsAdmin { get; set; }

        public bool IsSysadmin { get; set; }
    }

    /// <summary>
    /// Scoped (one per request or circuit): the request state the host sets with
    /// <see cref="SetState"/>, and values that components share during the request.
    /// </summary>
    public class FrontRequestInfoService
    {
        private FrontRequestState state;
        private readonly Dictionary<string, object> values = new(StringComparer.Ordinal);

        /// <summary>The state set by the host; null until it is set.</summary>
        public FrontRequestState GetState() => state;

        /// <summary>Sets the state of this request or circuit (the host calls it before rendering the page).</summary>
        public void SetState(FrontRequestState state) => this.state = state;

        public Site Site => state?.Site;

        public string GetRawUrl() => state?.RawUrl;

        public T GetRouteValue<T>(string name, T defaultValue = default)
        {
            if (state?.RouteValues == null || !state.RouteValues.TryGetValue(name, out var value) || value == null)
                return defaultValue;
            return ConvertValue(value, defaultValue);
        }

        public T GetValue<T>(string key, T defaultValue = default)
        {
            lock (values)
                return values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
        }

        public void SetValue<T>(string key, T value)
        {
            lock (values)
            {
                if (value == null) values.Remove(key);
                else values[key] = value;
            }
        }

        private static T ConvertValue<T>(object value, T defaultValue)
        {
            if (value is T typed) return typed;
            try
            {
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                var text = value.ToString();
                if (target.IsEnum) return (T)Enum.Parse(target, text, true);
                return (T)Convert.ChangeType(text, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                return defaultValue;
            }
        }
    }

    /// <summary>
    /// The current HTTP context and the "not found" answer. The 404 is recorded in the request's items
    /// (or in this instance when there is no request) and set as the status while the response can
    /// still be changed.
    /// </summary>
    public class HttpContextService
    {
        private const string NotFoundKey = "Elvavex.NotFound";
        private readonly IHttpContextAccessor accessor;
        private string notFoundMessage;

        public HttpContextService(IHttpContextAccessor accessor = null)
        {
            this.accessor = accessor;
        }

        public HttpContext GetContext() => accessor?.HttpContext;

        public void NotFound404(string message)
        {
            notFoundMessage = message ?? "";
            var context = GetContext();
            if (context == null) return;
            context.Items[NotFoundKey] = notFoundMessage;
            if (!context.Response.HasStarted) context.Response.StatusCode = StatusCodes.Status404NotFound;
        }

        /// <summary>The message of the recorded 404, or null when none was recorded.</summary>
        public string NotFoundMessage => GetContext()?.Items[NotFoundKey] as string ?? notFoundMessage;
    }

    public class NavigationItem
    {
        public string UUID { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public int Level { get; set; }
    }

    /// <summary>Scoped: the breadcrumbs of the page, added by the modules while they initialize.</summary>
    public class NavigationService
    {
        private readonly List<NavigationItem> items = new();

        /// <summary>Raised when an item is added, so a breadcrumb component can render again.</summary>
        public event Action Changed;

        /// <summary>The breadcrumbs by level, in the order they were added within a level.</summary>
        public IReadOnlyList<NavigationItem> Items
        {
            get
            {
                lock (items) return items.OrderBy(it => it.Level).ToList();
            }
        }

        /// <summary>Adds a breadcrumb; an item with the same UUID replaces the earlier one.</summary>
        public Task AddNavigation(string uuid, string title, string url, int level, string type)
        {
            lock (items)
            {
                var index = uuid == null ? -1 : items.FindIndex(it => it.UUID == uuid);
                var item = new NavigationItem { UUID = uuid, Title = title, Url = url, Level = level };
                if (index >= 0) items[index] = item;
                else items.Add(item);
            }
            Changed?.Invoke();
            return Task.CompletedTask;
        }
    }

    /// <summary>Scoped: the page head (title, description) that modules set for the page.</summary>
    public class FrontHtmlService
    {
        private readonly IServiceProvider services;

        public FrontHtmlService(IServiceProvider services)
        {
            this.services = services;
        }

        public string Title { get; private set; }

        public string Description { get; private set; }

        /// <summary>Raised when the head values change, so the host's head component can render again.</summary>
        public event Action Changed;

        /// <summary>
        /// Sets the page head from the model through the <see cref="ISeoModelService{T}"/> registered
        /// for <typeparamref name="T"/>; nothing is set when none is registered or the model is null.
        /// </summary>
        public Task SetSeoForModel<T>(T model, Site site, IModuleConfig config, SeoSetType type)
        {
            var seo = services.GetService<ISeoModelService<T>>();
            if (model == null || seo == null) return Task.CompletedTask;
            if (type == SeoSetType.PageByContent)
            {
                var title = seo.GetTitle(model);
                Title = string.IsNullOrEmpty(title) ? site?.Name : title;
                Description = seo.GetDescription(model);
                Changed?.Invoke();
            }
            return Task.CompletedTask;
        }
    }

    public static class FrontServiceCollectionExtensions
    {
        /// <summary>Registers the front services (per request or circuit where they keep state).</summary>
        public static IServiceCollection AddElvavexFront(this IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            services.AddScoped<FrontRequestInfoService>();
            services.AddScoped<IStateManager, CookieStateManager>();
            services.AddTransient<HttpContextService>();
            services.AddScoped<NavigationService>();
            services.AddScoped<FrontHtmlService>();
            services.AddTransient<ImageService>();
            services.AddScoped<SearchService>();
            services.AddTransient<MessageService>();
            services.AddTransient<Elvavex.Persistency.IPersistableService<Elvavex.Web.Config.MailConfig>, Elvavex.Persistency.FilePersistableServiceBase<Elvavex.Web.Config.MailConfig>>();
            services.AddScoped<Elvavex.Web.EventBus.IScopedEventBus, Elvavex.Web.EventBus.ScopedEventBus>();
            return services;
        }
    }
}

namespace Elvavex.Web.Models.Mvc
{
    public enum SeoSetType
    {
        /// <summary>The page's title and description are taken from the shown content.</summary>
        PageByContent,
    }
}

namespace Elvavex.Web.Services.Mvc
{
    /// <summary>Gives the page title and description of a model.</summary>
    public interface ISeoModelService<T>
    {
        string GetTitle(T model);
        string GetDescription(T model);
    }

    public class SeoModelService<T> : ISeoModelService<T>
    {
        private const int MaxDescriptionLength = 160;
        private readonly Func<T, string> title;
        private readonly Func<T, string> description;

        public SeoModelService(Func<T, string> title, Func<T, string> description, Func<T, string> image)
        {
            this.title = title;
            this.description = description;
        }

        public string GetTitle(T model) => title?.Invoke(model);

        /// <summary>The description as plain text (HTML tags removed), cut to 160 characters at a word.</summary>
        public string GetDescription(T model)
        {
            var text = description?.Invoke(model);
            if (string.IsNullOrEmpty(text)) return text;
            text = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", " "));
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim();
            if (text.Length <= MaxDescriptionLength) return text;
            var cut = text.LastIndexOf(' ', MaxDescriptionLength);
            return text[..(cut > 0 ? cut : MaxDescriptionLength)] + "…";
        }
    }
}
