/*
 * Builds the ordered list of fields that an admin form shows for a module configuration. GetFields
 * reads the target from the EditableContext twice: typed as T for the fields every module shares,
 * and untyped to add further groups by runtime type. A form-post config and a content config get
 * mutually exclusive groups. The content view and state fields follow for any target, and at most
 * one of the article, gallery, tree or menu groups can be added on top.
 */
namespace Elvavex.WebModules.Editables;

using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Editables.Editors;
using Elvavex.WebModules.Editables.Options;
using Elvavex.WebModules.Models;
using Elvavex.Web;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Editable.Options;
using Elvavex.Web.Services.Editable;
using Elvavex.Web.Services;
using Elvavex.Contents;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;

/// <summary>
/// Generic over the config type so the shared fields bind to T with typed expressions, while
/// type-specific fields name their interface or class explicitly.
/// </summary>
public class ModuleConfigEditable<T> : EditableBase<T> where T : IModuleConfig
{

	/// <summary>
	/// An iterator, so fields come out lazily in yield order and the type checks run only while the
	/// caller enumerates.
	/// </summary>
	public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
	{
		// May be null; the checks below then fall back to an editable key and the "base" site.
		var cfg = context.GetTarget<T>();

		// Once a config has a non-blank key, the key becomes read-only, so a new config can name
		// itself but a saved one cannot be renamed here; a null or blank posted value fails
		// validation.
		yield return this.Field(it => it.ModuleKey)
			.WithTitle("ModuleKey")
			.WithEditor(
				cfg != null && !string.IsNullOrWhiteSpace(cfg.ModuleKey)
				? EditFieldType.ReadOnlyte
				: EditFieldType.Text
			)
			.WithValidation((fi, value, target) => !string.IsNullOrWhiteSpace((string?)value), "Název modulu musí být zadán");

		yield return this.Field(it => it.SiteName)
			.WithTitle("Site")
			.WithEditor(EditFieldType.ReadOnlyte);

		yield return this.Field(it => it.ParentConfig)
			.WithTitle("Parent module")
			.WithLookupEditor(() => new ModuleConfigLookupOptions(cfg?.SiteName ?? "base"));

		yield return this.Field(it => it.MenuTitle)
			.WithTitle("Admin menu title")
			.WithEditor(EditFieldType.Text);

		// Untyped target for the runtime type tests below; cfg is only the T view of it.
		var target = context.Target;

		//! Editable FormPosted - PostConfig
		if (target is FormPostedConfig postConfig)
		{
			// Because the content branch below is an else-if, a form-post target gets only
			// repository and folder from the content fields, without sort order, paging or preview
			// settings.
			yield return this.Field<FormPostedConfig>(it => it.SaveForm)
				.WithTitle("Save form")
				.WithEditor(EditFieldType.Checkbox);

			yield return this.Field<IModuleContentConfig>(it => it.RepositoryName)
				.WithTitle("Repository")
				.WithEditor<RepositorySelect>();

			yield return this.Field<IModuleContentConfig>(it => it.FolderName)
				.WithTitle("Folder")
				.WithEditor(EditFieldType.Text);
			
			yield return this.Field<FormPostedConfig>(it => it.ResetForm)
				.WithTitle("Clear form after post")
				.WithEditor(EditFieldType.Checkbox);

			yield return this.Field<FormPostedConfig>(it => it.AntibotType)
				.WithTitle("Bot protection")
				.WithEnumEditor<AntibotType>();

			yield return this.Field<FormPostedConfig>(it => it.ClientMessage)
				.WithTitle("Client message after post")
				.WithEditor(EditFieldType.Text);


			yield return this.Field<FormPostedConfig>(it => it.RedirectUrl)
				.WithTitle("Redirect url after post", "Url should be formated with posted model. Should be realative or absolute url. For page reload use '.'")
				.WithEditor(EditFieldType.Text);


			//? Lookup Email configurations
			yield return this.Field<FormPostedConfig>(it => it.MailConfigsUUIDs)
				.WithTitle("Mails")
				.WithMultiLookupEditor(() =>
				{
					// Resolved when the lookup is opened, not when the field list is built.
					var repo = Environment.GetService<IPersistableService<MailConfig>>();
					return new SitePersistableLookupOptions<MailConfig>(repo)
					{
						GetSiteName = () => (context.Target as FormPostedConfig)?.SiteName ?? "base",
						AllowNull = false,
						MultiValueConverter  = e => e.Cast<string>().ToArray()
					};
				});

			// Offers the runtime type name of each FormPosted descendant as both value and title,
			// so the stored ContentType is a plain class name; the filter argument is ignored.
			yield return this.Field<FormPostedConfig>(it => it.ContentType)
				.WithTitle("Type of Content to save")
				.WithEditor(EditFieldType.Select)
				.WithSelectItems((t, f, filter) =>
					ContentBase.Descendants<FormPosted>() //!Theese contents can be stored.
						.Select(it => it.GetType() )
						.Select(it => new FieldSelectItem { 
							Value = it.Name , 
							Title = it.Name
						})
				);
		}


		//! Editable repository
		else if (target is IModuleContentConfig contentConfig)
		{
			yield return this.Field<IModuleContentConfig>(it => it.RepositoryName)
				.WithTitle("Repository")
				.WithEditor<RepositorySelect>();

			yield return this.Field<IModuleContentConfig>(it => it.FolderName)
				.WithTitle("Folder")
				.WithEditor(EditFieldType.Text);

			yield return this.Field<IModuleContentConfig>(it => it.Orders)
				.WithTitle("Sort order")
				.WithCustomEditor("ListOrderConfigItems", new ListOrderConfigItemEditParam() { 
					ModuleContentConfig = contentConfig , 
				});

			yield return this.Field<IModuleContentConfig>(it => it.PageSize)
				.WithTitle("Page size", "If Page size is zero then paging is disabled")
				.WithEditor(EditFieldType.Nummeric);

			yield return this.Field<IModuleContentConfig>(it => it.PageParamName)
				.WithTitle("Page param name");

			yield return this.Field<IModuleContentConfig>(it => it.PaggingType)
				.WithEnumEditor<PaggingType>()
				.WithTitle("Page type");

			yield return this.Field<IModuleContentConfig>(it => it.DataCount)
				.WithTitle("Data count", "Limit count of records. If zero then is disabled")
				.WithEditor(EditFieldType.Nummeric);

			yield return this.Field<IModuleContentConfig>(it => it.HasDetail)
				.WithTitle("Has detail")
				.WithEditor(EditFieldType.Checkbox);

			yield return this.Field<IModuleContentConfig>(it => it.DetailUrlFormat)
				.WithTitle("Detail url format")
				.WithEditor(EditFieldType.Text);

			yield return this.Field<IModuleContentConfig>(it => it.PreviewWidth)
				.WithTitle("Preview width")
				.WithEditor(EditFieldType.Nummeric);

			yield return this.Field<IModuleContentConfig>(it => it.PreviewHeight)
				.WithTitle("Preview height")
				.WithEditor(EditFieldType.Nummeric);

			yield return this.Field<IModuleContentConfig>(it => it.Lightbox)
				.WithTitle("Generate lightbox")
				.WithEditor(EditFieldType.Checkbox);

			yield return this.Field<IModuleContentConfig>(it => it.LightboxWidth)
				.WithTitle("Lightbox width")
				.WithEditor(EditFieldType.Nummeric);

			yield return this.Field<IModuleContentConfig>(it => it.LightboxHeight)
				.WithTitle("Lightbox height")
				.WithEditor(EditFieldType.Nummeric);
		}

		//? Edit Content component
		yield return this.Field<IModuleContentConfig>(it => it.ContentComponent)
				.WithTitle("Content view")
				.WithLookupEditor(() => Environment.GetService<ContentComponentLookupOptions>());

		//! IStateConfigReference
		if (context.Target is IStateConfigReference) {
			// Added whenever the target implements IStateConfigReference, whatever branch matched
			// above.
			yield return this.Field<IStateConfigReference>(it => it.StateConfigUUID)
				.WithTitle("States")
				.WithCustomEditor("StatesConfigEditor");
		}

		// The checks from here on are independent of the FormPosted and content branches above, so
		// one target can get fields from both groups.
		// * Editable - Article modules
		if (target is ArticleConfig articleConfig) {

			// Article, gallery, tree and menu form an else-if chain tested in this order, so at
			// most one of these groups is added.
			yield return this.Field<ArticleConfig>(it => it.ImageLeft)
				.WithTitle("Item image left")
				.WithEditor(EditFieldType.Checkbox);
			
			yield return this.Field<ArticleConfig>(it => it.DetailImageLeft)
				.WithTitle("Detail image left")
				.WithEditor(EditFieldType.Checkbox);
			
		}

		else if (target is GalleryConfig galleryConfig) {

			yield return this.Field<GalleryConfig>(it => it.CaptionPosition)
				.WithTitle("Image caption position")
				.WithEnumEditor<ImageCaptionPosition>();

		}

		else if (target is TreeConfig treeConfig) {

			yield return this.Field<TreeConfig>(it => it.TreeType)
				.WithTitle("Type of tree")
				.WithEnumEditor<TreeType>();

		}

		else if (target is MenuConfig menuConfig) {

			// Menus get a layout for newly created pages and a root page, each picked with its own
			// select editor.
			yield return this.Field<MenuConfig>(it => it.NewPageLayout)
				.WithTitle("New page layout")
				.WithEditor<LayoutSelect>();

			yield return this.Field<MenuConfig>(it => it.RootPage)
				.WithTitle("Root page")
				.WithEditor<PageSelect>();

		}

    }
}
