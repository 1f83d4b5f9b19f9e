/*
 * Pairs a LINQ expression tree with the delegate compiled from it, so callers can run the delegate
 * directly while query code can still read the tree through Lambda, Expression or the
 * ICompiledExpression interface. The Create overloads let the compiler infer the delegate type
 * from a lambda. GetExpressionFromMember fetches such a wrapper, or a plain LambdaExpression, from
 * a named member of a type.
 */
using System;
using System.Linq.Expressions;

namespace BrineRio.Linq.Expressions
{
    public abstract class CompiledExpression
    {
        /// <summary>
        /// The stored tree as an untyped LambdaExpression, so code holding only the non-generic
        /// base can still read it.
        /// </summary>
        public abstract LambdaExpression Lambda { get; }

        public static CompiledExpression<Func<TResult>> Create<TResult>(Expression<Func<TResult>> expression)
        {
            return new CompiledExpression<Func<TResult>>(expression);
        }
        /// <summary>
        /// Only the one-argument Func overload returns the two-parameter subclass, which is still a
        /// CompiledExpression&lt;Func&lt;T, TResult&gt;&gt;.
        /// </summary>
        public static CompiledExpression<T, TResult> Create<T, TResult>(Expression<Func<T, TResult>> expression)
        {
            return new CompiledExpression<T, TResult>(expression);
        }
        public static CompiledExpression<Func<T1, T2, TResult>> Create<T1, T2, TResult>(Expression<Func<T1, T2, TResult>> expression)
        {
            return new CompiledExpression<Func<T1, T2, TResult>>(expression);
        }
        public static CompiledExpression<Func<T1, T2, T3, TResult>> Create<T1, T2, T3, TResult>(Expression<Func<T1, T2, T3, TResult>> expression)
        {
            return new CompiledExpression<Func<T1, T2, T3, TResult>>(expression);
        }
        public static CompiledExpression<Func<T1, T2, T3, T4, TResult>> Create<T1, T2, T3, T4, TResult>(Expression<Func<T1, T2, T3, T4, TResult>> expression)
        {
            return new CompiledExpression<Func<T1, T2, T3, T4, TResult>>(expression);
        }
        public static CompiledExpression<Action> Create(Expression<Action> expression)
        {
            return new CompiledExpression<Action>(expression);
        }
        public static CompiledExpression<Action<T>> Create<T>(Expression<Action<T>> expression)
        {
            return new CompiledExpression<Action<T>>(expression);
        }
        public static CompiledExpression<Action<T1, T2>> Create<T1, T2>(Expression<Action<T1, T2>> expression)
        {
            return new CompiledExpression<Action<T1, T2>>(expression);
        }
        public static CompiledExpression<Action<T1, T2, T3>> Create<T1, T2, T3>(Expression<Action<T1, T2, T3>> expression)
        {
            return new CompiledExpression<Action<T1, T2, T3>>(expression);
        }
        public static CompiledExpression<Action<T1, T2, T3, T4>> Create<T1, T2, T3, T4>(Expression<Action<T1, T2, T3, T4>> expression)
        {
            return new CompiledExpression<Action<T1, T2, T3, T4>>(expression);
        }
        /// <summary>
        /// Uses static binding when instance is null and instance binding otherwise. A value
        /// implementing ICompiledExpression yields its stored tree. Any other value is returned as
        /// a LambdaExpression, or as null when it is neither or when the member gives null.
        /// </summary>
        public static LambdaExpression GetExpressionFromMember(Type declaringType, string memberName, object instance)
        {
            var val = MappedQueryVisitor.GetAttributeValue(declaringType, memberName, instance, instance == null ? System.Reflection.BindingFlags.Static : System.Reflection.BindingFlags.Instance);
            return (val != null && val is ICompiledExpression) ? ((ICompiledExpression)val).Expression : val as LambdaExpression;
        }
    }

    public class CompiledExpression<TDelegate> : CompiledExpression, ICompiledExpression
    {
        private readonly Expression<TDelegate> _exp;

        private readonly TDelegate _del;

        public CompiledExpression( Expression<TDelegate> expression)
        {
            if (null == expression)
            {
                throw new ArgumentNullException("expression");
            }

            this._exp = expression;
            // The tree is compiled once here, so every later read of Invoke returns the same
            // delegate without rebuilding it; a null tree is rejected before compiling.
            this._del = expression.Compile();
        }

        public Expression<TDelegate> Expression
        {
            get { return _exp; }
        }

        /// <summary>
        /// The attribute names the _exp field that holds the tree this delegate was compiled from.
        /// </summary>
        [MapToExpression("_exp")]
        public TDelegate Invoke
        {
            get { return _del; }
        }

        public override LambdaExpression Lambda
        {
            get { return this._exp; }
        }

        LambdaExpression ICompiledExpression.Expression
        {
            get { return this.Expression; }
        }

        /// <summary>
        /// Lets a wrapper be passed where an Expression&lt;TDelegate&gt; is expected, yielding the
        /// stored tree rather than the delegate.
        /// </summary>
        public static implicit operator Expression<TDelegate>(CompiledExpression<TDelegate> ce)
        {
            return ce.Expression;
        }
    }

    public class CompiledExpression<T, TResult> : CompiledExpression<Func<T, TResult>>
    {
        public CompiledExpression(Expression<Func<T, TResult>> expression)
            : base(expression)
        {
        }

        public static implicit operator Expression<Func<T, TResult>>(CompiledExpression<T, TResult> ce)
        {
            return ce.Expression;
        }
    }
}
