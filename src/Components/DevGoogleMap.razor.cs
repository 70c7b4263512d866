/*
 * Shows an embedded map of Address in an iframe, wrapped in a div that carries the component's
 * edit classes.
 */
using Elvavex.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Net;

namespace Elvavex.WebModules.Components
{
    /// <summary>
    /// Zobrazi mapu
    /// </summary>
    public class DevGoogleMap : FrontComponentBase
    {
        /// <summary>
        /// Adresa
        /// </summary>
        [Parameter]
        public string Address { get; set; }
        /// <summary>
        /// Sirka prvku
        /// </summary>
        [Parameter]
        public string Width { get; set; }
        /// <summary>
        /// Vyska prvku
        /// </summary>
        [Parameter]
        public string Height { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", GetEditClasses());
            __builder.OpenElement(2, "iframe");
            // Width and Height are passed through as attribute text, so values such as "80%" or
            // "400" work as given; empty values fall back to 100% and 500.
            __builder.AddAttribute(3, "width", string.IsNullOrEmpty(Width) ? "100%" : Width);
            __builder.AddAttribute(4, "height", string.IsNullOrEmpty(Height) ? "500" : Height);
            __builder.AddAttribute(5, "frameborder", "0");
            __builder.AddAttribute(6, "scrolling", "no");
            __builder.AddAttribute(7, "marginheight", "0");
            __builder.AddAttribute(8, "marginwidth", "0");
            // The address is URL-encoded into the query, so "Main St 1" becomes "Main+St+1"; zoom
            // level 13 and embed output are fixed.
            __builder.AddAttribute(9, "src", "https://maps.google.com/maps?q=" + WebUtility.UrlEncode(Address) + "&t=&z=13&ie=UTF8&iwloc=&output=embed");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
