using System;

namespace BrineRio.Linq.Expressions
{
    /// <summary>
    /// Names the field that holds the expression used in place of the marked member when a query
    /// is rewritten by the <see cref="MappedQueryVisitor"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class MapToExpressionAttribute : Attribute
    {
        /// <summary>
        /// Marks a member with the name of its replacement expression.
        /// </summary>
        /// <param name="fieldName">The field (or property) on the member's type holding the expression.</param>
        public MapToExpressionAttribute(string fieldName)
        {
            this.FieldName = fieldName;
        }

        /// <summary>
        /// The name of the field (or property) holding the replacement expression.
        /// </summary>
        public string FieldName { get; private set; }
    }
}
