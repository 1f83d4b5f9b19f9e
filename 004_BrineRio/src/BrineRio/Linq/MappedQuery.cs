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
    public class MappedQuery<T> : QueryTranslator<T>, IMappedQueryable<T>
    {
        private readonly MappedQueryVisitor visitor;

        public MappedQuery(IQueryable<T> source)
            : this(source, new MappedQueryVisitor())
        {
        }

        private MappedQuery(IQueryable<T> source, MappedQueryVisitor visitor)
            : base(source, visitor)
        {
            this.visitor = visitor;
        }

        public void SetMapping<TResult>(MemberInfo member, Expression<Func<T, TResult>> expression)
        {
            this.visitor.Mappings[member] = expression;
        }
    }

    /// <summary>
    /// A query whose invocations of lambda expressions are expanded inline before it runs.
    /// </summary>
    public class ExpandableQuery<T> : QueryTranslator<T>
    {
        public ExpandableQuery(IQueryable<T> source)
            : base(source, new MappedQueryVisitor())
        {
        }
    }
}
