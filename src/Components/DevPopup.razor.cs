/*
 * Shows a configurable popup (a linked image, a plain image or markup text, plus a close button)
 * and, for admins, a small bar to edit the popup or show it again. OnInitializedAsync decides
 * whether the popup is showing. It first reuses state persisted during prerender; otherwise,
 * inside the FromDate–ToDate window, it reads a cookie. The cookie name comes from getPersistKey
 * and is shared by reading, persisting, closing and re-showing. close() writes the cookie so the
 * popup stays hidden, while showPopup deletes it and reloads the page so initialization runs
 * again.
 */
using System;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.WebModules.Configs;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Http;

namespace Elvavex.WebModules.Components;
public class DevPopup : FrontComponentConfigBase<PopupConfig>
{
#region properties
	private PopupConfig config;
	private PopupState popupState = null;

	public class PopupState : IComponentModel
	{
		public bool Popped { get; set; }
		public bool IsEmpty { get; } = false;
	}
#endregion	
#region rendering	

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// Nothing is rendered unless the popup is popped or the user may administer it (any admin,
		// or only sysadmins when SysadminOnly is set).
		if ((Config != null && ((!Config.SysadminOnly && isAdmin) || isSysadmin)) || (popupState?.Popped ?? false))
		{
			__builder.AddContent(0, this.RenderContent(popupState,renderComponent(),null));
		}
	}
	protected override async Task OnInitializedAsync()
	{
		await base.OnInitializedAsync();
		// The date window and cookie hours are read from this field, while rendering reads Config
		// directly.
		config = Config.AsActualOrCreate(null);
		// When prerender stored a state, it is reused and the cookie and date checks are skipped,
		// so both render passes agree.
		if (!PrerenderState.TryTakeFromJson(getPersistKey(), out popupState))
		{
			if (config.FromDate != null || config.ToDate != null)
			{
				var now = DateTime.Now;
				// Comparisons with a null DateTime? are false, so a popup with only one of the two
				// dates set never pops here.
				if (now >= config.FromDate && now <= config.ToDate)
				{
					try
					{
						// A missing cookie value fails the pattern match and leaves popupState
						// null; an existing cookie holds false, giving Popped = false.
						if (await stateManager.GetCookieAsync<bool?>(getPersistKey(),null,false) is bool popped)
							popupState = new PopupState{ Popped = popped };
					}
					catch (Exception e)
					{
						DebugHelper.Debug(this, $"ERROR deserialize popup state: {e.Message}");
					}
					// No cookie yet, so the popup is shown. Unless MustCloseWithButton is set, the
					// false cookie is written at once, so the next page load stays quiet;
					// otherwise only close() writes it.
					if (popupState == null)
					{

						popupState = new PopupState { Popped = true };
						if (!Config.MustCloseWithButton)
							await setCookies();
					}
				}
			}
		}
		await InvokeAsync(StateHasChanged);
	}
	/// <summary>
	/// Outside the date window popupState stays null, and nothing is persisted.
	/// </summary>
	protected override async Task persistDataInPrerender()
	{
		if (popupState != null)
			PrerenderState.PersistAsJson(getPersistKey(),popupState);
	}

	/// <summary>
	/// The title is part of the key, so renaming the popup makes older cookies no longer match and
	/// the popup shows again.
	/// </summary>
	protected virtual string getPersistKey()
	{
		return $"Popup_{ModuleKey}_{(Config?.Title ?? "").FormatAsClassname()}";
	}

	protected virtual RenderFragment<PopupState> renderComponent()
	{
		// The parameter s is ignored; the popupState field drives the choice between popup and
		// admin bar.
		return (s) => __builder2 =>
		{
			if (popupState?.Popped??false)
			{
				__builder2.OpenElement(1, "div");
				__builder2.AddAttribute(2, "class", $"pop-component pop-{ModuleKey.ToLower().FormatAsClassname()} {Config.ClassName}");
				__builder2.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Config.CloseEverywhere ? close() : Task.CompletedTask));
				__builder2.OpenElement(4, "div");
				__builder2.AddAttribute(5, "class", "pop-obsah");
				__builder2.OpenElement(6, "div");
				__builder2.AddAttribute(7, "class", "pop-odsazeni");
				// An image takes priority, and Text is shown only when Image is blank.
				if (!string.IsNullOrWhiteSpace(Config.Image))
				{
					if (!string.IsNullOrWhiteSpace(Config.Link))
					{
						__builder2.OpenElement(8, "a");
						__builder2.AddAttribute(9, "href", Config.Link);
						__builder2.AddAttribute(10, "title", Config.Title);
						__builder2.OpenElement(11, "img");
						__builder2.AddAttribute(12, "src", Config.Image);
						__builder2.AddAttribute(13, "alt", Config.Title);
						__builder2.CloseElement();
						__builder2.CloseElement();
					}
					else
					{
						__builder2.OpenElement(14, "img");
						__builder2.AddAttribute(15, "src", Config.Image);
						__builder2.AddAttribute(16, "alt", Config.Title);
						__builder2.CloseElement();
					}
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(Config.Text))
					{
						__builder2.OpenElement(17, "div");
						__builder2.AddAttribute(18, "class", "p-txt");
						// Text is inserted as raw markup, not HTML-encoded.
						__builder2.AddContent(19, (MarkupString)Config.Text);
						__builder2.CloseElement();
					}
				}
				__builder2.AddMarkupContent(20, "<div class=\"cl\"></div>\r\n");
				__builder2.OpenElement(21, "button");
				__builder2.AddAttribute(22, "class", "p-btn p-close");
				__builder2.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
				__builder2.AddContent(24, Config.ButtonTitle.IsNullOrEmpty("Zavřít",true));
				__builder2.CloseElement();
				__builder2.CloseElement();
				__builder2.CloseElement();
				__builder2.CloseElement();
			}
			else if (Config != null && ((!Config.SysadminOnly && isAdmin) || isSysadmin)) 
			{
				__builder2.OpenElement(25, "div");
				__builder2.AddAttribute(26, "class", "popup-admin");
				__builder2.OpenElement(27, "button");
				__builder2.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await editConfig()));
				__builder2.AddContent(29, "Upravit popup");
				__builder2.CloseElement();
				__builder2.AddMarkupContent(30, "\r\n");
				__builder2.OpenElement(31, "button");
				__builder2.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showPopup));
				__builder2.AddContent(33, "Zobrazit popup");
				__builder2.CloseElement();
				__builder2.CloseElement();
			}
		};
	}

	/// <summary>
	/// Reached only from the popped branch, where popupState is already set.
	/// </summary>
	protected virtual async Task close()
	{
		popupState.Popped = false;
		await setCookies();
		await InvokeAsync(StateHasChanged);
	}
	
	private async Task setCookies()
	{
		await stateManager.SetCookieAsync(getPersistKey(),false, opts =>
		{
			// With CookieHours 0 or less the options are left as they are. For example,
			// CookieHours = 24 gives MaxAge of one day and Expires now + 24 h.
			if (config.CookieHours > 0)
			{
				opts.MaxAge = TimeSpan.FromHours(config.CookieHours);
				opts.Expires = DateTimeOffset.Now.AddHours(config.CookieHours);
			}
		});
	}
	
	/// <summary>
	/// Deleting the cookie and forcing a full reload makes OnInitializedAsync find no cookie, so
	/// the popup pops again if today is within the date window.
	/// </summary>
	private async Task showPopup(MouseEventArgs e)
	{
		await stateManager.DeleteCookieAsync(getPersistKey());
		navigationManager.NavigateTo(rawUrl, true);
	}
	#endregion
}
