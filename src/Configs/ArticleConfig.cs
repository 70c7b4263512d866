/*
 * Default settings for lists of Article content. The constructor fills in inherited values for the
 * storage folder, detail pages, lightbox and preview sizes, image placement and paging, and the
 * class adds its own tagging mode, tag list and image-side flags.
 */
using Elvavex.Config;
using Elvavex.Web.Models;
using Elvavex.WebModules.Models;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Elvavex.WebModules.Configs
{
    public class ArticleConfig : ContentConfigBase<Article>
    {
        /// <summary>
        /// Stored in JSON as the enum member name rather than its number; starts as
        /// ArticleTagging.None.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ArticleTagging TaggingType { get; set; } = ArticleTagging.None;
        public List<string> PredefinedTags { get; set; } = new List<string>();     

        public ArticleConfig()
        {
            FolderName = "Articles~default";
            HasDetail = true;
            DetailUrlFormat = "/clanek/{UserKey}";

            Lightbox = true;
            LightboxWidth = 1280;
            LightboxHeight = 720;

            PreviewWidth = 356;
            PreviewHeight = 200;

            ImageLeft = true;
            DetailImageLeft = true;

            PageSize = 10;
            PaggingType = PaggingType.Pages;
            // The only default sort is Date descending, so the newest articles come first.
            Orders = new ListOrderConfigItems()
            {          
                new ListOrderConfigItem()
                {
                    Property = "Date",
                    Ascending = false
                }
            };
        }

        public bool ImageLeft { get; set; } 
        public bool DetailImageLeft { get; set; }
    }
}
