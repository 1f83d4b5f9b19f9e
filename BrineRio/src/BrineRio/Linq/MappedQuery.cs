using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using BrineRio.Linq.Expressions;

namespace BrineRio.Linq
{
    /// <summary>
    /// A query in which each mapped member is replaced by its expression when the query runs.
    /// </summary>
    /// <typeparam name="T">The element type of the query.</typeparam>
    public class MappedQuery<T> : QueryTranslator<T>, IMappedQueryable<T>
    {
        private readonly MappedQueryVisitor visitor;

        /// <summary>
        /// Wraps a source query with no mappings yet.
        /// </summary>
        /// <param name="source">The query whose provider runs the rewritten expression.</param>
        public MappedQuery(IQueryable<T> source)
            : this(source, new MappedQueryVisitor())
        {
        }

        private MappedQuery(IQueryable<T> source, MappedQueryVisitor visitor)
            : base(source, visitor)
        {
            this.visitor = visitor;
        }

        /// <summary>
        /// Maps a member to the expression that replaces it in this query.
        /// </summary>
        /// <typeparam name="TResult">The type of the member.</typeparam>
        /// <param name="member">The property or field to replace.</param>
        /// <param name="expression">The replacement, taking the member's owner.</param>
        public void SetMapping<TResult>(MemberInfo member, Expression<Func<T, TResult>> expression)
        {
            this.visitor.Mappings[member] = expression;
        }
    }

    /// <summary>
    /// A query whose invocations of lambda expressions are expanded inline before it runs.
    /// </summary>
    /// <typeparam name="T">The element type of the query.</typeparam>
    public class ExpandableQuery<T> : QueryTranslator<T>
    {
        /// <summary>
        /// Wraps a source query.
        /// </summary>
        /// <param name="source">The query whose provider runs the expanded expression.</param>
        public ExpandableQuery(IQueryable<T> source)
            : base(source, new MappedQueryVisitor())
        {
        }
    }
}
