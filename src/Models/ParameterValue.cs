/*
 * Value of a Parameter, linked through ParameterUUID and stored in the "base" repository.
 */
using Elvavex.Contents;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace Elvavex.WebModules.Models;
[Schema("ParameterValue", 1)]
public class ParameterValue : ContentBase
{
	/// <summary>
	/// The navigation property is resolved by matching ParameterUUID.
	/// </summary>
	[Contents.ForeignKey(nameof(ParameterUUID))]
	public Parameter? Parameter { get; set; }

	public ParameterValue() : base(nameof(ParameterValue))
	{
		Repository = "base";
	}
	public override int Priority => 2;

	public virtual string? ParameterUUID { get; set; }
	public virtual string? Value { get; set; }
}
