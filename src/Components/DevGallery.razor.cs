/*
 * Renders a photo gallery of GalleryImage records inside the base content component, with an edit
 * menu for uploading photos, deleting all of them and downloading them as a zip. Initialization
 * sets the titles, switches off the base list and add features, and installs a filter that narrows
 * the data to one parent content when a parent is configured or passed in. Each data reload wraps
 * the loaded Data in a new GalleryModel, which BuildRenderTree hands to RenderContent together
 * with the item-list fragment and the menu fragment. Uploads stamp the same parent UUID that the
 * filter reads, so new photos appear after the reload that follows each upload. After a render,
 * the lightbox script is started once per component when the config enables it.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.WebModules.UploadLibrary;
using Elvavex.WebModules.UploadLibrary.Interfaces;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.WebModules.Components
{
    /// <summary>
    /// Komponenta vykreslující galerii fotografií je napojena na datový model GalleryImage
    /// </summary>
    public class DevGallery : FrontComponentContentBase<GalleryConfig, GalleryImage>
    {
        /// <summary>
        /// Priznak, ze je inicializovany lightbox
        /// </summary>
        [Parameter]
        public bool LightboxInitialized { get; set; } = false;

        /// <summary>
        /// Model galerie, obsahuje seznam fotografii
        /// </summary>
        public GalleryModel Model { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The model, the item-list fragment and the menu fragment are built anew on each
            // render, so the menu's delete and download buttons follow the current item count.
            __builder.AddContent(0, RenderContent<GalleryModel>(Model, renderComponent(), renderMenu()));
        }

        public override string GetEditClasses() => "gallery " + base.GetEditClasses();
        protected override ItemEditButtons getItemEditButtons(GalleryImage item) => ItemEditButtons.Edit | ItemEditButtons.Delete | ItemEditButtons.Publish;

        protected override async Task OnInitializedAsync()
        {
            this.EditTitle = "Fotografie";
            base.menuTitle = "Galerie";

            // Listing and the base add action are turned off; photos are added through the upload
            // button in renderMenu instead.
            AllowList = false;
            AllowAdd = false;
            // A gallery under a parent content (an article's detail) lists only that content's
            // photos, the parent that the upload stamps on them.
            CustomDataFilter = (ctx, q) =>
            {
                // With neither a parent config nor a ParentUUID parameter, the query is left
                // unfiltered and shows photos of every parent.
                if (string.IsNullOrEmpty(Config.ParentConfig) && ParentUUID == null) return q;
                // A ParentUUID parameter wins over the UUID resolved from the parent config, which
                // is the same precedence doUpload uses when stamping new photos.
                var parentUUID = ParentUUID ?? moduleManager.GetParentContentUUID(Config.ParentConfig);
                return q.Where(it => it.ParentUUID == parentUUID);
            };

            // The titles, flags and filter are assigned before the base initialization runs, so
            // they are already in place for anything it does.
            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs after every render but calls the script only once; while Config is still null
            // the check simply waits for a later render.
            if (!LightboxInitialized && this.Config != null && this.Config.Lightbox)
            {
                LightboxInitialized = true;
                // The selector matches the anchors that RenderItem marks with the same lightbox
                // id, so the script binds to this gallery's links.
                await jsRuntime.InvokeAsync<string>("lightbox", $"[data-lightbox=\"{GetLightboxId()}\"]");
            }
        }
        protected override async Task reloadData(bool invokeStateChanged = true)
        {
            // The base reload is told not to re-render, because Model is only rebuilt afterwards
            // and an earlier render would show the previous Model.
            await base.reloadData(false);

            Model = new GalleryModel()
            {
                Items = Data
            };

            // Callers that pass false refresh the UI themselves.
            if (invokeStateChanged)
                await InvokeAsync(StateHasChanged);
        }

        #region Akce

        protected async Task deleteItems()
        {

            // The callback runs on any answer; only Yes deletes, but the data is reloaded either
            // way and true is returned to the modal.
            await modalService.ShowConfirmAsync("Smazat galerii", "Opravdu chcete smazat celou galerii? Tato volba je nevratná!",
                 async b =>
                 {
                     if (b == ModalButtonType.Yes)
                     {
                         //Smazani všech fotografii
                         foreach (var image in await getData(null, false, -1))
                             PersistableHelper.Delete(image);
                     }

                     await reloadData();
                     return true;
                 });
        }
        protected async Task downloadItems()
        {
            // Items are read before the progress modal opens, so photos uploaded while the archive
            // is being built are not included.
            var allItems = await getData(null, false, -1);

            var progress = await modalService.ShowProgressAsync("Vytvářím archiv...");
            await progress.Init(-1, 0);

            // Each download gets its own folder, so downloads running at once never share a file.
            string url = $"/tmp/{Guid.NewGuid():N}/download.zip";

            try
            {
                System.IO.FileInfo fi = null;
                try
                {
                    // The virtual path is mapped to a physical file, and its folder is created on
                    // demand because each download's folder is new.
                    fi = new System.IO.FileInfo(Environment.Current.MapVirtualPath(url));
                    if (!fi.Directory.Exists)
                        fi.Directory.Create();

                    // Disposing the archive at the end of the using block finishes writing the zip
                    // before the browser is pointed at it.
                    using (var zip = System.IO.Compression.ZipFile.Open(fi.FullName, System.IO.Compression.ZipArchiveMode.Create))
                    {
                        foreach (var item in allItems)
                        {
                            var path = Environment.Current.MapVirtualPath(item.Image);
                            // Photos whose files are missing on disk are skipped rather than
                            // failing the whole archive; each entry is named after the file alone,
                            // without its folder.
                            if (System.IO.File.Exists(path))
                                zip.CreateEntryFromFile(path, System.IO.Path.GetFileName(path), System.IO.Compression.CompressionLevel.Fastest);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Clearing url stops the browser from opening an incomplete archive once the
                    // error has been shown.
                    url = null;
                    await modalService.ShowExceptionAsync(ex, $"Nebylo možné smazat soubor 'download.zip'. ({ex.Message})", true);
                }
            }
            finally
            {
                // The progress display and the modal are closed whether or not the archive was
                // built.
                await progress.Finish();
                await modalService.CloseAsync(ModalButtonType.Cancel);
            }

            // Opens the archive's virtual URL in a new browser tab through window.open.
            if (!string.IsNullOrEmpty(url))
                await jsRuntime.InvokeVoidAsync("open", url, "_blank");

        }

        protected async Task doUpload(IFileUploadInfo file)
        {
            try
            {
                // The title defaults to the file name without its extension, so "beach.jpg"
                // becomes "beach".
                var image = new GalleryImage()
                {
                    Repository = Config.RepositoryName,
                    FolderName = Config.FolderName,
                    Title = System.IO.Path.GetFileNameWithoutExtension(file.Name)
                };

                // Both assignments can run; the ParentUUID parameter is applied second and
                // overrides the UUID from the parent config, matching the data filter.
                if (!string.IsNullOrEmpty(Config.ParentConfig))
                    image.ParentUUID = moduleManager.GetParentContentUUID(Config.ParentConfig);

                if (ParentUUID != null)
                    image.ParentUUID = ParentUUID;

                using (var ctx = RepositoryDbContext.Create(Config.RepositoryName))
                {
                    // Sequence numbers are looked up among photos of the configured folder, or
                    // among all photos when no folder is set.
                    var q = ctx.Set<GalleryImage>()
                        .Where(it => string.IsNullOrEmpty(Config.FolderName) || Config.FolderName == it.FolderName)
                        .Select(it => it.Sequence);

                    // The new photo goes after the highest existing sequence: with sequences 1, 2
                    // and 5 it gets 6, and an empty folder starts at 1.
                    image.Sequence = q.Any() ? (q.Max() + 1) : 1;

                    using (var ms = new MemoryStream())
                    {
                        // The whole upload is buffered in memory before SetFile stores it against
                        // the Image property under the original file name.
                        await file.WriteToStreamAsync(ms);
                        image.SetFile(it => it.Image, ms, file.Name);

                        ctx.Save(image);
                    }
                }

                await reloadData();
            }
            catch (Exception ex)
            {
                // Any failure while creating, saving or reloading is shown in an exception dialog
                // instead of reaching the upload component.
                await modalService.ShowExceptionAsync(ex);
            }
        }

        #endregion

        #region Renderovani

        protected virtual RenderFragment renderTitle(GalleryImage obj) => (__builder2) =>
        {
            __builder2.OpenElement(1, "div");
            __builder2.AddAttribute(2, "class", "title");
            // With detail pages enabled the title links to the item's detail URL; otherwise it is
            // plain text.
            if (Config.HasDetail)
            {
                __builder2.OpenElement(3, "a");
                __builder2.AddAttribute(4, "href", GetDetailUrl(obj, site));
                __builder2.AddContent(5, obj.Title);
                __builder2.CloseElement();
            }
            else
            {
                __builder2.AddContent(6, obj.Title);
            }
            __builder2.CloseElement();
        };

        protected virtual RenderFragment renderMenu() => (__builder2) =>
        {
            // The upload button is always rendered; the delete and download buttons appear only
            // when the model holds at least one item.
            __builder2.OpenElement(8, "component-button");
            __builder2.AddAttribute(9, "class", "add");
            __builder2.OpenComponent<MultifileUpload>(10);
            // Each uploaded file triggers doUpload, which saves the file and then reloads the
            // gallery.
            __builder2.AddComponentParameter(11, "OnUpload", EventCallback.Factory.Create<IFileUploadInfo>(this, doUpload));
            __builder2.CloseComponent();
            __builder2.CloseElement();

            if (Model?.Items?.Any() == true)
            {
                __builder2.OpenElement(12, "component-button");
                __builder2.AddAttribute(13, "class", "delete");
                __builder2.AddAttribute(14, "title", "Odstranit všechny fotografie");
                __builder2.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, deleteItems));
                __builder2.AddContent(16, "delete all");
                __builder2.CloseElement();

                __builder2.OpenElement(17, "component-button");
                __builder2.AddAttribute(18, "class", "download");
                __builder2.AddAttribute(19, "title", "Stáhnout všechny fotografie");
                __builder2.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, downloadItems));
                __builder2.AddContent(21, "download all");
                __builder2.CloseElement();
            }

        };

        protected virtual RenderFragment<GalleryModel> renderComponent()
        {
            // Passes RenderItem alongside a callback to a template's TemplateItemRender;
            // customRender decides which of the two renders each item.
            var itemRenderer = customRender<GalleryImage, IDevComponentTemplateItem<GalleryImage>>((c, t) => t.TemplateItemRender(c), RenderItem);

            return (model) => (__builder2) =>
            {
                //Items list
                if (model?.Items != null)
                {
                    // An empty list shows the empty-list message and still renders an empty
                    // gallery-items container below it.
                    if (!model.Items.Any())
                    {
                        __builder2.OpenElement(22, "div");
                        __builder2.AddAttribute(23, "class", "empty-list");
                        __builder2.AddContent(24, Label("Gallery_empty", "Bohužel nebyla nalezena žádná fotografie."));
                        __builder2.CloseElement();
                    }

                    __builder2.OpenElement(25, "div");
                    __builder2.AddAttribute(26, "class", "gallery-items");
                    foreach (var item in model.Items)
                    {
                        __builder2.AddContent(27, itemRenderer(item));
                    }
                    __builder2.CloseElement();
                }

                __builder2.AddContent(28, Paging(model.Items, "pages-gallery"));
            };
        }

        public virtual RenderFragment RenderItem(GalleryImage obj) => (__builder2) =>
        {
            __builder2.OpenElement(30, "div");
            __builder2.AddAttribute(31, "class", GetItemClass(obj, -1, "gallery-") + " edit-hover");
            // Keying by UUID keeps each element tied to its photo when items are reordered or
            // removed.
            __builder2.SetKey(obj.UUID);

            __builder2.AddContent(32, EditItemMenu(obj));

            // Before puts the title above the image and After puts it below; any other value
            // renders no title.
            if (Config.CaptionPosition == ImageCaptionPosition.Before)
            {
                __builder2.AddContent(33, renderTitle(obj));
            }

            __builder2.OpenElement(34, "div");
            __builder2.AddAttribute(35, "class", "image1");
            if (Config.Lightbox)
            {
                // The title and text are stripped of HTML and the text is wrapped in a div, so
                // title "Sea" and text "Evening" give "Sea<div>Evening</div>".
                var captionText = obj.Title == null ? null : StringHelper.RemoveHtml(obj.Title);
                if (!string.IsNullOrEmpty(obj.Text))
                    captionText += "<div>" + StringHelper.RemoveHtml(obj.Text) + "</div>";

                __builder2.OpenElement(36, "a");
                __builder2.AddAttribute(37, "data-lightbox", GetLightboxId());
                __builder2.AddAttribute(38, "title", obj.Title);
                __builder2.AddAttribute(39, "data-caption", captionText);
                // The link points to a cached image at the lightbox size while the thumbnail uses
                // the preview size; a null Image is passed as an empty string.
                __builder2.AddAttribute(40, "href", imageService.GetCachedImageUrl(obj.Image ?? "", Config.LightboxWidth, Config.LightboxHeight));
                // The thumbnail is drawn only when the image exists, so a missing file leaves an
                // empty link.
                if (imageService.ImageExist(obj.Image))
                {
                    __builder2.AddContent(41, ImageTagHelper.Create(obj.Image, Config.PreviewWidth, Config.PreviewHeight, obj.Alt, obj.Title).SetTitle(obj.Title).Render());
                }
                __builder2.CloseElement();
            }
            else
            {
                if (imageService.ImageExist(obj.Image))
                {
                    __builder2.AddContent(42, ImageTagHelper.Create(obj.Image, Config.PreviewWidth, Config.PreviewHeight, obj.Alt, obj.Title).SetTitle(obj.Title).Render());
                }
            }
            __builder2.CloseElement();

            if (Config.CaptionPosition == ImageCaptionPosition.After)
            {
                __builder2.AddContent(43, renderTitle(obj));
            }

            __builder2.AddMarkupContent(44, "<div class=\"cl\"></div>");
            __builder2.CloseElement();
        };

        #endregion
    }
}
