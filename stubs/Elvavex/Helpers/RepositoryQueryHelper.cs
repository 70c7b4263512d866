// Stand-in for the Elvavex CMS framework: filters that fall back to memory for unmapped members.
using System.Linq.Expressions;
using Elvavex.Contents;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Elvavex.Helpers;

public static class RepositoryQueryHelper
{
    /// <summary>
    /// Filters in the database when every member the predicate reads from the item is a column of
    /// <paramref name="ctx"/>'s model; otherwise (e.g. a [NotMapped] member) the rows are read and
    /// filtered in memory.
    /// </summary>
    public static IQueryable<T> Where<T>(this IQueryable<T> query, RepositoryDbContext ctx, Expression<Func<T, bool>> predicate)
    {
        var entityType = ctx.Model.FindEntityType(typeof(T));
        if (entityType == null || MappedMembersOnly.Check(entityType, predicate))
            return Queryable.Where(query, predicate);
        return query.AsEnumerable().Where(predicate.Compile()).ToList().AsQueryable();
    }

    private sealed class MappedMembersOnly : ExpressionVisitor
    {
        private readonly IEntityType entityType;
        private readonly ParameterExpression parameter;
        private bool mapped = true;

        private MappedMembersOnly(IEntityType entityType, ParameterExpression parameter)
        {
            this.entityType = entityType;
            this.parameter = parameter;
        }

        public static bool Check<T>(IEntityType entityType, Expression<Func<T, bool>> predicate)
        {
            var visitor = new MappedMembersOnly(entityType, predicate.Parameters[0]);
            visitor.Visit(predicate.Body);
            return visitor.mapped;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            if (isItem(node.Expression) && entityType.FindProperty(node.Member.Name) == null)
                mapped = false;
            return base.VisitMember(node);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (isItem(node.Object)) mapped = false;
            return base.VisitMethodCall(node);
        }

        private bool isItem(Expression? expression)
        {
            while (expression is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.TypeAs } unary)
                expression = unary.Operand;
            return expression == parameter;
        }
    }
}
