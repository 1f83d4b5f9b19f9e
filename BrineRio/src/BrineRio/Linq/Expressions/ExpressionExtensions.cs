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
        /// <typeparam name="T">The type of the element tested.</typeparam>
        /// <typeparam name="TField">The type of the selected member.</typeparam>
        /// <param name="selector">Selects the member the method is called on.</param>
        /// <param name="method">An instance method of TField returning bool.</param>
        /// <param name="arguments">The method's arguments, as constants.</param>
        /// <returns>The predicate.</returns>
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
        /// <typeparam name="T">The type of the element tested.</typeparam>
        /// <typeparam name="TField">The type of the selected member.</typeparam>
        /// <param name="selector">Selects the member passed to the method.</param>
        /// <param name="method">A static method returning bool.</param>
        /// <param name="argumentPosition">The position of the selected member among the arguments.</param>
        /// <param name="arguments">The other arguments, as constants.</param>
        /// <returns>The predicate.</returns>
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
        /// <typeparam name="T">The type of the element tested.</typeparam>
        /// <param name="left">The first predicate.</param>
        /// <param name="right">The second predicate.</param>
        /// <returns>The predicate that holds when either does.</returns>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var rightBody = MappedQueryVisitor.Inline(right, new Expression[] { left.Parameters[0] });
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, rightBody), left.Parameters);
        }

        /// <summary>
        /// Replaces the translatable members (SqlMethods calls by default) by their CLR
        /// equivalents.
        /// </summary>
        /// <param name="expression">The expression to translate.</param>
        /// <returns>The translated expression.</returns>
        public static Expression WithTranslations(this Expression expression)
        {
            return new TranslationVisitor().Visit(expression);
        }

        /// <summary>
        /// Replaces the members of the map, then the default translatable members, by their
        /// translations.
        /// </summary>
        /// <param name="expression">The expression to translate.</param>
        /// <param name="map">The translations to look up first.</param>
        /// <returns>The translated expression.</returns>
        public static Expression WithTranslations(this Expression expression, TranslationMap map)
        {
            return new TranslationVisitor(map).Visit(expression);
        }
    }
}
