using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace BrineRio.Linq.Expressions
{
    /// <summary>
    /// Folds the sub-trees that can be evaluated locally into constants.
    /// </summary>
    public static class Evaluator
    {
        /// <summary>
        /// Replaces each largest sub-tree that can be evaluated by a constant holding its value.
        /// </summary>
        /// <param name="expression">The expression to fold.</param>
        /// <param name="canBeEvaluated">Tells whether a node, its children allowing, can be evaluated locally.</param>
        /// <returns>The expression with those sub-trees folded.</returns>
        public static Expression PartialEval(Expression expression, Func<Expression, bool> canBeEvaluated)
        {
            var candidates = new Nominator(canBeEvaluated).Nominate(expression);
            return new ExpressionVisitor<Expression>(e => candidates.Contains(e) ? Fold(e) : e).Visit(expression);
        }

        private static Expression Fold(Expression e)
        {
            if (e.NodeType == ExpressionType.Constant)
                return e;
            return Expression.Constant(Expression.Lambda(e).Compile().DynamicInvoke(), e.Type);
        }

        /// <summary>
        /// Finds the nodes whose whole sub-tree can be evaluated; folding runs from the top, so
        /// the highest of them is folded with its children.
        /// </summary>
        private class Nominator : ExpressionVisitor
        {
            private readonly Func<Expression, bool> canBeEvaluated;
            private readonly HashSet<Expression> candidates = new HashSet<Expression>();
            private bool cannotBeEvaluated;

            public Nominator(Func<Expression, bool> canBeEvaluated)
            {
                this.canBeEvaluated = canBeEvaluated;
            }

            public HashSet<Expression> Nominate(Expression expression)
            {
                this.Visit(expression);
                return this.candidates;
            }

            public override Expression Visit(Expression expression)
            {
                if (expression == null)
                    return null;

                bool saved = this.cannotBeEvaluated;
                this.cannotBeEvaluated = false;
                base.Visit(expression);
                if (!this.cannotBeEvaluated)
                {
                    if (this.canBeEvaluated(expression))
                        this.candidates.Add(expression);
                    else
                        this.cannotBeEvaluated = true;
                }
                this.cannotBeEvaluated |= saved;
                return expression;
            }
        }
    }

    /// <summary>
    /// Writes the values of local collections into the tree, so its text shows them.
    /// </summary>
    public static class LocalCollectionExpander
    {
        /// <summary>
        /// Replaces each constant local collection by an initializer of its values.
        /// </summary>
        /// <param name="expression">The expression to rewrite.</param>
        /// <returns>The expression with its local collections written out.</returns>
        public static Expression Rewrite(Expression expression)
        {
            return ExpressionVisitor<ConstantExpression>.Visit(expression, Expand);
        }

        private static Expression Expand(ConstantExpression constant)
        {
            var values = constant.Value as IEnumerable;
            if (values == null || values is string || values is IQueryable)
                return constant;

            Type elementType = constant.Type.IsArray ? constant.Type.GetElementType()
                : constant.Type.GetInterfaces().Concat(new[] { constant.Type })
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    .Select(i => i.GetGenericArguments()[0]).FirstOrDefault() ?? typeof(object);
            var items = values.Cast<object>().Select(v => (Expression)Expression.Constant(v, elementType)).ToList();

            if (constant.Type.IsAssignableFrom(elementType.MakeArrayType()))
                return Expression.Convert(Expression.NewArrayInit(elementType, items), constant.Type);
            if (constant.Type.GetConstructor(Type.EmptyTypes) != null && constant.Type.GetMethod("Add", new[] { elementType }) != null)
                return Expression.ListInit(Expression.New(constant.Type), items);
            return constant;
        }
    }
}
