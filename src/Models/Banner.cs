/*
 * Defines the Banner content type in the "base" repository with name, link, target and image. The
 * image path is the one expression GetFileProperties yields.
 */
using Elvavex.Contents;
using Elvavex.WebModules.Models;
using System.Linq.Expressions;

namespace Elvavex.WebModules.Models;
[Schema("Banner", 1), UserKey(nameof(Banner.Name))]
public class Banner : ContentBase
{
	public override IEnumerable<Expression<Func<ContentBase, string>>> GetFileProperties()
	{
		yield return content => ((Banner)content).Image!;
	}
	public Banner() : base(nameof(Banner))
	{
		Repository = "base";
	}
	public override int Priority => 2;

	public virtual string? Name { get; set; }
	public virtual string? Link { get; set; }
	public virtual string? Target { get; set; }
	public virtual string? Image { get; set; }
}
