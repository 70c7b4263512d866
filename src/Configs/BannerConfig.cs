/*
 * Banner defaults: own folder, no detail page and no lightbox, 356×200 previews and a data count
 * of 1.
 */
namespace Elvavex.WebModules.Configs;

//Banner je potomkem objektu Content

public class BannerConfig : ContentConfigBase<Elvavex.WebModules.Models.Banner>
{
    public BannerConfig()
    {
        FolderName = "Banners~default";
        HasDetail = false;
        Lightbox = false;
        LightboxWidth = 1280;
        LightboxHeight = 720;
        PreviewWidth = 356;
        PreviewHeight = 200;
        DataCount = 1;
    }
}
