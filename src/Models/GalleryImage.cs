/*
 * Gallery image content type in the "base" repository with title, image, text and a TreeUUID
 * string. Alt falls back to the image file name when Title is blank. The image path is the one
 * expression GetFileProperties yields.
 */
using Elvavex.Contents;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace Elvavex.WebModules.Models;
[Schema("GalleryImage", 1)]
public class GalleryImage : ContentBase
{
	/// <summary>
	/// For example, blank Title and Image "a/b/sea.png" gives "sea".
	/// </summary>
	[NotMapped]
	public string? Alt => string.IsNullOrWhiteSpace(Title) ? Path.GetFileNameWithoutExtension(Image) : Title;

	public override IEnumerable<Expression<Func<ContentBase, string>>> GetFileProperties()
	{
		yield return content => ((GalleryImage)content).Image!;
	}
	public GalleryImage() : base(nameof(GalleryImage))
	{
		Repository = "base";
	}
	public override int Priority => 2;

	public virtual string? Title { get; set; }
	public virtual string? Image { get; set; }
	public virtual string? Text { get; set; }
	public virtual string? TreeUUID { get; set; }
}
