/*
 * Rewrites an expression tree by handing every node of type T to a callback and putting whatever
 * the callback returns in that node's place.
 */
using System;
using System.Linq.Expressions;

namespace BrineRio.Linq.Expressions
{
    public class ExpressionVisitor<T> : ExpressionVisitor
        where T : Expression
    {
        private Func<T, Expression> visitor;

        public ExpressionVisitor(Func<T, Expression> visitor)
        {
            this.visitor = visitor;
        }

        public static Expression Visit(Expression exp, Func<T, Expression> visitor)
        {
            return new ExpressionVisitor<T>(visitor).Visit( exp );
        }

        public static Expression<TDelegate> Visit<TDelegate>( Expression<TDelegate> exp, Func<T, Expression> visitor)
        {
            return (Expression<TDelegate>) new ExpressionVisitor<T>(visitor).Visit( exp );
        }

        /// <summary>
        /// The replacement, not the original, goes to the base visitor, so its children are walked
        /// and rewritten in turn. A null node passes through as null, and a null callback rewrites
        /// nothing.
        /// </summary>
        public override Expression Visit( Expression exp)
        {
            if (exp is T && visitor != null)
                exp = this.visitor((T)exp);

            return base.Visit( exp );
        }
    }
}
