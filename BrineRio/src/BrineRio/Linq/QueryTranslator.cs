using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BrineRio.Linq
{
    /// <summary>
    /// A query whose expression is run through the visitors before the source's provider
    /// executes it. Operators applied to it stay intercepted.
    /// </summary>
    /// <typeparam name="T">The element type of the query.</typeparam>
    public class QueryTranslator<T> : IOrderedQueryable<T>
    {
        private readonly QueryTranslatorProvider provider;
        private readonly Expression expression;

        /// <summary>
        /// Wraps a source query with the visitors that rewrite its expression.
        /// </summary>
        /// <param name="source">The query whose provider executes the rewritten expression.</param>
        /// <param name="visitors">The visitors, applied in order.</param>
        public QueryTranslator(IQueryable<T> source, params ExpressionVisitor[] visitors)
            : this(new QueryTranslatorProvider(source, visitors), source.Expression)
        {
        }

        internal QueryTranslator(QueryTranslatorProvider provider, Expression expression)
        {
            this.provider = provider;
            this.expression = expression;
        }

        /// <summary>
        /// The element type, T.
        /// </summary>
        public Type ElementType
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// The expression before it is rewritten.
        /// </summary>
        public Expression Expression
        {
            get { return this.expression; }
        }

        /// <summary>
        /// The provider that keeps applied operators intercepted.
        /// </summary>
        public IQueryProvider Provider
        {
            get { return this.provider; }
        }

        /// <summary>
        /// Rewrites the expression and runs it through the source's provider.
        /// </summary>
        /// <returns>The rows of the rewritten query.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return this.provider.Source.Provider.CreateQuery<T>(this.provider.Translate(this.expression)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    internal class QueryTranslatorProvider : IQueryProvider
    {
        private readonly ExpressionVisitor[] visitors;

        public QueryTranslatorProvider(IQueryable source, ExpressionVisitor[] visitors)
        {
            this.Source = source;
            this.visitors = visitors;
        }

        public IQueryable Source { get; private set; }

        public Expression Translate(Expression expression)
        {
            return this.visitors.Aggregate(expression, (current, visitor) => visitor.Visit(current));
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new QueryTranslator<TElement>(this, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            Type elementType = (expression.Type.IsGenericType && expression.Type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                    ? new[] { expression.Type } : expression.Type.GetInterfaces())
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .GetGenericArguments()[0];

            return (IQueryable)Activator.CreateInstance(typeof(QueryTranslator<>).MakeGenericType(elementType),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this, expression }, null);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return this.Source.Provider.Execute<TResult>(this.Translate(expression));
        }

        public object Execute(Expression expression)
        {
            return this.Source.Provider.Execute(this.Translate(expression));
        }
    }
}
