using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.Caching;
using BrineRio.Linq;
using BrineRio.Linq.Expressions;
using BrineRio.Security;

namespace System.Linq
{

	#region Public Methods

    /// <summary>
    /// This class provides LINQ expansion functions
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>
        /// The maximum number of values used in a single IN() block.
        /// </summary>
        private const int maxContainsLimit = 2000;

        #region Search

        /// <summary>
        /// Searches each member for an individual search term to the enumerable list (as items) to see if they match the like format (as and when they will).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The enumerable list source</param>
        /// <param name="likeFormat">The format of the like expression</param>
        /// <param name="searchTerms">The term containing an enumerable list of search terms</param>
        /// <param name="matchFields">The fields to search the each list item, for each search term</param>
        /// <returns>Returns an enumerable list of items from the source that match the search criteria</returns>
        public static IQueryable<T> Search<T>(this IQueryable<T> source, string likeFormat, string[] searchTerms, params Expression<Func<T, string>>[] matchFields)
        {
            // Both accumulators start as the source with no rows, so the query stays with the
            // source's provider. Each search term concatenates onto them, and if searchTerms is
            // empty the result stays empty.
            IQueryable<T> matches = source.Take(0);
            IQueryable<T> likes = source.Take(0);

            foreach (string term in searchTerms)
            {
                // likeFormat goes through String.Format with the term as {0}. With the default
                // "%{0}%" and the term "ab", the like pattern is "%ab%", while the exact match
                // uses "ab" unchanged.
                source.SearchByTerm(term, String.Format(likeFormat, term), ref matches, ref likes, matchFields);
            }

            // Exact matches are concatenated ahead of like matches, and Distinct drops the rows
            // that both lists found. An exact match also satisfies a pattern like "%ab%", so it
            // would otherwise appear twice.
            return matches.Concat(likes).Distinct();
        }

        /// <summary>
        /// Searches each member for an individual search term to the enumerable list (as items) to see if they match the like format (as and when they will).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The enumerable list source</param>
        /// <param name="searchTerms">The term containing an enumerable list of search terms</param>
        /// <param name="matchFields">The fields to search the each list item, for each search term</param>
        /// <returns>Returns an enumerable list of items from the source that match the search criteria</returns>
        public static IQueryable<T> Search<T>(this IQueryable<T> source, string[] searchTerms, params Expression<Func<T, string>>[] matchFields)
        {
            // The default pattern wraps the term in % on both sides, which makes a contains-style
            // match.
            return source.Search("%{0}%", searchTerms, matchFields);
        }

        /// <summary>
        /// Searches each member for a single search term to the enumerable list (as items) to see if they match the like term (as and when they will).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The enumerable list source</param>
        /// <param name="equalsTerm">The term to check for an equal expression</param>
        /// <param name="likeTerm">The term to check for a like expression</param>
        /// <param name="matchFields">The field to search the each list item</param>
        /// <returns>Returns an enumerable list of items from the source that match the search criteria</returns>
        public static IQueryable<T> SearchByTerm<T>(this IQueryable<T> source, string equalsTerm, string likeTerm, params Expression<Func<T, string>>[] matchFields)
        {
            IQueryable<T> matches = source.Take(0);
            IQueryable<T> likes = source.Take(0);

            source.SearchByTerm(equalsTerm, likeTerm, ref matches, ref likes, matchFields);

            return matches.Concat(likes).Distinct();
        }

        /// <summary>
        /// Searches each member for a single search term to the enumerable list (as items) to see if they match the like term (as and when they will).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The enumerable list source</param>
        /// <param name="equalsTerm">The term to check for an equal expression</param>
        /// <param name="likeTerm">The term to check for a like expression</param>
        /// <param name="matches">The result source containing items that match exactly</param>
        /// <param name="likes">The result source contianing items that match via like expression</param>
        /// <param name="matchFields">The field to search the each list item</param>
        public static void SearchByTerm<T>(this IQueryable<T> source, string equalsTerm, string likeTerm, ref IQueryable<T> matches, ref IQueryable<T> likes, params Expression<Func<T, string>>[] matchFields)
        {
            // One Equals(equalsTerm) test is built for each field, and the tests are joined with
            // Or, so a row matches when any field equals the term. Aggregate with no seed throws
            // InvalidOperationException when matchFields is empty.
            var match = matchFields
                .ForEach(q => q.AppendMethodCall(
                    typeof(String).GetMethod("Equals", new Type[] { typeof(String) }),
                    equalsTerm
                    ))
                    .Aggregate((p, q) => p.Or(q));

            IQueryable<T> equalsMatches = source.Where(match);
            // The exact-match rows are appended to the caller's matches through ref. The caller
            // keeps adding to the same query across terms.
            if (equalsMatches != null) matches = matches.Concat(equalsMatches);

            // Each field is wrapped in a call to SqlMethods.Like with likeTerm as the other
            // argument. The 0 is the argument position given to the field value. The per-field
            // tests are joined with Or, as for the exact match above.
            var like = matchFields
                .ForEach(q => q.WrapStaticMethodCall(
                    typeof(SqlMethods).GetMethod("Like", new Type[] { typeof(String), typeof(String) }),
                    0, //arg pos
                    likeTerm
                    ))
                    .Aggregate((p, q) => p.Or(q));

            IQueryable<T> likeMatches = source.Where(like);
            // The like-match rows are appended to the caller's likes through ref. They are kept
            // separate from matches so that exact hits can be ordered first.
            if (likeMatches != null) likes = likes.Concat(likeMatches);
        }

        /// <summary>
        /// Searches each member for an individual search term to the enumerable list (as items) to see if they match the like format (as and when they will).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The enumerable list source</param>
        /// <param name="searchTerms">The term containing an enumerable list of search terms</param>
        /// <param name="matchFields">The fields to search the each list item, for each search term</param>
        /// <returns>Returns an enumerable list of items from the source that match the search criteria</returns>
        public static IEnumerable<T> Search<T>(this IEnumerable<T> source, string[] searchTerms, params Expression<Func<T, string>>[] matchFields)
        {
            // An in-memory source is turned into a queryable so that the same expression-based
            // search can be used. SqlMethods.Like runs only in SQL, so it is translated to its
            // CLR equivalent for the in-memory provider.
            return source.AsQueryable().Search(searchTerms, matchFields).WithTranslations();
        }

        /// <summary>
        /// Searches each member for an individual search term to the enumerable list (as items) to see if they match the like format (as and when they will).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The enumerable list source</param>
        /// <param name="likeFormat">The format of the like expression</param>
        /// <param name="searchTerms">The term containing an enumerable list of search terms</param>
        /// <param name="matchFields">The fields to search the each list item, for each search term</param>
        /// <returns>Returns an enumerable list of items from the source that match the search criteria</returns>
        public static IEnumerable<T> Search<T>(this IEnumerable<T> source, string likeFormat, string[] searchTerms, params Expression<Func<T, string>>[] matchFields)
        {
            return source.AsQueryable().Search(likeFormat, searchTerms, matchFields).WithTranslations();
        }

        /// <summary>
        /// Searches each member for a single search term to the enumerable list (as items) to see if they match the like term (as and when they will).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The enumerable list source</param>
        /// <param name="equalsTerm">The term to check for an equal expression</param>
        /// <param name="likeTerm">The term to check for a like expression</param>
        /// <param name="matchFields">The field to search the each list item</param>
        /// <returns>Returns an enumerable list of items from the source that match the search criteria</returns>
        public static IEnumerable<T> SearchByTerm<T>(this IEnumerable<T> source, string equalsTerm, string likeTerm, params Expression<Func<T, string>>[] matchFields)
        {
            return source.AsQueryable().SearchByTerm(equalsTerm, likeTerm, matchFields).WithTranslations();
        }

        /// <summary>
        /// Searches each member for a single search term to the enumerable list (as items) to see if they match the like term (as and when they will).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The enumerable list source</param>
        /// <param name="equalsTerm">The term to check for an equal expression</param>
        /// <param name="likeTerm">The term to check for a like expression</param>
        /// <param name="matches">The result source containing items that match exactly</param>
        /// <param name="likes">The result source contianing items that match via like expression</param>
        /// <param name="matchFields">The field to search the each list item</param>
        public static void SearchByTerm<T>(this IEnumerable<T> source, string equalsTerm, string likeTerm, ref IEnumerable<T> matches, ref IEnumerable<T> likes, params Expression<Func<T, string>>[] matchFields)
        {
            // The ref IEnumerable arguments are turned into queryables for the queryable overload.
            // The extended queries are then written back so the caller sees the appended results.
            IQueryable<T> matchesQuery = matches.AsQueryable();
            IQueryable<T> likesQuery = likes.AsQueryable();

            source.AsQueryable().SearchByTerm(equalsTerm, likeTerm, ref matchesQuery, ref likesQuery, matchFields);

            matches = matchesQuery.WithTranslations();
            likes = likesQuery.WithTranslations();
        }

        #endregion Search

        /// <summary>
        /// Continue ordering by the specified key if it is or is not already an ordered source otherwisde perform the first order by operation.
        /// </summary>
        /// <typeparam name="TSource">The return type.</typeparam>
        /// <typeparam name="TKey">The key type to use for the order.</typeparam>
        /// <param name="source">The existing source.</param>
        /// <param name="orderExpr">The order expression.</param>
        /// <returns>An IQueryable that has now been ordered.</returns>
        public static IQueryable<TSource> ContinueOrderBy<TSource, TKey>(this IQueryable<TSource> source, Expression<Func<TSource, TKey>> orderExpr)
        {
            // A null key leaves the source unchanged. This lets callers pass an optional sort
            // without branching.
            if (orderExpr == null)
                return source;

            // The check uses the type of the query's expression. A query that already went through
            // OrderBy gets ThenBy, which keeps the earlier keys as primary keys. Any other query
            // starts a new ordering.
            if (source.Expression.Type == typeof(IOrderedQueryable<TSource>))
                return (source as IOrderedQueryable<TSource>).ThenBy<TSource, TKey>(orderExpr);

            return source.OrderBy<TSource, TKey>(orderExpr);
        }

        /// <summary>
        /// Continue ordering by the specified key (in the DESC direction) if it is or is not already an ordered source otherwisde perform the first ordter by operation.
        /// </summary>
        /// <typeparam name="TSource">The return type.</typeparam>
        /// <typeparam name="TKey">The key type to use for the order.</typeparam>
        /// <param name="source">The existing source.</param>
        /// <param name="orderExpr">The order expression.</param>
        /// <returns>An IQueryable that has now been ordered.</returns>
        public static IQueryable<TSource> ContinueOrderByDescending<TSource, TKey>(this IQueryable<TSource> source, Expression<Func<TSource, TKey>> orderExpr)
        {
            // This mirrors ContinueOrderBy, but sorts descending. A null key returns the source
            // unchanged.
            if (orderExpr == null)
                return source;

            if (source.Expression.Type == typeof(IOrderedQueryable<TSource>))
                return (source as IOrderedQueryable<TSource>).ThenByDescending<TSource, TKey>(orderExpr);

            return source.OrderByDescending<TSource, TKey>(orderExpr);
        }

        /// <summary>
        /// Continue ordering by the specified key if it is or is not already an ordered source otherwisde perform the first order by operation.
        /// </summary>
        /// <typeparam name="TSource">The return type.</typeparam>
        /// <typeparam name="TKey">The key type to use for the order.</typeparam>
        /// <param name="source">The existing source.</param>
        /// <param name="orderFunc">The order function.</param>
        /// <returns>An IEnumerable that has now been ordered.</returns>
        public static IEnumerable<TSource> ContinueOrderBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> orderFunc)
        {
            if (orderFunc == null)
                return source;

            // Only sequences whose runtime type is an IOrderedEnumerable keep their earlier
            // ordering through ThenBy.
            if (typeof(IOrderedEnumerable<TSource>).IsAssignableFrom(source.GetType()))
                return (source as IOrderedEnumerable<TSource>).ThenBy<TSource, TKey>(orderFunc);

            return source.OrderBy<TSource, TKey>(orderFunc);
        }

        /// <summary>
        /// Continue ordering by the specified key (in the DESC direction) if it is or is not already an ordered source otherwisde perform the first ordter by operation.
        /// </summary>
        /// <typeparam name="TSource">The return type.</typeparam>
        /// <typeparam name="TKey">The key type to use for the order.</typeparam>
        /// <param name="source">The existing source.</param>
        /// <param name="orderFunc">The order function.</param>
        /// <returns>An IEnumerable that has now been ordered.</returns>
        public static IEnumerable<TSource> ContinueOrderByDescending<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> orderFunc)
        {
            if (orderFunc == null)
                return source;

            if (typeof(IOrderedEnumerable<TSource>).IsAssignableFrom(source.GetType()))
                return (source as IOrderedEnumerable<TSource>).ThenByDescending<TSource, TKey>(orderFunc);

            return source.OrderByDescending<TSource, TKey>(orderFunc);
        }

        /// <summary>
        /// Takes a range of entries into an enumerable sequence.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source to take entries from.</param>
        /// <param name="start">Determines when to start taking entries.</param>
        /// <param name="end">Determines when to finish taking entries.</param>
        /// <param name="includeEnd">Should the end be included in the results?</param>
        /// <returns>Returns an enumerable sequence that only returns the operation requested.</returns>
        public static IEnumerable<TSource> TakeRange<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> start, Func<TSource, bool> end, bool includeEnd = true)
        {
            // The arguments are checked here, outside the iterator, so that a null argument throws
            // at the call rather than at the first enumeration. end is not checked.
            if (source == null)
                throw new ArgumentNullException("source");
            if (start == null)
                throw new ArgumentNullException("start");

            return TakeRangeIterator(source, start, end, includeEnd);
        }

        /// <summary>
        /// Takes a range of entries into an enumerable sequence.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source to take entries from.</param>
        /// <param name="start">Determines when to start taking entries.</param>
        /// <param name="end">Determines when to finish taking entries.</param>
        /// <param name="includeEnd">Should the end be included in the results?</param>
        /// <returns>Returns an enumerable sequence that only returns the operation requested.</returns>
        static IEnumerable<TSource> TakeRangeIterator<TSource>(IEnumerable<TSource> source, Func<TSource, bool> start, Func<TSource, bool> end, bool includeEnd)
        {
            // SkipWhile(start) drops elements while start is true, so the range begins at the
            // first element for which start is false. After that, the range stops at the first
            // element for which end is false. For example, with 1..6, start x<3 and end x<5, the
            // result is 3,4,5 when includeEnd is true and 3,4 when it is false.
            foreach (TSource element in source.SkipWhile(start))
            {
                if (!end(element))
                {
                    if (includeEnd) yield return element;

                    // Enumeration stops at the first element that fails end. Later elements are
                    // never read, even if they would pass end again.
                    yield break;
                }

                yield return element;
            }
        }

        /// <summary>
        /// Intercepts any queries for translations and performs them.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The source query to be intercepted.</param>
        /// <returns>The translated query.</returns>
        public static IQueryable<T> AsTranslated<T>(this IQueryable<T> source)
        {
            return source.InterceptWith(new TranslationVisitor());
        }

        /// <summary>
        /// Intercepts any queries for translations and performs them.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The source query to be intercepted.</param>
        /// <param name="map">The map of translations to be passed down to the TranslationVisitor.</param>
        /// <returns>The translated query.</returns>
        public static IQueryable<T> AsTranslated<T>(this IQueryable<T> source, TranslationMap map)
        {
            return source.InterceptWith(new TranslationVisitor(map));
        }

        /// <summary>
        /// Allows a user to write a dynamic Where using the semantics of a queryable and lamda express set.
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="predicate">The selection lambda</param>
        /// <returns>IQueryable.</returns>
        public static IQueryable Where(this IQueryable source, Type sourceType, LambdaExpression predicate)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (predicate == null) throw new ArgumentNullException("predicate");

            MethodInfo method;

            // A lambda with one parameter selects the plain overload. Any other lambda selects the
            // overload that also takes the element index. The object-typed delegate is there only
            // to reach the generic method definition, which is then closed over sourceType.
            if (predicate.Parameters.Count == 1)
                method = (new Func<IQueryable<object>, Expression<Func<object, Boolean>>, IQueryable<object>>(Queryable.Where))
                    .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType);
            else
                method = (new Func<IQueryable<object>, Expression<Func<object, int, Boolean>>, IQueryable<object>>(Queryable.Where))
                .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType);

            // The predicate is quoted because Queryable methods take Expression arguments. The
            // call is built on source.Expression, so the provider translates it along with the
            // rest of the query.
            return source.Provider.CreateQuery(
                Expression.Call(null, method, new Expression[] { source.Expression, Expression.Quote(predicate) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic Select using the semantics of a queryable and lamda express set.
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the original query.</param>
        /// <param name="resultType">The resulting type of the query.</param>
        /// <param name="predicate">The selection lambda.</param>
        /// <returns>IQueryable.</returns>

        public static IQueryable Select(this IQueryable source, Type sourceType, Type resultType, LambdaExpression predicate)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (predicate == null) throw new ArgumentNullException("predicate");

            MethodInfo method;

            // Select is closed over both the source and the result type. The predicate's return
            // type must match resultType, otherwise Expression.Call throws.
            if (predicate.Parameters.Count == 1)
                method = (new Func<IQueryable<object>, Expression<Func<object, object>>, IQueryable<object>>(Queryable.Select))
                    .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType, resultType);
            else
                method = (new Func<IQueryable<object>, Expression<Func<object, int, object>>, IQueryable<object>>(Queryable.Select))
                .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType, resultType);

            return source.Provider.CreateQuery(
                Expression.Call(null, method, new Expression[] { source.Expression, Expression.Quote(predicate) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic OrderBy using the semantics of a queryable and lamda express set.
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the original query.</param>
        /// <param name="keyType">The key to use to do the order by.</param>
        /// <param name="predicate">The selection lambda.</param>
        /// <returns>IQueryable.</returns>
        public static IOrderedQueryable OrderBy(this IQueryable source, Type sourceType, Type keyType, LambdaExpression predicate)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (predicate == null) throw new ArgumentNullException("predicate");
            // Only the single-key overload is used. keyType must match the lambda's return type.
            MethodInfo method = (new Func<IQueryable<object>, Expression<Func<object, object>>, IQueryable<object>>(Queryable.OrderBy))
                    .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType, keyType);
            return (IOrderedQueryable)source.Provider.CreateQuery(
                Expression.Call(null, method, new Expression[] { source.Expression, Expression.Quote(predicate) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic OrderByDescending using the semantics of a queryable and lamda express set.
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the original query.</param>
        /// <param name="keyType">The key to use to do the order by.</param>
        /// <param name="predicate">The selection lambda.</param>
        /// <returns>IQueryable.</returns>
        public static IOrderedQueryable OrderByDescending(this IQueryable source, Type sourceType, Type keyType, LambdaExpression predicate)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (predicate == null) throw new ArgumentNullException("predicate");
            MethodInfo method = (new Func<IQueryable<object>, Expression<Func<object, object>>, IQueryable<object>>(Queryable.OrderByDescending))
            .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType, keyType);
            return (IOrderedQueryable)source.Provider.CreateQuery(
              Expression.Call(null, method, new Expression[] { source.Expression, Expression.Quote(predicate) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic ThenBy using the semantics of a queryable and lamda express set.
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the original query.</param>
        /// <param name="keyType">The key to use to do the order by.</param>
        /// <param name="predicate">The selection lambda.</param>
        /// <returns>IQueryable.</returns>
        public static IOrderedQueryable ThenBy(this IOrderedQueryable source, Type sourceType, Type keyType, LambdaExpression predicate)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (predicate == null) throw new ArgumentNullException("predicate");
            // ThenBy needs an already ordered query, which is why source is typed
            // IOrderedQueryable.
            MethodInfo method = (new Func<IOrderedQueryable<object>, Expression<Func<object, object>>, IOrderedQueryable<object>>(Queryable.ThenBy))
                    .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType, keyType);
            return (IOrderedQueryable)source.Provider.CreateQuery(
                Expression.Call(null, method, new Expression[] { source.Expression, Expression.Quote(predicate) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic ThenByDescending using the semantics of a queryable and lamda express set.
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the original query.</param>
        /// <param name="keyType">The key to use to do the order by.</param>
        /// <param name="predicate">The selection lambda.</param>
        /// <returns>IQueryable.</returns>
        public static IOrderedQueryable ThenByDescending(this IOrderedQueryable source, Type sourceType, Type keyType, LambdaExpression predicate)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (predicate == null) throw new ArgumentNullException("predicate");
            MethodInfo method = (new Func<IOrderedQueryable<object>, Expression<Func<object, object>>, IOrderedQueryable<object>>(Queryable.ThenByDescending))
            .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType, keyType);
            return (IOrderedQueryable)source.Provider.CreateQuery(
              Expression.Call(null, method, new Expression[] { source.Expression, Expression.Quote(predicate) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic Take using the semantics of a queryable.  NOTE: Count is a constant expression can't take a count variable only a value!
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the query.</param>
        /// <param name="count">The constant (numeric) to be used for the number of items to take.</param>
        /// <returns>IQueryable.</returns>
        public static IQueryable Take(this IQueryable source, Type sourceType, Int32 count)
        {
            if (source == null) throw new ArgumentNullException("source");

            // count is embedded as a constant in the expression tree, so each distinct count
            // produces a different tree.
            MethodInfo method = new Func<IQueryable<object>, int, IQueryable<object>>(Queryable.Take)
                .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType);

            return source.Provider.CreateQuery(
                Expression.Call(null, method, new Expression[] { source.Expression, Expression.Constant(count) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic TakeWhile using the semantics of a queryable and lamda express set.
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the query.</param>
        /// <param name="predicate">The selection lambda</param>
        /// <returns>IQueryable.</returns>
        public static IQueryable TakeWhile(this IQueryable source, Type sourceType, LambdaExpression predicate)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (predicate == null) throw new ArgumentNullException("predicate");

            MethodInfo method;

            if (predicate.Parameters.Count == 1)
                method = (new Func<IQueryable<object>, Expression<Func<object, Boolean>>, IQueryable<object>>(Queryable.TakeWhile))
                    .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType);
            else
                method = (new Func<IQueryable<object>, Expression<Func<object, int, Boolean>>, IQueryable<object>>(Queryable.TakeWhile))
                .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType);

            return source.Provider.CreateQuery(
                Expression.Call(null, method, new Expression[] { source.Expression, Expression.Quote(predicate) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic Skip using the semantics of a queryable.  NOTE: Count is a constant expression can't take a count variable only a value!
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the query.</param>
        /// <param name="count">The constant (numeric) to be used for the number of items to skip.</param>
        /// <returns>IQueryable.</returns>
        public static IQueryable Skip(this IQueryable source, Type sourceType, Int32 count)
        {
            if (source == null) throw new ArgumentNullException("source");

            // As with Take, the skip count becomes a constant in the expression.
            MethodInfo method = new Func<IQueryable<object>, int, IQueryable<object>>(Queryable.Skip)
                .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType);

            return source.Provider.CreateQuery(
                Expression.Call(null, method, new Expression[] { source.Expression, Expression.Constant(count) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic SkipWhile using the semantics of a queryable and lamda express set.
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the query.</param>
        /// <param name="predicate">The selection lambda</param>
        /// <returns>IQueryable.</returns>
        public static IQueryable SkipWhile(this IQueryable source, Type sourceType, LambdaExpression predicate)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (predicate == null) throw new ArgumentNullException("predicate");

            MethodInfo method;

            if (predicate.Parameters.Count == 1)
                method = (new Func<IQueryable<object>, Expression<Func<object, Boolean>>, IQueryable<object>>(Queryable.SkipWhile))
                    .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType);
            else
                method = (new Func<IQueryable<object>, Expression<Func<object, int, Boolean>>, IQueryable<object>>(Queryable.SkipWhile))
                .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType);

            return source.Provider.CreateQuery(
                Expression.Call(null, method, new Expression[] { source.Expression, Expression.Quote(predicate) }));
        }

        /// <summary>
        /// Allows a user to write a dynamic Distinct using the semantics of a queryable set.
        /// </summary>
        /// <param name="source">The query to select from.</param>
        /// <param name="sourceType">The source type of the query.</param>
        /// <returns>IQueryable.</returns>
        public static IQueryable Distinct(this IQueryable source, Type sourceType)
        {
            if (source == null) throw new ArgumentNullException("source");

            // Distinct takes only the source expression and needs no lambda.
            MethodInfo method = new Func<IQueryable<object>, IQueryable<object>>(Queryable.Distinct)
                .Method.GetGenericMethodDefinition().MakeGenericMethod(sourceType);

            return source.Provider.CreateQuery(
                Expression.Call(null, method, new Expression[] { source.Expression }));
        }

        /// <summary>
        /// Converts the IEnumerable source to a concatenated string.
        /// </summary>
        /// <param name="source">The source IEnumerable.</param>
        /// <param name="separator">The string used to separate the items.</param>
        /// <returns>The resulting string.</returns>
        public static string ToConcatenatedString(this IEnumerable<String> source, String separator)
        {
            return source.ToConcatenatedString(s => s, separator);
        }

        /// <summary>
        /// Converts the IEnumerable source to a concatenated string.
        /// </summary>
        /// <typeparam name="T">The source IEnumerable type.</typeparam>
        /// <param name="source">The source IEnumerable.</param>
        /// <param name="selector">The selector function, selecting out the string value for the item.</param>
        /// <param name="separator">The string used to separate the items.</param>
        /// <returns>The resulting string.</returns>
        public static string ToConcatenatedString<T>(this IEnumerable<T> source, Func<T, String> selector, String separator)
        {
            var builder = new StringBuilder();
            // written is false until an item has been written. After that, the separator is placed
            // before each later item. For example, "a","b","c" with "," gives "a,b,c", and an
            // empty source gives an empty string.
            bool written = false;
            foreach (T item in source)
            {
                if (written)
                    builder.Append(separator);

                builder.Append(selector(item));

                written = true;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts the IEnumerable source to a LinkedList.
        /// </summary>
        /// <typeparam name="T">The IEnumerable type to convert.</typeparam>
        /// <param name="source">The IEnumerable source.</param>
        /// <returns>The resulting LinkedList.</returns>
        public static LinkedList<T> ToLinkedList<T>(this IEnumerable<T> source)
        {
            return new LinkedList<T>(source);
        }

        /// <summary>
        /// Returns a cache enumerable sequence if the caching is already done otherwise will perform the IEnumerable sequence, cache it in the Application Http Cache and return the IEnumerable sequence.
        /// </summary>
        /// <typeparam name="T">The type of the source IEnumerable.</typeparam>
        /// <param name="query">The source IEnumerable.</param>
        /// <returns>The result IEnumerable.</returns>
        public static IEnumerable<T> FromCache<T>(this IQueryable<T> query)
        {
            // The default caches at Normal priority with a one-minute sliding expiration.
            return query.FromCache(CacheItemPriority.Normal, TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Returns a cache enumerable sequence if the caching is already done otherwise will perform the IEnumerable sequence, cache it in the Application Http Cache and return the IEnumerable sequence.
        /// </summary>
        /// <typeparam name="T">The type of the source IEnumerable.</typeparam>
        /// <param name="query">The source IEnumerable.</param>
        /// <param name="priority">The caching priority.</param>
        /// <param name="slidingExpiration">The sliding timespan.</param>
        /// <returns>The result IEnumerable.</returns>
        public static IEnumerable<T> FromCache<T>(this IQueryable<T> query, CacheItemPriority priority, TimeSpan slidingExpiration)
        {
            // The key comes from the query's expression with its captured values evaluated. Two
            // queries that differ only in a captured variable therefore get different keys.
            string cacheKey = GetCacheKey(query);

            // The cached object is the same List instance for every caller, so changes a caller
            // makes to it are seen by later reads. An entry stored under this key as something
            // other than List<T> is treated as a miss.
            List<T> cached = HttpRuntime.Cache.Get(cacheKey) as List<T>;

            // On a miss, the query runs immediately through ToList and the list is stored. Two
            // requests that miss at the same time both run the query, and the later Insert
            // replaces the earlier entry.
            if (cached == null)
            {
                cached = query.ToList();
                // Entries have no absolute expiry. They stay while they are read at least once per
                // sliding window, or until the cache evicts them by priority.
                HttpRuntime.Cache.Insert(cacheKey, cached, null, Cache.NoAbsoluteExpiration, slidingExpiration, priority, null);
            }

            return cached;
        }

        /// <summary>
        /// Deletes the cache for a FromCache query.
        /// </summary>
        /// <typeparam name="T">The FromCache query type.</typeparam>
        /// <param name="query">The existing FromCache query (clear as mud??)</param>
        public static void DeleteCache<T>(this IQueryable<T> query)
        {
            string cacheKey = GetCacheKey(query);

            // The entry is removed only when it is present as a List<T>, the same form that
            // FromCache stores.
            List<T> cached = HttpRuntime.Cache.Get(cacheKey) as List<T>;

            if (cached != null)
            {
                HttpRuntime.Cache.Remove(cacheKey);
            }
        }

        /// <summary>
        /// Handles retrieving a string that represents the sql statement of the query, then performs an MD5 hash on it so that it is unique and records it there.
        /// </summary>
        /// <param name="query">The query object.</param>
        /// <returns>The cache key (used for retrieval later.)</returns>
        public static string GetCacheKey(this IQueryable query)
        {
            Expression expression = query.Expression;

            // Closures and other local sub-expressions are evaluated into constants. Their values,
            // rather than their variable names, then appear in the key text.
            expression = Evaluator.PartialEval(expression, CanBeEvaluatedLocally);
            // Local collections are expanded, so a query using Contains over a list gets a key
            // that depends on the list's contents.
            expression = LocalCollectionExpander.Rewrite(expression);

            var key = expression.ToString();
            // The expression text can be long, so it is reduced to a fixed-length fingerprint for
            // use as the cache key.
            key = key.ToMd5Fingerprint();
            return key;
        }

        /// <summary>
        /// Determines whether [can be evaluated locally] [the specified expression].
        /// </summary>
        private static Func<Expression, bool> CanBeEvaluatedLocally
        {
            get
            {
                return delegate(Expression expression)
                {
                    // Lambda parameters cannot be evaluated without a row, and IQueryable nodes
                    // would run a query if evaluated, so both stay in the tree. Everything else is
                    // folded to a value.
                    if (expression.NodeType == ExpressionType.Parameter) return false;
                    else if (typeof(IQueryable).IsAssignableFrom(expression.Type)) return false;
                    return true;
                };
            }
        }

        /// <summary>
        /// Applies expansion to a query to support the invocation of expression within the query. 
        /// </summary>
        /// <typeparam name="T">The entity type to return.</typeparam>
        /// <param name="query">The query to be expanded.</param>
        /// <returns>A queryable entity with expressions expanded.</returns>
        public static IQueryable<T> AsExpandable<T>(this IQueryable<T> query)
        {
            // A query that is already expandable is returned as it is, so it is not wrapped twice.
            if (query is ExpandableQuery<T>) return query;
            return new ExpandableQuery<T>(query);
        }

        /// <summary>
        /// Performs the encapsulated operation on each item in source.
        /// </summary>
        /// <typeparam name="T">The element type of the enumerable sequence.</typeparam>
        /// <param name="source">The source of type IEnumerable[T] to apply to each element.</param>
        /// <param name="action">The Action[T] to perform on each element of the collection.</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // This overload runs action at once for every item.
            foreach (T item in source) action(item);
        }

        /// <summary>
        /// Performs the encapsulated operation on each item in source.
        /// </summary>
        /// <typeparam name="T">The element type of the enumerable sequence.</typeparam>
        /// <param name="source">The source of type IEnumerable[T] to apply to each element.</param>
        /// <param name="action">The Action[T] to perform on each element of the collection.</param>
        public static IEnumerable<TResult> ForEach<T, TResult>(this IEnumerable<T> source, Func<T, TResult> action)
        {
            // This overload is lazy: action runs only when the result is enumerated. In
            // SearchByTerm, that happens when Aggregate reads it.
            foreach (T item in source) yield return action(item);
        }

        /// <summary>
        /// Returns a mapped view on this queryable source.
        /// </summary>
        /// <typeparam name="TElement">The type of the queryable element.</typeparam>
        /// <param name="source">The source queryable to map.</param>
        /// <returns>An IMappedQueryable[TElement] instance of the source query.</returns>
        public static IMappedQueryable<TElement> AsMapped<TElement>(this IQueryable<TElement> source)
        {
            // An already mapped query is reused, so repeated calls add mappings to the same
            // instance.
            return source as IMappedQueryable<TElement> ?? new MappedQuery<TElement>(source);
        }

        /// <summary>
        /// Returns a mapped view on this queryable source.
        /// </summary>
        /// <typeparam name="TElement">The type of the queryable element.</typeparam>
        /// <typeparam name="TResult">The type of the mapped expression.</typeparam>
        /// <param name="source">The source queryable to map.</param>
        /// <param name="member">The member of the mapped object to use for the mapping.</param>
        /// <param name="expression">The expression to map.</param>
        /// <returns>An IMappedQueryable[TElement] instance of the source query.</returns>
        public static IMappedQueryable<TElement> AsMapped<TElement, TResult>(this IQueryable<TElement> source, MemberInfo member, Expression<Func<TElement, TResult>> expression)
        {
            var mapped = source.AsMapped();
            // The mapping is set on the returned instance, which is the source itself when it was
            // already mapped.
            mapped.SetMapping<TResult>(member, expression);
            return mapped;
        }

        /// <summary>
        /// Encodes translations onto a query so that calls to the SqlMethods namespace are resolved to calls to the CLR
        /// equivalents.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The query to encode.</param>
        /// <returns>A translated query.</returns>
        public static IQueryable<T> WithTranslations<T>(this IQueryable<T> source)
        {
            return source.Provider.CreateQuery<T>(source.Expression.WithTranslations());
        }

        /// <summary>
        /// Encodes translations onto a query so that calls to the SqlMethods namespace are resolved to calls to 
        /// the CLR equivalents.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The query to encode.</param>
        /// <param name="map">The map of translations to be used (if any are present, otherwise defaults will be used.)</param>
        /// <returns>A translated query.</returns>
        public static IQueryable<T> WithTranslations<T>(this IQueryable<T> source, TranslationMap map)
        {
            return source.Provider.CreateQuery<T>(source.Expression.WithTranslations(map));
        }

        /// <summary>
        /// Attempts to cast the IQueryable[T] source into a QueryTranslator[T] for interception of the query, if it is not already a QueryTranslator.
        /// As a query translator it will run the result of the query through the supplied visitors.
        /// </summary>
        /// <typeparam name="T">The element type of the query.</typeparam>
        /// <param name="source">The source IQueryable[T].</param>
        /// <param name="visitors">The set of visitors to use.</param>
        /// <returns>An IQueryable[T] containing a QueryTranslator that will run the results of this query through the supplied visitors when the query results are enumerated.</returns>
        /// <exception cref="System.ArgumentNullException">source</exception>
        public static IQueryable<T> InterceptWith<T>(this IQueryable<T> source, params ExpressionVisitor[] visitors)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // A new translator wraps the source even when the source is already one.
            return new QueryTranslator<T>(source, visitors);
        }

        /// <summary>
        /// Uses SQL IN() semantics to compute results rather than an intensive calculation of query results.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="source">The source query to be filtered.</param>
        /// <param name="selector">The value to filter on, the "equals" portion of the IN() statement.</param>
        /// <param name="values">The potential list of values, the list of potential values for the IN() statement.</param>
        /// <returns>A query over the source with the added IN() filter.</returns>
        public static IEnumerable<T> In<T, TValue>(this IQueryable<T> source, Expression<Func<T, TValue>> selector, IEnumerable<TValue> values)
        {
            // Values are sent in blocks of at most 2000, the maxContainsLimit, per IN() list.
            return source.In(selector, maxContainsLimit, values);
        }

        /// <summary>
        /// Uses SQL IN() semantics to compute results rather than an intensive calculation of query results.
        /// </summary>
        /// <typeparam name="T">The type of the object being filtered.</typeparam>
        /// <typeparam name="TValue">The type of the value of the key being filtered.</typeparam>
        /// <param name="source">The enumerable sequence that is being used to filter out values.</param>
        /// <param name="selector">An expression to extract the value from an object that is handled by the enumerable collection</param>
        /// <param name="values">The potential list of values, the list of potential values for the IN() statement.</param>
        /// <returns>The resulting IEnumerable is the joined data set (performed wrapped in an IEnumerable to ensure that the Aggregation is returned and does not recalculate.)</returns>
        public static IEnumerable<T> In<T, TValue>(this IEnumerable<T> source, Expression<Func<T, TValue>> selector, IEnumerable<TValue> values)
        {
            return source.AsQueryable().In<T, TValue>(selector, maxContainsLimit, values);
        }

        /// <summary>
        /// Uses SQL IN() semantics to compute results rather than an intensive calculation of query results.
        /// </summary>
        /// <typeparam name="T">The type of the object being filtered.</typeparam>
        /// <typeparam name="TValue">The type of the value of the key being filtered, or the "equals" side of the IN() statement.</typeparam>
        /// <param name="source">The enumerable sequence that is being used to filter out values.</param>
        /// <param name="selector">An expression to extract the value from an object that is handled by the enumerable collection</param>
        /// <param name="blockSize">The size of each block that will be used to join to.  NOTE: Limits are often set by the database, therefore users should be cognizant of what limits can be set within the database so as to not to overflow and generaet errors.</param>
        /// <param name="values">The potential list of values, the list of potential values for the IN() statement.</param>
        /// <returns>The resulting IEnumerable is the joined data set.</returns>
        static IEnumerable<T> In<T, TValue>(this IQueryable<T> source, Expression<Func<T, TValue>> selector, Int32 blockSize, IEnumerable<TValue> values)
        {
            // The Enumerable.Contains method is resolved once per call and reused for every block.
            MethodInfo containsMethod = LinqExtensions.GetContainsMethod<TValue>();

            // Each block becomes its own query against source. For example, 4500 values give
            // blocks of 2000, 2000 and 500, so three queries run, one after another, as the result
            // is enumerated. Enumerating the result again re-runs them all.
            foreach (TValue[] list in values.GetBlocks(blockSize))
            {
                ParameterExpression parameter
                    = Expression.Parameter(typeof(T), "row");

                // The selector is invoked on the row parameter rather than having its body
                // inlined. This gives each block a fresh parameter named row.
                InvocationExpression body
                    = Expression.Invoke(selector, parameter);

                // The block array is a typed constant. Contains over a constant array is what the
                // provider turns into an IN() list.
                ConstantExpression arrayExpr =
                    Expression.Constant(list, typeof(TValue[]));

                MethodCallExpression contains
                    = Expression.Call(containsMethod, arrayExpr, body);

                Expression<Func<T, Boolean>> lambda
                    = Expression.Lambda<Func<T, Boolean>>(contains, parameter);

                //Add the output to the collection [ordered set, but it might contain duplicates]
                foreach (T item in source.Where(lambda))
                    yield return item;
            }
        }

        /// <summary>
        /// Uses SQL NOT IN() semantics to compute results rather than an intensive calculation of query results.
        /// </summary>
        /// <typeparam name="T">The type of the object being filtered.</typeparam>
        /// <typeparam name="TValue">The type of the value of the key being filtered, or the "equals" side of the IN() statement.</typeparam>
        /// <param name="source">The enumerable sequence that is being used to filter out values.</param>
        /// <param name="selector">An expression to extract the value from an object that is handled by the enumerable collection</param>
        /// <param name="values">The list of potential values, the list of potential values for the IN() statement.</param>
        /// <returns>The resulting IEnumerable is the joined data set (performed wrapped in an IEnumerable to ensure that the Aggregation is returned and does not recalculate.)</returns>
        public static IEnumerable<T> NotIn<T, TValue>(this IQueryable<T> source, Expression<Func<T, TValue>> selector, IEnumerable<TValue> values)
        {
            return source.NotIn(selector, maxContainsLimit, values);
        }

        /// <summary>
        /// Uses SQL NOT IN() semantics to compute results rather than an intensive calculation of query results.
        /// </summary>
        /// <typeparam name="T">The type of the object being filtered.</typeparam>
        /// <typeparam name="TValue">The type of the value of the key being filtered, or the "equals" side of the IN() statement.</typeparam>
        /// <param name="source">The enumerable sequence that is being used to filter out values.</param>
        /// <param name="selector">An expression to extract the value from an object that is handled by the enumerable collection</param>
        /// <param name="values">The list of potential values, the list of potential values for the IN() statement.</param>
        /// <returns>The resulting IEnumerable is the joined data set (performed wrapped in an IEnumerable to ensure that the Aggregation is returned and does not recalculate.)</returns>
        public static IEnumerable<T> NotIn<T, TValue>(this IEnumerable<T> source, Expression<Func<T, TValue>> selector, IEnumerable<TValue> values)
        {
            return source.AsQueryable().NotIn<T, TValue>(selector, maxContainsLimit, values);
        }

        /// <summary>
        /// Uses SQL NOT IN() semantics to compute results rather than an intensive calculation of query results.
        /// </summary>
        /// <typeparam name="T">The type of the object being filtered.</typeparam>
        /// <typeparam name="TValue">The type of the value of the key being filtered, or the "equals" side of the IN() statement.</typeparam>
        /// <param name="source">The enumerable sequence that is being used to filter out values.</param>
        /// <param name="selector">An expression to extract the value from an object that is handled by the enumerable collection</param>
        /// <param name="blockSize">The size of each block that will be used to join to.  NOTE: Limits are often set by the database, therefore users should be cognizant of what limits can be set within the database so as to not to overflow and generaet errors.</param>
        /// <param name="values">The list of potential values, the list of potential values for the IN() statement.</param>
        /// <returns>The resulting IEnumerable is the joined data set.</returns>
        static IEnumerable<T> NotIn<T, TValue>(this IQueryable<T> source, Expression<Func<T, TValue>> selector, Int32 blockSize, IEnumerable<TValue> values)
        {
            MethodInfo containsMethod = LinqExtensions.GetContainsMethod<TValue>();

            // Each block adds a NOT IN() test, and the tests are joined with AND, so one query
            // keeps only the rows that are in none of the blocks.
            ParameterExpression parameter
                = Expression.Parameter(typeof(T), "row");

            InvocationExpression body
                = Expression.Invoke(selector, parameter);

            Expression notIn = null;

            foreach (TValue[] list in values.GetBlocks(blockSize))
            {
                ConstantExpression arrayExpr =
                    Expression.Constant(list, typeof(TValue[]));

                MethodCallExpression contains
                    = Expression.Call(containsMethod, arrayExpr, body);

                notIn = notIn == null ? Expression.Not(contains) : Expression.AndAlso(notIn, Expression.Not(contains));
            }

            if (notIn != null)
                foreach (T item in source.Where(Expression.Lambda<Func<T, Boolean>>(notIn, parameter)))
                    yield return item;

            // values is enumerated again here. With no values there are no blocks, so the whole
            // source is yielded unfiltered.
            if (values.Count() == 0)
                foreach (T item in source)
                    yield return item;
        }

        /// <summary>
        /// Gets the contains method using reflection.
        /// </summary>
        /// <typeparam name="TValue">The type of value being used.</typeparam>
        /// <returns>The valid instance of the contains MethodInfo object for the instance of TValue.</returns>
        static MethodInfo GetContainsMethod<TValue>()
        {
            MethodInfo containsMethod = null;
            // Of the Contains overloads, the generic one with two parameters (source and value) is
            // picked. The overload that also takes a comparer has three parameters.
            foreach (MethodInfo method in typeof(Enumerable).GetMethods(BindingFlags.Static | BindingFlags.Public))
            {
                if (method.Name == "Contains"
                    && method.IsGenericMethodDefinition
                    && method.GetParameters().Length == 2)
                {
                    containsMethod =
                        method.MakeGenericMethod(typeof(TValue));
                    break;
                }
            }

            // If no matching overload is found, this throws InvalidOperationException instead of
            // returning null into Expression.Call.
            if (containsMethod == null)
                throw new InvalidOperationException
                    ("Unable to locate Contains");

            return containsMethod;
        }

        /// <summary>
        /// Returns blocks of type T, supplied by the source enumerable.
        /// </summary>
        /// <typeparam name="T">The type to supply back.</typeparam>
        /// <param name="source">The source enumerable to use.</param>
        /// <param name="blockSize">The size of the blocks to be supplied.</param>
        /// <returns>The resulting enumerable of block arrays.</returns>
        static IEnumerable<T[]> GetBlocks<T>(this IEnumerable<T> source, Int32 blockSize)
        {
            // The list is created with capacity blockSize and reused for every block.
            var list = new List<T>(blockSize);

            foreach (T item in source)
            {
                list.Add(item);
                if (list.Count == blockSize)
                {
                    // ToArray copies the items, so clearing the list does not change the block
                    // already handed out.
                    yield return list.ToArray();
                    list.Clear();
                }
            }

            // The last partial block is still returned. For example, 5 items with a block size of
            // 2 give blocks of 2, 2 and 1, and an empty source gives no blocks.
            if (list.Count > 0)
            {
                yield return list.ToArray();
            }
        }

        #region CSV

        /// <summary>
        /// Dump a csv of the complete data, all fields will be wrapped as string fields.  If any field exceeds the limit for an excel file, it will be cropped and an ellipsis (...) put at the end.
        /// </summary>
        /// <param name="query">The query to dump to CSV.</param>
        /// <param name="fileName">The file to dump to.</param>
        public static void DumpCSV(this IQueryable query, string fileName)
        {
            DumpCSV(query, fileName, true);
        }

        /// <summary>
        /// Dump a csv of the complete data, all fields will be wrapped as string fields.  If any field exceeds the limit for an excel file, it will be cropped and an ellipsis (...) put at the end.
        /// </summary>
        /// <param name="query">The query to dump to CSV.</param>
        /// <param name="fileName">The file to dump to.</param>
        /// <param name="deleteFile">Determines if the file will be deleted if it already exists.</param>
        public static void DumpCSV(this IQueryable query, string fileName, bool deleteFile)
        {
            // The file is deleted only when deleteFile is true. This lets the CreateNew below
            // succeed when a file of that name was already there.
            if (File.Exists(fileName) && deleteFile)
            {
                File.Delete(fileName);
            }

            // FileMode.CreateNew throws an IOException if the file already exists. When deleteFile
            // is false and the file is present, nothing is written.
            using (FileStream file = new FileStream(fileName, FileMode.CreateNew))
            {
                using (StreamWriter writer = new StreamWriter(file))
                {
                    bool first = true;
                    PropertyInfo[] properties = default(PropertyInfo[]);
                    FieldInfo[] fields = default(FieldInfo[]);
                    Type type = null;
                    bool isAnonymous = false;

                    foreach (var v in query)
                    {
                        // The row type, its property list and its field list are read once, from
                        // the first row. Every later row is read with those same members, so the
                        // query is expected to yield rows of one type. An empty query leaves an
                        // empty file with no header.
                        if (type == null)
                        {
                            type = v.GetType();
                            isAnonymous = type.IsAnonymous();
                            properties = type.GetProperties();
                            fields = type.GetFields();
                        }

                        //Headers
                        bool firstField = true;
                        // Anonymous types expose their values as properties, so those rows are
                        // written from properties. Every other type is written from its public
                        // fields only, and its properties are ignored.
                        if (isAnonymous)
                        {
                            // The header line comes from member names and is written only before
                            // the first data row, because first is cleared straight after.
                            if (first)
                            {
                                foreach (PropertyInfo p in properties)
                                {
                                    if (!firstField)
                                        writer.Write(",");
                                    else
                                        firstField = false;

                                    writer.Write(p.Name);
                                }

                                writer.WriteLine();
                            }

                            first = false;

                            // firstField is reset before the data members so that the comma goes
                            // only between values, never before the first one.
                            firstField = true;

                            foreach (PropertyInfo p in properties)
                            {
                                if (!firstField)
                                    writer.Write(",");
                                else
                                    firstField = false;

                                DumpValue(p.GetValue(v, null), writer);
                            }
                        }
                        else
                        {
                            if (first)
                            {
                                foreach (FieldInfo p in fields)
                                {
                                    if (!firstField)
                                        writer.Write(",");
                                    else
                                        firstField = false;

                                    writer.Write(p.Name);
                                }

                                writer.WriteLine();
                            }

                            first = false;

                            firstField = true;

                            foreach (FieldInfo p in fields)
                            {
                                if (!firstField)
                                    writer.Write(",");
                                else
                                    firstField = false;

                                DumpValue(p.GetValue(v), writer);
                            }
                        }

                        // Each row ends with its own line break. This follows the header's
                        // WriteLine on the first row.
                        writer.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether or not the type provided is anonymous.
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>True if the type is anonoymous (and actually an anon type.)</returns>
        internal static bool IsAnonymous(this Type type)
        {
            // A null type is rejected up front, before any reflection call is made on it.
            if (type == null)
                throw new ArgumentNullException("type");
            // All of these must hold: the type carries CompilerGeneratedAttribute, is generic, has
            // "AnonymousType" in its name, has a C# "<>" or VB "VB$" name prefix, and is not
            // public. A compiler-generated closure class fails the name test.
            return
              Attribute.IsDefined(type, typeof(CompilerGeneratedAttribute), false)
              && type.IsGenericType && type.Name.Contains("AnonymousType")
              && (type.Name.StartsWith("<>") || type.Name.StartsWith("VB$"))
              && (type.Attributes & TypeAttributes.NotPublic) == TypeAttributes.NotPublic;
        }

        /// <summary>
        /// Dumps the value to the CSV.
        /// </summary>
        /// <param name="v">The value to dump.</param>
        /// <param name="writer">The stream to dump to.</param>
        static void DumpValue(object v, StreamWriter writer)
        {
            if (v != null)
            {
                TypeCode code = Type.GetTypeCode(v.GetType());

                switch (code)
                {
                    case TypeCode.String:
                        {
                            string val = (string)v;
                            // Only strings containing a comma, a double quote or a line feed are
                            // quoted. Embedded quotes are doubled first, so a value such as a"b is
                            // written as "a""b". Other strings are written as they are.
                            bool quoted = val.Contains(",") || val.Contains("\"") || val.Contains("\n");
                            if (quoted)
                                val = val.Replace("\"", "\"\"");

                            // The length test runs after the quotes are doubled, so doubled
                            // quotes count towards the limit. Anything longer than 31735
                            // characters, quoted or not, is cut to its first 31732 characters
                            // plus "...", which again gives 31735 characters.
                            if (val.Length > 31735)
                                val = val.Substring(0, 31732) + "...";

                            writer.Write(quoted ? "\"" + val + "\"" : val);
                        }
                        break;
                    // Non-string values go through StreamWriter.Write(object), which writes their
                    // ToString text without quoting or cropping. A null value writes nothing, so
                    // the cell is left empty between its commas.
                    default:
                        writer.Write(v);
                        break;
                }

            }
        }
        #endregion CSV

        #endregion Public Methods
    }
}
