/*
 * Document content type in the "base" repository with a file path, title and text, plus helpers
 * that split the path into a file name and an extension.
 */
using Elvavex.Contents;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Models;
public class Document : ContentBase
{
	public virtual string GetFileExtension()
	{
		var fname = GetFileName();
		// A dot at index 0 counts as no extension, so ".env" gives "".
		var index = fname.LastIndexOf(".");
		return index > 0 ? fname.Substring(index + 1) : "";
	}

	public virtual string GetFileName()
	{
		// Both slash kinds count as separators, but one at index 0 is ignored, so "/a.pdf" comes
		// back whole; a null FileName throws.
		var index = FileName!.Replace("\\", "/").LastIndexOf("/");
		return index > 0 ? FileName!.Substring(index + 1) : FileName!;
	}

	public Document() : base(nameof(Document))
	{
		Repository = "base";
	}
	public override int Priority => 2;


	public virtual string? FileName { get; set; }
	public virtual string? Title { get; set; }
	public virtual string? Text { get; set; }
}
