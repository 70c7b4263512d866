/*
 * Builds the state config editor: base fields minus ContentComponent, ParentConfig and MenuTitle,
 * then an InitialState lookup and a custom States editor.
 */
using Elvavex.Web.Models;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables;
using System.Collections.Generic;
using System.Linq;
using Elvavex.Web.Components.Editable;
using Elvavex.Helpers;

namespace Elvavex.WebModules.Configs;

public class StateConfigEditable : ModuleConfigEditable<Configs.StateConfig>
{
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        // ToList materializes the filtered fields so the two Add calls below can append to them.
        var cFields = base.GetFields(context).Where(it => it.Name != nameof(Configs.StateConfig.ContentComponent)).Where(it => it.Name != nameof(Configs.StateConfig.ParentConfig)).Where(it => it.Name != nameof(Configs.StateConfig.MenuTitle)).ToList();
        // The options lambda reads the edited config's current state names when invoked; with
        // States null it offers an empty list.
        cFields.Add(this.Field(it => it.InitialState).WithTitle("Initial state").WithLookupEditor(() => new StringLookupOptions(true, context.GetTarget<Configs.StateConfig>().States?.Select(it=>it.Name).ToArray() ?? new string[0] )));
		cFields.Add(this.Field(it => it.States).WithCustomEditor("StatesEditor"));
        return cFields;
    }
}
