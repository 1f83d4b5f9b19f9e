using System;
using System.Collections.Generic;
using System.Data.Linq.SqlClient;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace BrineRio.Linq.Expressions
{
    /// <summary>
    /// Translations of members into expressions. A property or field takes its owner as the
    /// lambda's parameter; a method takes its instance (if any) and then its arguments.
    /// </summary>
    public class TranslationMap : Dictionary<MemberInfo, LambdaExpression>
    {
        /// <summary>
        /// The translations used when a map gives none for a member: SqlMethods.Like becomes
        /// its CLR equivalent.
        /// </summary>
        internal static readonly TranslationMap Default = new TranslationMap
        {
            {
                typeof(SqlMethods).GetMethod("Like", new[] { typeof(string), typeof(string) }),
                (Expression<Func<string, string, bool>>)((match, pattern) => Like(match, pattern))
            },
        };

        /// <summary>
        /// SQL LIKE in memory: % any run, _ any character, [...] a set; case-insensitive.
        /// </summary>
        internal static bool Like(string matchExpression, string pattern)
        {
            if (matchExpression == null || pattern == null)
                return false;

            var regex = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int end = c == '[' ? pattern.IndexOf(']', i + 1) : -1;
                if (c == '%')
                    regex.Append(".*");
                else if (c == '_')
                    regex.Append('.');
                else if (end > i + 1)
                {
                    regex.Append('[').Append(pattern.Substring(i + 1, end - i - 1).Replace("\\", "\\\\")).Append(']');
                    i = end;
                }
                else
                    regex.Append(Regex.Escape(c.ToString()));
            }

            return Regex.IsMatch(matchExpression, regex.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }

    /// <summary>
    /// Replaces the members of a translation map (then of the default map) by their translations.
    /// </summary>
    public class TranslationVisitor : ExpressionVisitor
    {
        private readonly TranslationMap map;

        /// <summary>
        /// Uses the default translations only.
        /// </summary>
        public TranslationVisitor()
            : this(null)
        {
        }

        /// <summary>
        /// Uses the map's translations, then the default ones.
        /// </summary>
        /// <param name="map">The translations to look up first; null for none.</param>
        public TranslationVisitor(TranslationMap map)
        {
            this.map = map ?? new TranslationMap();
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            LambdaExpression translation = this.Find(node.Member);
            if (translation == null)
                return base.VisitMember(node);

            var arguments = node.Expression == null ? new Expression[0] : new[] { this.Visit(node.Expression) };
            return this.Visit(MappedQueryVisitor.Inline(translation, arguments));
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            LambdaExpression translation = this.Find(node.Method);
            if (translation == null)
                return base.VisitMethodCall(node);

            var arguments = new List<Expression>();
            if (node.Object != null)
                arguments.Add(this.Visit(node.Object));
            arguments.AddRange(this.Visit(node.Arguments));
            return this.Visit(MappedQueryVisitor.Inline(translation, arguments));
        }

        private LambdaExpression Find(MemberInfo member)
        {
            LambdaExpression translation;
            if (this.map.TryGetValue(member, out translation) || TranslationMap.Default.TryGetValue(member, out translation))
                return translation;
            return null;
        }
    }
}
