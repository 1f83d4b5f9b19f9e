/*
 * Tests query rewriting over in-memory LINQ sources: replacing a member by an expression, inlining
 * invoked expressions, compiled expressions usable both directly and inside queries, visitors run
 * before execution, translation of SQL-only methods and mapped members, cache keys, and a result
 * cache. Each test builds a queryable from an array or list and checks the rewritten query's
 * results.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using BrineRio.Linq;
using BrineRio.Linq.Expressions;
using Xunit;

namespace BrineRio.Tests.Library
{
    public class QueryRewritingTests
    {
        public class Person
        {
            public string First { get; set; }
            public string Last { get; set; }
            /// <summary>
            /// The getter always returns "unmapped", so any filter on FullName is only meaningful
            /// once a rewrite has replaced it.
            /// </summary>
            public string FullName { get { return "unmapped"; } }
        }

        private static readonly Person[] People =
        {
            new Person { First = "Ada", Last = "Lovelace" },
            new Person { First = "Alan", Last = "Turing" },
        };

        [Fact]
        public void AsMappedReplacesAMemberByItsExpression()
        {
            // Every FullName access becomes First + " " + Last, so the EndsWith filter sees "Alan
            // Turing" instead of "unmapped".
            var mapped = People.AsQueryable().AsMapped(typeof(Person).GetProperty("FullName"), (Expression<Func<Person, string>>)(p => p.First + " " + p.Last));
            Assert.Equal(new[] { "Alan Turing" }, mapped.Where(p => p.FullName.EndsWith("Turing")).Select(p => p.FullName));
            // Calling it again with no mapping on an already mapped query gives back the same
            // instance.
            Assert.Same(mapped, mapped.AsMapped());
        }

        [Fact]
        public void AsExpandableInlinesInvokedExpressions()
        {
            Expression<Func<Person, bool>> isAlan = p => p.First == "Alan";
            var expandable = People.AsQueryable().AsExpandable();
            Assert.Same(expandable, expandable.AsExpandable());
            // The lambda compiles and calls a captured expression; only Alan passes the filter, so
            // the result is ["Turing"].
            Assert.Equal(new[] { "Turing" }, expandable.Where(p => isAlan.Compile()(p)).Select(p => p.Last));

            var parameter = Expression.Parameter(typeof(Person), "x");
            // Builds an InvocationExpression by hand, so the inlining path is tested apart from
            // the Compile() pattern.
            var invoked = Expression.Lambda<Func<Person, bool>>(Expression.Invoke(isAlan, parameter), parameter);
            var translator = People.AsQueryable().AsExpandable().Where(invoked);
            Assert.Single(translator);
            // Count runs through the same provider as enumeration, so both must handle the invoked
            // expression.
            Assert.Equal(1, translator.Count());
        }

        [Fact]
        public void CompiledExpressionsRunInMemoryAndInQueries()
        {
            var isAda = CompiledExpression.Create((Person p) => p.First == "Ada");
            Assert.True(isAda.Invoke(People[0]));
            // The implicit conversion hands back the stored tree itself, not a copy.
            Expression<Func<Person, bool>> tree = isAda;
            Assert.Same(isAda.Expression, tree);
            Assert.Equal(new[] { "Lovelace" }, People.AsQueryable().AsExpandable().Where(p => isAda.Invoke(p)).Select(p => p.Last));
            // Reading the private "_exp" field from the base type through this lookup yields the
            // same lambda object.
            Assert.Same(isAda.Lambda, CompiledExpression.GetExpressionFromMember(isAda.GetType().BaseType, "_exp", isAda));
            // A member that holds no expression gives null.
            Assert.Null(CompiledExpression.GetExpressionFromMember(typeof(Person), "First", People[0]));
            Assert.Equal(3, CompiledExpression.Create(() => 3).Invoke());
            Assert.Throws<ArgumentNullException>(() => new CompiledExpression<Func<int>>(null));
        }

        [Fact]
        public void InterceptWithRunsVisitorsBeforeTheSourceExecutes()
        {
            // Rewrites every > into <=, so i > 1 runs as i <= 1 and only 1 survives.
            var negate = new ExpressionVisitor<BinaryExpression>(b => b.NodeType == ExpressionType.GreaterThan ? Expression.LessThanOrEqual(b.Left, b.Right) : b);
            var query = new[] { 1, 2, 3 }.AsQueryable().InterceptWith(negate).Where(i => i > 1);
            Assert.Equal(new[] { 1 }, query);
            // Sum is executed through the same interceptor, so it adds only 1.
            Assert.Equal(1, query.Sum());
            // Every constant is replaced by 5, so i + 4 becomes i + 5; with i = 1 the result is 6.
            Assert.Equal(6, ExpressionVisitor<ConstantExpression>.Visit((Expression<Func<int, int>>)(i => i + 4), c => Expression.Constant(5)).Compile()(1));
        }

        [Fact]
        public void TranslationsReplaceSqlMethodsAndMappedMembers()
        {
            var query = People.AsQueryable().Where(p => SqlMethods.Like(p.Last, "%ur_ng"));
            // SqlMethods.Like throws outside a database, so the untranslated query fails on
            // enumeration.
            Assert.ThrowsAny<Exception>(() => query.ToList());
            // "%ur_ng" matches "Turing", so only Alan's row remains.
            Assert.Equal(new[] { "Alan" }, query.WithTranslations().Select(p => p.First));
            // "a[lm]%" matches "Alan" but not "Ada" despite the capital A, so the translated match
            // ignores case.
            Assert.Equal(new[] { "Alan" }, People.AsQueryable().AsTranslated().Where(p => SqlMethods.Like(p.First, "a[lm]%")).Select(p => p.First));

            var map = new TranslationMap { { typeof(Person).GetProperty("FullName"), (Expression<Func<Person, string>>)(p => p.Last) } };
            // A custom map redirects FullName to Last, whether it is applied before the Where
            // (here) or after it (next line).
            Assert.Equal(new[] { "Turing" }, People.AsQueryable().AsTranslated(map).Where(p => p.FullName == "Turing").Select(p => p.FullName));
            Assert.Equal(new[] { "Lovelace" }, People.AsQueryable().Where(p => p.FullName == "Lovelace").WithTranslations(map).Select(p => p.Last));
        }

        [Fact]
        public void CacheKeysFollowCapturedValuesAndLocalCollections()
        {
            string name = "Ada";
            var names = new List<string> { "Ada" };
            var source = People.AsQueryable();
            // The local functions rebuild the query on each call, so the key reflects the captured
            // variable's current value.
            string ByName() => source.Where(p => p.First == name).GetCacheKey();
            string ByList() => source.Where(p => names.Contains(p.First)).GetCacheKey();

            var first = ByName();
            Assert.Equal(first, ByName());
            name = "Alan";
            Assert.NotEqual(first, ByName());

            var listKey = ByList();
            names.Add("Alan");
            // The key includes the contents of a captured collection, not only the query's shape.
            Assert.NotEqual(listKey, ByList());
        }

        [Fact]
        public void FromCacheStoresTheResultUntilDeleted()
        {
            var data = new List<int> { 1, 2 };
            var query = data.AsQueryable().Where(i => i > 0);
            Assert.Equal(new[] { 1, 2 }, query.FromCache());
            data.Add(3);
            // The cached result is returned even though the list now has a third item.
            Assert.Equal(new[] { 1, 2 }, query.FromCache());
            query.DeleteCache();
            Assert.Equal(new[] { 1, 2, 3 }, query.FromCache());
            // Clears the entry so the cached result does not carry over past this test.
            query.DeleteCache();
        }
    }
}
