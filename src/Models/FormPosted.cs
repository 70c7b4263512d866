/*
 * Posted-form content type in the "base" repository holding contact fields, raw form data, the
 * source URL and a State string that StateService reads and writes through IStateContent.
 */
using Elvavex.Contents;

namespace Elvavex.WebModules.Models;
public class FormPosted : ContentBase, IStateContent
{
	public override int Priority => 2;
	public FormPosted() : base(nameof(FormPosted))
	{
		Repository = "base";
	}
	public virtual string? Name { get; set; }
	public virtual string? Email { get; set; }
	public virtual string? Phone { get; set; }
	public virtual string? Text { get; set; }
	public virtual string? FormData { get; set; }
	public virtual string? State { get; set; }
	public virtual string? Url { get; set; }

}
