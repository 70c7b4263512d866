/*
 * Models list ordering as property and direction pairs with value equality: two items are equal
 * when Property and Ascending both match, and two lists are equal when they hold equal items in
 * the same order. ListOrderConfigItemEditParam hands a content config to an editor control.
 */
using Elvavex.Contents;
using Elvavex.Web.Services.Editable;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using Elvavex.Helpers;
using Elvavex.Sites;
using System.Linq;

namespace Elvavex.WebModules.Configs;

public class ListOrderConfigItem
{
    public string Property { get; set; }
    public bool Ascending { get; set; }

    public override bool Equals(object obj)
    {
        // Any other type, null included, is unequal.
        if (obj is not ListOrderConfigItem other) return false;
        return other.Property == Property && other.Ascending == Ascending;
    }
    public override int GetHashCode()
    {
        // Built from the same values as Equals, so equal items hash alike.
        return (Property?.GetHashCode() ?? 0) + 7 * Ascending.GetHashCode();
    }
}

public class ListOrderConfigItems : List<ListOrderConfigItem>
{
    public override bool Equals(object obj)
    {
        if (obj is not ListOrderConfigItems other) return false;
        // SequenceEqual uses the item Equals, so order matters: [A asc, B desc] differs from [B
        // desc, A asc].
        return this.SequenceEqual(other);
    }
    public override int GetHashCode() => base.GetHashCode();
}

public class ListOrderConfigItemEditParam : IControlParam
{
    public IModuleContentConfig ModuleContentConfig { get; set; }
}
