/*
 * Gallery image defaults: lightbox at 1280×720, 356×200 previews, captions after the image, and
 * page-based paging of 50 images.
 */
using Elvavex.Contents;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Configs;

public class GalleryConfig : ContentConfigBase<GalleryImage>
{
    public ImageCaptionPosition CaptionPosition { get; set; }

    public GalleryConfig()
    {
        FolderName = "Galeries~default";
        HasDetail = false;
        Lightbox = true;
        LightboxWidth = 1280;
        LightboxHeight = 720;
        PreviewWidth = 356;
        PreviewHeight = 200;
        CaptionPosition = ImageCaptionPosition.After;
        PageSize = 50;
        PaggingType = PaggingType.Pages;
        // Galleries sort by Sequence ascending unless another order is configured.
        Orders = new ListOrderConfigItems()
        {
            new ListOrderConfigItem()
            {
                Property = "Sequence",
                Ascending = true
            }
        };
    }
}
