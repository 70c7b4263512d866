/*
 * Display modes for an image, stored as fixed integer values.
 */
namespace Elvavex.WebModules.Configs
{
	public enum ImageType
	{
		PreviewOnly = 0,
		PreviewWithFullHref = 1,
		Lightbox = 2
	}
}
