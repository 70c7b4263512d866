/*
 * Edits the form module config purely through the inherited behaviour.
 */
using Elvavex.WebModules.Configs;

namespace Elvavex.WebModules.Editables
{
    public class FormPostedConfigEditable : ModuleConfigEditable<FormPostedConfig>
    {
        
    }
}
