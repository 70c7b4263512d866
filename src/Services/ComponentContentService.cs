/*
 * Maps component names to the entry assembly's IDevComponentContent types and back, then creates
 * content instances. Names come from the last namespace segment. Lookups scan the assembly once
 * per name and keep the result in the memory cache, so later calls for the same name skip
 * reflection.
 */
using Elvavex.Web.Components;
using Microsoft.Extensions.Caching.Memory;
using System.Reflection;

namespace Elvavex.WebModules.Services
{
    public class ComponentContentService
    {
        protected IMemoryCache cache;
        public Assembly Assembly { get; set; }
        public ComponentContentService(IMemoryCache cache)
        {
            Assembly = Assembly.GetEntryAssembly();
            this.cache = cache;
        }
        public IEnumerable<string> GetAllContentNames()
        {
            return Assembly.GetTypes()
                .Where(it => it.IsAssignableTo(typeof(IDevComponentContent)))
                .Select(it => getContentTypeName(it));
        }
        /// <summary>
        /// The namespace "App.Hero_Banner" gives "Hero.Banner", while a type Foo in
        /// "App.CustomTemplates" gives "CustomTemplates.Foo".
        /// </summary>
        private static string getContentTypeName(Type type)
        {
            var ns = type.Namespace.Substring(type.Namespace.LastIndexOf(".") + 1).Replace("_", ".");
            if (ns == "CustomTemplates")
            {
                return $"CustomTemplates.{type.Name}";
            }

            // Components directly in a Components namespace (or CustomTemplates in another case) are
            // named by type name instead, because many share that namespace.
            if (ns.Equals("Components", StringComparison.OrdinalIgnoreCase) ||
                ns.Equals("CustomTemplates", StringComparison.OrdinalIgnoreCase))
            {
                return type.Name;
            }

            return ns;
        }

        /// <summary>
        /// The cache key is prefixed with the assembly name so that entries for different
        /// assemblies sharing the cache stay apart.
        /// </summary>
        public Type GetContentType(string componentName)
        {
            var key = Assembly.GetName().Name + "_" + componentName;
            var contentType = cache.Get<Type>(key);
            if (contentType == null)
            {
                var contentTypes = Assembly.GetTypes()
                                        .Where(it => it.IsAssignableTo(typeof(IDevComponentContent)));

                // Substring(16) drops "CustomTemplates." to leave the type name.
                if (componentName.StartsWith("CustomTemplates"))
                {
                    contentType = contentTypes.Where(it => it.Namespace.EndsWith(".CustomTemplates"))
                                                    .Where(it => it.Name == componentName.Substring(16))
                                                    .FirstOrDefault();
                }
                else
                {
                    // Reverses getContentTypeName, so "Hero.Banner" matches a namespace ending
                    // ".Hero_Banner".
                    contentType = contentTypes.Where(it => it.Namespace.EndsWith("." + componentName.Replace(".", "_"))).FirstOrDefault();
                }
                if (contentType == null)
                {
                    // typeof(object) is cached to mark a miss, so unknown names are not rescanned;
                    // callers receive null instead.
                    contentType = typeof(object);
                }

                cache.Set(key, contentType);
            }

            if (contentType != typeof(object))
            {
                return contentType;
            }
            return default;
        }

        public IDevComponentContent GetContent(string componentName)
        {
            var contentType = GetContentType(componentName);
            if (contentType != null)
            {
                // Needs a public parameterless constructor, and each call builds a new instance.
                return Activator.CreateInstance(contentType) as IDevComponentContent;
            }
            return default;
        }
    }
}
