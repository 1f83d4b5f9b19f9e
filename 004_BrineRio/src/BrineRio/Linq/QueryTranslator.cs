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
    public class QueryTranslator<T> : IOrderedQueryable<T>
    {
        private readonly QueryTranslatorProvider provider;
        private readonly Expression expression;

        public QueryTranslator(IQueryable<T> source, params ExpressionVisitor[] visitors)
            : this(new QueryTranslatorProvider(source, visitors), source.Expression)
        {
        }

        internal QueryTranslator(QueryTranslatorProvider provider, Expression expression)
        {
            this.provider = provider;
            this.expression = expression;
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return this.expression; }
        }

        public IQueryProvider Provider
        {
            get { return this.provider; }
        }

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
            this.visitors = visitors ?? new ExpressionVisitor[0];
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
