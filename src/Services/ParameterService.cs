/*
 * Reads and writes Parameter definitions and ParameterValue rows in the repository database of a
 * given content. It falls back to the 'base' repository when the content or its repository is
 * null. Values live both in a content field and in their own table, and SaveParameterValues keeps
 * the two in step.
 */
using Elvavex.Contents;
using Elvavex.WebModules.Models;
using Elvavex.Web.Models;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.WebModules.Services
{
	public class ParameterService
	{
		public virtual List<Parameter> FiltrParameters(ContentBase parentContent, string search)
		{
			using (var ctx = RepositoryDbContext.Create(parentContent?.Repository ?? "base"))
			{
				var parameters = ctx.Set<Parameter>().AsQueryable();
				if (!string.IsNullOrWhiteSpace(search)) 
					parameters = parameters.Where(it => EF.Functions.Like(it.Title, $"%{search}%"));
				return parameters.OrderBy(it => it.Title).ToList();
			}
		}

		public virtual Dictionary<Parameter, List<ParameterValue>> GetItems(ContentBase parentContent, EditableFieldInfo field)
		{
			using (var ctx = RepositoryDbContext.Create(parentContent?.Repository ?? "base"))
			{
				var values = field.GetValue<List<ParameterValue>>(parentContent);
				if (values == null || !values.Any())
					return new();
				// Values are grouped per parameter, and each group's Parameter is looked up by
				// UUID. Groups whose parameter no longer exists are dropped.
				return values.GroupBy(it => it.ParameterUUID)
					 .Select(it => new { p = ctx.Set<Parameter>().FirstOrDefault(p => p.UUID == it.Key), v = it })
					 .Where(it => it.p != null)
					 .OrderBy(it => it.p.Title)
					 .ToDictionary(it => it.p, it => it.v.ToList());
			}
		}

		public virtual Dictionary<string, string> GetSelectionValues(Parameter parameter)
		{
			// Each non-empty line of Values becomes both key and value, so a repeated line throws
			// from ToDictionary.
			return parameter.Values.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToDictionary(it => it, it => it); ;
		}

		public virtual void SaveParameterValues(ContentBase parentContent, List<ParameterValue> values, EditableFieldInfo field)
		{
			field.SetValue(parentContent, values);
			using (var ctx = RepositoryDbContext.Create(parentContent?.Repository ?? "base"))
			{
				var oldVals = ctx.Set<ParameterValue>().Where(it => it.ParentUUID == parentContent.UUID).ToList();
				foreach (var val in values)
					ctx.Save(val, true);
				// oldVals was read before the saves, so stored values for this parent that are
				// absent from the new list are deleted.
				foreach (var val in oldVals.Where(it => !values.Any(v => v.UUID == it.UUID)))
					Elvavex.Helpers.PersistableHelper.Delete(val);

			}
		}
	}
}
