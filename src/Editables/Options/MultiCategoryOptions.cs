/*
 * Bundles a TreeConfig, a module content config and a category key; the constructor does not set
 * the key, which stays "multicategory" unless it is assigned later.
 */
using Elvavex.WebModules.Configs;
using System.Linq.Expressions;

namespace Elvavex.WebModules.Editables.Options
{
    public class MultiCategoryOptions
    {
        public TreeConfig TreeConfig { get; set; }
        public IModuleContentConfig Config { get; set; }
        public string CategoryKey { get; set; } = "multicategory";

        public MultiCategoryOptions(TreeConfig treeConfig, IModuleContentConfig config)
        {
            TreeConfig = treeConfig;
            Config = config;
        }


    }
}
