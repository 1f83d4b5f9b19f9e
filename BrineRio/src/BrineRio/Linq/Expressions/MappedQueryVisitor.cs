using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BrineRio.Linq.Expressions
{
    /// <summary>
    /// Rewrites a query before it runs: mapped members and members marked with
    /// [MapToExpression] are replaced by their expressions, and invocations of lambda
    /// expressions are expanded inline.
    /// </summary>
    public class MappedQueryVisitor : ExpressionVisitor
    {
        private readonly IDictionary<MemberInfo, LambdaExpression> mappings = new Dictionary<MemberInfo, LambdaExpression>();

        /// <summary>
        /// The members to replace, each with a lambda taking the member's owner.
        /// </summary>
        public IDictionary<MemberInfo, LambdaExpression> Mappings
        {
            get { return this.mappings; }
        }

        /// <summary>
        /// Reads a field or property value by name from the type; static when instance is null.
        /// Gives null when no such member exists.
        /// </summary>
        /// <param name="type">The type declaring the member.</param>
        /// <param name="member">The name of the field or property.</param>
        /// <param name="instance">The object to read from; null for a static member.</param>
        /// <param name="flags">Static or Instance; public and non-public members are both searched.</param>
        /// <returns>The member's value, or null.</returns>
        public static object GetAttributeValue(Type type, string member, object instance, BindingFlags flags)
        {
            flags |= BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field = type.GetField(member, flags);
            if (field != null)
                return field.GetValue(instance);

            PropertyInfo property = type.GetProperty(member, flags);
            return property != null ? property.GetValue(instance, null) : null;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            LambdaExpression mapped;
            if (this.mappings.TryGetValue(node.Member, out mapped))
                return this.Visit(Inline(mapped, new[] { this.Visit(node.Expression) }));

            var attribute = (MapToExpressionAttribute)Attribute.GetCustomAttribute(node.Member, typeof(MapToExpressionAttribute));
            if (attribute != null)
            {
                object instance = node.Expression == null ? null : Evaluate(node.Expression);
                LambdaExpression lambda = CompiledExpression.GetExpressionFromMember(node.Member.DeclaringType, attribute.FieldName, instance);
                if (lambda != null)
                    return lambda;
            }

            return base.VisitMember(node);
        }

        protected override Expression VisitInvocation(InvocationExpression node)
        {
            Expression target = this.Visit(node.Expression);

            // A call to Compile() on an expression held by the query stands for that expression.
            var compile = target as MethodCallExpression;
            if (compile != null && compile.Method.Name == "Compile" && compile.Object != null
                && typeof(LambdaExpression).IsAssignableFrom(compile.Object.Type))
                target = (Expression)Evaluate(compile.Object);

            while (target.NodeType == ExpressionType.Quote)
                target = ((UnaryExpression)target).Operand;

            var lambda = target as LambdaExpression;
            if (lambda == null)
                return node.Update(target, this.Visit(node.Arguments));

            return this.Visit(Inline(lambda, this.Visit(node.Arguments)));
        }

        /// <summary>
        /// Gives the lambda's body with each parameter replaced by the matching argument.
        /// </summary>
        internal static Expression Inline(LambdaExpression lambda, IList<Expression> arguments)
        {
            var replacements = new Dictionary<ParameterExpression, Expression>();
            for (int i = 0; i < lambda.Parameters.Count; i++)
                replacements[lambda.Parameters[i]] = arguments[i];

            return ExpressionVisitor<ParameterExpression>.Visit(lambda.Body,
                p => replacements.ContainsKey(p) ? replacements[p] : p);
        }

        private static object Evaluate(Expression expression)
        {
            var constant = expression as ConstantExpression;
            if (constant != null)
                return constant.Value;

            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }
    }
}
