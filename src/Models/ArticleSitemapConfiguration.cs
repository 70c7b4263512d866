/*
 * Plain settings object holding a module key and a list page UUID, both nullable.
 */
using Elvavex.Contents;
using Elvavex.WebModules.Models;

namespace Elvavex.WebModules.Models;
public class ArticleSitemapConfiguration
{
	public string? ModuleKey { get; set; }
	public string? ListPageUUID { get; set; }
}
