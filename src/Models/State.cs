/*
 * Describes one named state, its display title and the mail configs tied to it.
 */
using Elvavex.WebModules.Configs;
using System.Text.Json.Serialization;

namespace Elvavex.WebModules.Models
{
    public class State
    {
        /// <summary>
        /// Excluded from JSON. StateEditable reads the site name through it.
        /// </summary>
        [JsonIgnore]
        public StateConfig Config { get; set; }

        public string Name { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// uuids of MailConfigItems
        /// </summary>
        public string[] MailConfigsUUIDs { get; set; }
    }
}
