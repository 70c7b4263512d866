/*
 * Parameter content type in the "base" repository. Type and FiltrationType are stored as ints, and
 * unmapped enum properties wrap them for typed access. On init a new parameter is a Selection with
 * NoFilter and is shown in detail.
 */
using Elvavex.Contents;
using Elvavex.WebModules.Helpers;
using System.ComponentModel.DataAnnotations.Schema;
using System.Numerics;
using System.Security.Cryptography;

namespace Elvavex.WebModules.Models;
[Schema("Parameter", 1), UserKey(nameof(Models.Parameter.Title))]
public class Parameter : ContentBase
{
	protected override void init()
	{
		base.init();
		TypeEnumValue = ParameterType.Selection;
		FiltrationTypeEnumValue = ParameterFiltrationType.NoFilter;
		ShowInDetail =true;
	}

	/// <summary>
	/// Reads and writes go straight through to the int column, so nothing checks that the value is
	/// a defined enum member.
	/// </summary>
	[NotMapped]
	public ParameterType TypeEnumValue
	{
		get => (ParameterType)Type;
		set => Type = (int)value;
	}

	[NotMapped]
	public ParameterFiltrationType FiltrationTypeEnumValue
	{
		get => (ParameterFiltrationType)FiltrationType;
		set => FiltrationType = (int)value;
	}

	/// <summary>
	/// Name has no column of its own; it reads and writes the base UserKey.
	/// </summary>
	[NotMapped]
	public string? Name
	{
		get => UserKey;
		set => UserKey = value;
	}

	public Parameter() : base(nameof(Parameter))
	{
		Repository = "base";
	}
	public override int Priority => 2;

	public virtual string? Title { get; set; }
	public virtual int Type { get; set; }
	public virtual string? Unit { get; set; }
	public virtual bool? ShowInDetail { get; set; }
	public virtual int FiltrationType { get; set; }
	public virtual string? Values { get; set; }
}
