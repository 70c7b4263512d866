/*
 * Defines the Article content type, stored in the "base" repository with title, dates, author,
 * image, perex, text and tags. On init, Date and ExposeDate both get the current local time. The
 * image path is the one expression GetFileProperties yields.
 */
using Elvavex.Contents;
using Elvavex.WebModules.Models;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace Elvavex.WebModules.Models;
[Schema("Article", 1), UserKey(nameof(Article.Title))]
public class Article : ContentBase
{
	/// <summary>
	/// If Title is blank, the alt text falls back to the image file name without its extension, so
	/// Image "img/cat.jpg" gives "cat".
	/// </summary>
	[NotMapped]
	public string? Alt => string.IsNullOrWhiteSpace(Title) ? Path.GetFileNameWithoutExtension(Image) : Title;

	protected override void init()
	{
		base.init();
		Date = ExposeDate = DateTime.Now;
	}

	public override IEnumerable<Expression<Func<ContentBase, string>>> GetFileProperties()
	{
		yield return content => ((Article)content).Image!;
	}
	public Article() : base(nameof(Article))
	{
		Repository = "base";
	}
	public override int Priority => 2;

	public virtual string? Title { get; set; }
	public virtual DateTime? Date { get; set; }
	public virtual string? Author { get; set; }
	public virtual string? Image { get; set; }
	public virtual string? Perex { get; set; }
	public virtual string? Text { get; set; }
	public virtual DateTime? ExposeDate { get; set; }
	public virtual DateTime? HideDate { get; set; }
	public virtual string? Tags { get; set; }
}
