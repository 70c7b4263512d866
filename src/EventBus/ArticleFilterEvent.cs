/*
 * Carries an article filter by year, month and tags, keyed for event routing. Zero in Year or
 * Month means that part is unset.
 */
using Elvavex.Web.Models;

namespace Elvavex.WebModules.EventBus
{
    public class ArticleFilterEvent : IComponentModel, IKeyModel
    {
        public string Key { get; set; }

        public int Year { get; set; } = 0;
        public int Month { get; set; } = 0;
        public string[] FilterByTags { get; set; }

        /// <summary>
        /// Tags are not compared, so a change in FilterByTags alone does not count as a change.
        /// </summary>
        public virtual bool IsChanged(ArticleFilterEvent prev)
        {
            return Year != prev.Year || Month != prev.Month;
        }

        /// <summary>
        /// Tags are ignored here too, so a filter holding only tags still counts as empty.
        /// </summary>
        public bool IsEmpty { get => Year == 0 && Month == 0; }
        public string GetMonthName(int month = 0)
        {
            // Passing 0 selects this event's Month. The resolved month must be in 1..12, as the
            // DateTime constructor requires.
            month = month == 0 ? Month : month;

            // Only the month of this date is used. The year and day merely complete a valid date.
            DateTime someDate = new DateTime(2010, month, 1);
            return someDate.ToString("MMMM", System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
