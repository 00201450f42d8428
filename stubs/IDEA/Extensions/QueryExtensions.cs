// Stand-in for the maker's IDEA.Extensions: query helpers that EF translates on the server.
using System;
using System.Linq;
using System.Linq.Expressions;

namespace IDEA.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Applies the query step only when the condition holds.
        /// </summary>
        public static IQueryable<T> When<T>(this IQueryable<T> source, bool condition, Func<IQueryable<T>, IQueryable<T>> apply)
        {
            return condition ? apply(source) : source;
        }
    }
}

namespace IDEA.Extensions.Predicate
{
    public static class PredicateExtensions
    {
        /// <summary>
        /// Joins two predicates with AndAlso over the first one's parameter.
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var rightBody = new ParameterReplacer(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, rightBody), left.Parameters);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node) => node == _from ? _to : node;
        }
    }
}
