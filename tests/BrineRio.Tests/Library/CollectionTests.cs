/*
 * Tests pin down extension helpers on List, Stack and sequences: removal by predicate, median,
 * multi-item peek and pop, and conversion to a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BrineRio.Tests.Library
{
    public class CollectionTests
    {
        [Fact]
        public void ListHelpers()
        {
            var list = new List<int> { 1 };
            list.AddRange(new[] { 2, 3, 2 });
            // Every element that matches is removed, so both 2s go.
            list.Remove(x => x == 2);
            Assert.Equal(new[] { 1, 3 }, list);
            // With an even count the two middle values of the sorted list are averaged: 1,2,5,9
            // gives (2+5)/2 = 3.5.
            Assert.Equal(3.5, new[] { 5.0, 2.0, 1.0, 9.0 }.Median(x => x));
            Assert.Equal(2, new[] { 3, 1, 2 }.Median(x => x));
            // An empty sequence gives 0 rather than throwing.
            Assert.Equal(0, new int[0].Median(x => x));
        }

        [Fact]
        public void StackPeekAndPopTakeFromTheTop()
        {
            // The constructor pushes 1, 2 and 3 in turn, so 3 is on top.
            var stack = new Stack<int>(new[] { 1, 2, 3 });
            Assert.Equal(new[] { 3, 2 }, stack.Peek(2));
            Assert.Equal(new[] { 3, 2 }, stack.Pop(2));
            Assert.Single(stack);
            // Asking for more items than the stack holds throws, and the following check shows
            // nothing was removed.
            Assert.Throws<InvalidOperationException>(() => stack.Pop(2));
            Assert.Single(stack);                                                   // nothing popped
        }

        [Fact]
        public void ToDataTableHasAColumnPerPropertyAndARowPerItem()
        {
            var table = new[] { new Record { Id = 1, Name = "a" }, new Record { Id = 2 } }.ToDataTable();
            // Columns follow the order in which Record declares its properties.
            Assert.Equal(new[] { "Id", "Name", "When", "Rights" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("a", table.Rows[0]["Name"]);
            // A null property is stored as DBNull.
            Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);
        }
    }
}
