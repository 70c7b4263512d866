// Stand-in for the Elvavex CMS framework: registration of the editing services and of contents with their editables.
using System.Reflection;
using Elvavex.Contents;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Extensions
{
    public static class EditableServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the content type (transient, also keyed by its schema name as a ContentBase) and
        /// its editable as IEditable&lt;TContent&gt;.
        /// </summary>
        public static IServiceCollection AddContentWithEditable<TContent, TEditable>(this IServiceCollection services)
            where TContent : ContentBase
            where TEditable : class, IEditable<TContent>
        {
            var schemaName = typeof(TContent).GetCustomAttribute<SchemaAttribute>()?.Name ?? typeof(TContent).Name;
            services.AddTransient<TContent>();
            services.AddTransient<IEditable<TContent>, TEditable>();
            services.AddKeyedTransient<ContentBase, TContent>(schemaName);
            return services;
        }
    }
}

namespace Elvavex.Web.Services.Editable
{
    public static class EditingServiceCollectionExtensions
    {
        /// <summary>
        /// EditableService and ModalService (one per circuit or request) and the field frame used by
        /// custom editors.
        /// </summary>
        public static IServiceCollection AddElvavexEditing(this IServiceCollection services)
        {
            services.AddScoped<EditableService>();
            services.AddScoped<ModalService>();
            services.AddTransient<IEditableFieldControl, EditableFieldControl>();
            return services;
        }
    }
}
