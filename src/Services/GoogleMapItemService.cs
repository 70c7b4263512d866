/*
 * Registers the Google map page item, whose three parameters Address, Width and Height are plain
 * strings with defaults of a sample address, '100%' and '500'. Unlike the other item services, it
 * overrides no Init, so adding a map creates no config. Editability is left to the base rules.
 */
using Elvavex.WebModules.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Principal;

namespace Elvavex.WebModules.Services
{
	public class GoogleMapItemService : PageItemServiceBase<DevGoogleMap>
	{
		public const string ServiceKey = "GoogleMap";

		public GoogleMapItemService()
		{
			AddDefaultParameter("Address", "Adresa pozice na mapě", EditFieldType.String, "Městečko, Hlavní 1");
			AddDefaultParameter("Width", "Šířka mapy", EditFieldType.String, "100%");
			AddDefaultParameter("Height", "Výška mapy", EditFieldType.String, "500");
		}


		public static void Register(IServiceCollection services)
		{
			services.AddTransient<GoogleMapItemService>();
			services.AddTransient<IPageItemKeyService, GoogleMapItemService>();
		}

		public override string _DependencyKey => ServiceKey;

		/// <summary>
		/// Map items are editable by the users that may edit any page item.
		/// </summary>
		public override bool IsEditable(DynamicPageItem item, IPrincipal user)
		{
			return base.IsEditable(item, user);
		}
	}
}
