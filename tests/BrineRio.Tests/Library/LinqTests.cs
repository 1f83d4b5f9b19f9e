/*
 * Tests pin down LINQ extension operators for IEnumerable and IQueryable. They cover search that
 * puts exact matches before SQL-like pattern matches, ordering that starts or continues a sort,
 * range taking, and untyped operators driven by Type arguments. Sequence helpers, In and NotIn
 * over long value lists, and CSV dumping to a file are tested too. The static Rows array is shared
 * by several tests and only ever read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Xunit;

namespace BrineRio.Tests.Library
{
    public class LinqTests
    {
        public class Row
        {
            public int Id;
            public string Name;
            public string Town;
        }

        /// <summary>
        /// For the term "ab", id 1 matches exactly and id 2 contains it; id 3 can only match
        /// through its town "Abuja" if case is ignored.
        /// </summary>
        private static readonly Row[] Rows =
        {
            new Row { Id = 1, Name = "ab", Town = "Oslo" },
            new Row { Id = 2, Name = "cabd", Town = "Rome" },
            new Row { Id = 3, Name = "xyz", Town = "Abuja" },
        };

        [Fact]
        public void InMemorySearchPutsExactMatchesFirst()
        {
            var found = Rows.Search(new[] { "ab" }, r => r.Name, r => r.Town).Select(r => r.Id);
            Assert.Equal(new[] { 1, 2, 3 }, found);                               // exact "ab" first, then like matches
            // No name equals "zz", and in the pattern "_" stands for one character and "%" for any
            // run, so only "cabd" matches.
            Assert.Equal(new[] { 2 }, Rows.SearchByTerm("zz", "c_b%", r => r.Name).Select(r => r.Id));
            // The format turns the term "x" into the prefix pattern "x%".
            Assert.Equal(new[] { 3 }, Rows.Search("{0}%", new[] { "x" }, r => r.Name).Select(r => r.Id));
            // With no terms, nothing matches.
            Assert.Empty(Rows.Search(new string[0], r => r.Name));
        }

        [Fact]
        public void QueryableSearchStaysWithTheSourceProvider()
        {
            var found = Rows.AsQueryable().AsTranslated().Search(new[] { "ab" }, r => r.Name, r => r.Town);
            // The result keeps the translated provider rather than falling back to LINQ to
            // Objects.
            Assert.IsNotType<EnumerableQuery<Row>>(found.Provider);
            Assert.Equal(new[] { 1, 2, 3 }, found.Select(r => r.Id));             // Like runs through the translator
        }

        [Fact]
        public void SearchByTermWithAccumulatorsAppends()
        {
            IEnumerable<Row> matches = Enumerable.Empty<Row>(), likes = Enumerable.Empty<Row>();
            // Exact hits on "xyz" go into matches, and the "%a%" pattern collects the names
            // containing "a" into likes.
            Rows.SearchByTerm("xyz", "%a%", ref matches, ref likes, r => r.Name);
            Assert.Equal(new[] { 3 }, matches.Select(r => r.Id));
            Assert.Equal(new[] { 1, 2 }, likes.Select(r => r.Id));
            // This queryable overload, called without selectors, throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Rows.AsQueryable().SearchByTerm("a", "a"));
        }

        [Fact]
        public void ContinueOrderByStartsOrContinuesAnOrdering()
        {
            // Two rows share the name "b", so the second key decides their order.
            var data = new[] { new Row { Id = 2, Name = "b" }, new Row { Id = 1, Name = "b" }, new Row { Id = 3, Name = "a" } };
            // The first call starts the sort and the second acts as ThenBy: a (3), then b broken
            // by id (1, 2).
            Assert.Equal(new[] { 3, 1, 2 }, data.AsQueryable().ContinueOrderBy(r => r.Name).ContinueOrderBy(r => r.Id).Select(r => r.Id));
            Assert.Equal(new[] { 3, 2, 1 }, data.AsQueryable().ContinueOrderBy(r => r.Name).ContinueOrderByDescending(r => r.Id).Select(r => r.Id));
            Assert.Equal(new[] { 3, 2, 1 }, data.AsQueryable().ContinueOrderByDescending(r => r.Id).Select(r => r.Id));
            Assert.Equal(new[] { 3, 1, 2 }, data.ContinueOrderBy(r => r.Name).ContinueOrderBy(r => r.Id).Select(r => r.Id));
            // The enumerable version descends on both keys: b (2, 1), then a (3).
            Assert.Equal(new[] { 2, 1, 3 }, data.ContinueOrderByDescending(r => r.Name).ContinueOrderByDescending(r => r.Id).Select(r => r.Id));
            // A null key returns the very same source instance.
            Assert.Same(data, data.ContinueOrderBy<Row, int>(null));
        }

        [Fact]
        public void TakeRangeStartsAfterStartAndStopsAtEnd()
        {
            var numbers = Enumerable.Range(1, 6);
            // Items are skipped while the start predicate holds (1, 2), then taken while the end
            // predicate holds (3, 4); the first failing item, 5, is kept by default.
            Assert.Equal(new[] { 3, 4, 5 }, numbers.TakeRange(x => x < 3, x => x < 5));
            // Passing false leaves out that closing item.
            Assert.Equal(new[] { 3, 4 }, numbers.TakeRange(x => x < 3, x => x < 5, false));
            Assert.Throws<ArgumentNullException>(() => numbers.TakeRange(null, x => true));
        }

        [Fact]
        public void UntypedOperatorsBuildTheSameQueries()
        {
            IQueryable source = Rows.AsQueryable();
            Expression<Func<Row, bool>> notFirst = r => r.Id > 1;
            Expression<Func<Row, string>> byTown = r => r.Town;
            Expression<Func<Row, int>> byId = r => r.Id;
            Expression<Func<Row, int, bool>> indexed = (r, i) => i < 2;

            // Each untyped operator is given the element type, and the key type where there is
            // one, alongside an untyped lambda.
            var ordered = source.Where(typeof(Row), notFirst).OrderBy(typeof(Row), typeof(string), byTown);
            // Ids above 1 leave Rome (2) and Abuja (3); sorted by town Abuja comes first, and Take
            // keeps id 3.
            Assert.Equal(new[] { 3 }, ordered.ThenBy(typeof(Row), typeof(int), byId).Take(typeof(Row), 1).Cast<Row>().Select(r => r.Id));
            Assert.Equal(new[] { 3, 2 }, source.OrderByDescending(typeof(Row), typeof(int), byId).Cast<Row>().Select(r => r.Id).Take(2));
            // The towns are all different so the descending tie-break never applies; the final
            // OrderBy only lets the set be compared.
            Assert.Equal(new[] { 1, 2, 3 }, source.OrderBy(typeof(Row), typeof(string), byTown).ThenByDescending(typeof(Row), typeof(int), byId).Cast<Row>().Select(r => r.Id).OrderBy(i => i));
            Assert.Equal(new[] { "ab", "cabd", "xyz" }, source.Select(typeof(Row), typeof(string), (Expression<Func<Row, string>>)(r => r.Name)).Cast<string>());
            // The indexed overload passes each element's position, so the first two rows pass.
            Assert.Equal(new[] { 1, 2 }, source.Where(typeof(Row), indexed).Cast<Row>().Select(r => r.Id));
            Assert.Equal(new[] { 2, 3 }, source.Skip(typeof(Row), 1).Cast<Row>().Select(r => r.Id));
            Assert.Equal(new[] { 1 }, source.TakeWhile(typeof(Row), (Expression<Func<Row, bool>>)(r => r.Id < 2)).Cast<Row>().Select(r => r.Id));
            Assert.Equal(new[] { 2, 3 }, source.SkipWhile(typeof(Row), (Expression<Func<Row, bool>>)(r => r.Id < 2)).Cast<Row>().Select(r => r.Id));
            // The untyped Distinct removes the repeated 1.
            Assert.Equal(2, new[] { 1, 1, 2 }.AsQueryable().Distinct(typeof(int)).Cast<int>().Count());
            Assert.Throws<ArgumentNullException>(() => source.Where(typeof(Row), null));
        }

        [Fact]
        public void SequenceHelpers()
        {
            Assert.Equal("a,b,c", new[] { "a", "b", "c" }.ToConcatenatedString(","));
            Assert.Equal("", new string[0].ToConcatenatedString(","));
            Assert.Equal("1-2", new[] { 1, 2 }.ToConcatenatedString(i => i.ToString(), "-"));
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2 }.ToLinkedList());
            var seen = new List<int>();
            new[] { 1, 2 }.ForEach(seen.Add);
            Assert.Equal(new[] { 1, 2 }, seen);
            Assert.Equal(new[] { 2, 4 }, new[] { 1, 2 }.ForEach(i => i * 2));
        }

        [Fact]
        public void InAndNotInWorkAcrossBlocks()
        {
            var rows = new[] { 1, 2400, 9999 }.Select(i => new Row { Id = i }).ToArray();
            // Values 1 to 2500 contain ids 1 and 2400 but not 9999.
            var values = Enumerable.Range(1, 2500).ToList();
            Assert.Equal(new[] { 1, 2400 }, rows.In(r => r.Id, values).Select(r => r.Id));
            Assert.Equal(new[] { 9999 }, rows.NotIn(r => r.Id, values).Select(r => r.Id));
            Assert.Equal(new[] { 2400, 9999 }, rows.AsQueryable().NotIn(r => r.Id, new[] { 1 }).Select(r => r.Id));
            // An empty value list excludes nothing from NotIn and, below, matches nothing for In.
            Assert.Equal(3, rows.NotIn(r => r.Id, new int[0]).Count());
            Assert.Empty(rows.AsQueryable().In(r => r.Id, new int[0]));
        }

        [Fact]
        public void DumpCsvQuotesAndCropsFields()
        {
            // The temporary file is removed in the finally block even when an assertion fails.
            var file = Path.GetTempFileName();
            try
            {
                var longText = new string('x', 40000);
                // The first field holds a comma and quotes, the second is 40000 characters long
                // and the last is null.
                new[] { new { Name = "a,\"b\"", Long = longText, Count = 3, Empty = (string)null } }.AsQueryable().DumpCSV(file);
                var lines = File.ReadAllLines(file);
                Assert.Equal("Name,Long,Count,Empty", lines[0]);
                // Splitting only at the first comma shows the field is wrapped in quotes with
                // inner quotes doubled: a,"b" is written as "a,""b""".
                var cells = lines[1].Split(new[] { ',' }, 2);
                Assert.Equal("\"a", cells[0]);
                Assert.StartsWith("\"\"b\"\"\",", cells[1]);
                // The long field is cropped to 31732 characters followed by "...", and the null
                // field is written as an empty cell after the count.
                Assert.Contains(new string('x', 31732) + "...,3,", lines[1]);
                Assert.DoesNotContain(new string('x', 31733), lines[1]);

                new[] { new Row { Id = 4, Name = "n" } }.AsQueryable().DumpCSV(file);
                // A second dump replaces the file's content, with headers taken from Row's fields
                // and the null town left empty.
                Assert.Equal(new[] { "Id,Name,Town", "4,n," }, File.ReadAllLines(file));
                // With false as the last argument, writing to the now existing file throws
                // IOException.
                Assert.Throws<IOException>(() => Rows.AsQueryable().DumpCSV(file, false));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
