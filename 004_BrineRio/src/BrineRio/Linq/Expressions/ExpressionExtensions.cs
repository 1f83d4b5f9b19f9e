using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BrineRio.Linq.Expressions
{
    /// <summary>
    /// Builds predicates from member selectors and rewrites expressions with translations.
    /// </summary>
    public static class ExpressionExtensions
    {
        /// <summary>
        /// x => selector(x).method(arguments), e.g. x => x.Name.Equals(term).
        /// </summary>
        public static Expression<Func<T, bool>> AppendMethodCall<T, TField>(this Expression<Func<T, TField>> selector, MethodInfo method, params object[] arguments)
        {
            var parameters = method.GetParameters();
            var call = Expression.Call(selector.Body, method,
                arguments.Select((a, i) => (Expression)Expression.Constant(a, parameters[i].ParameterType)));
            return Expression.Lambda<Func<T, bool>>(call, selector.Parameters);
        }

        /// <summary>
        /// x => method(arguments), with selector(x) put in at the given argument position, e.g.
        /// x => SqlMethods.Like(x.Name, pattern) for position 0.
        /// </summary>
        public static Expression<Func<T, bool>> WrapStaticMethodCall<T, TField>(this Expression<Func<T, TField>> selector, MethodInfo method, int argumentPosition, params object[] arguments)
        {
            var parameters = method.GetParameters();
            var values = arguments.ToList();
            values.Insert(argumentPosition, selector.Body);
            var call = Expression.Call(method, values.Select((a, i) =>
                a as Expression ?? Expression.Constant(a, parameters[i].ParameterType)));
            return Expression.Lambda<Func<T, bool>>(call, selector.Parameters);
        }

        /// <summary>
        /// x => left(x) || right(x).
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var rightBody = MappedQueryVisitor.Inline(right, new Expression[] { left.Parameters[0] });
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, rightBody), left.Parameters);
        }

        /// <summary>
        /// Replaces the translatable members (SqlMethods calls by default) by their CLR
        /// equivalents.
        /// </summary>
        public static Expression WithTranslations(this Expression expression)
        {
            return new TranslationVisitor().Visit(expression);
        }

        public static Expression WithTranslations(this Expression expression, TranslationMap map)
        {
            return new TranslationVisitor(map).Visit(expression);
        }
    }
}
