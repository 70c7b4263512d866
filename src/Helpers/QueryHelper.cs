/*
 * Applies a configured list of sort keys to a query, one key after another.
 */
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;
using System.Linq.Expressions;

namespace Elvavex.WebModules.Helpers
{
    public static class QueryHelper
    {
        public static IQueryable<TContent> SortQuery<TContent>(this IQueryable<TContent> q, ListOrderConfigItems orders) where TContent : class
        {
            IOrderedQueryable<TContent> ordered = null;
            // Entries with an empty property name are skipped. ToMemberOf turns each property name
            // into a key selector.
            foreach (var order in orders.Where(it => !string.IsNullOrEmpty(it.Property)))
            {
                // The first usable entry starts the ordering, and later entries refine it. For
                // example, Date descending then Title ascending gives
                // OrderByDescending(Date).ThenBy(Title).
                if (ordered == null)
                    ordered = order.Ascending ? q.OrderBy(order.Property.ToMemberOf<TContent>()) : q.OrderByDescending(order.Property.ToMemberOf<TContent>());
                else
                    ordered = order.Ascending ? ordered.ThenBy(order.Property.ToMemberOf<TContent>()) : ordered.ThenByDescending(order.Property.ToMemberOf<TContent>());
            }
            // When no entry has a property, the query is returned unsorted.
            return ordered ?? q;
        }

    }
}
