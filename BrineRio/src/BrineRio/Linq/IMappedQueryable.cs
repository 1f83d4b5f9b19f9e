/*
 * An IQueryable<T> that can also be given a lambda over T for a MemberInfo through SetMapping.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace BrineRio.Linq
{
    public interface IMappedQueryable<T> : System.Linq.IQueryable<T>
    {       
        void SetMapping<TResult>(MemberInfo member, Expression<Func<T, TResult>> expression);
    }
}
