/*
 * Tests enum metadata, reflection helpers that copy or compare property values between two
 * objects, and string-to-value parsing. The small types declared first are fixtures: a [Flags]
 * enum with display-name and description attributes, a record with a primary-key column, and a
 * class whose property uses a nested enum.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Linq;
using BrineRio;
using Xunit;

namespace BrineRio.Tests.Library
{
    [AttributeUsage(AttributeTargets.All)]
    public class FieldDisplayNameAttribute : DisplayNameAttribute
    {
        public FieldDisplayNameAttribute(string name) : base(name) { }
    }

    [Flags]
    public enum Access
    {
        None = 0,
        [FieldDisplayName("Can read"), Description("Read the data")] Read = 1,
        [FieldDisplayName("Can write")] Write = 2,
    }

    public class Record
    {
        [Column(IsPrimaryKey = true)] public int Id { get; set; }
        public string Name { get; set; }
        public DateTime When { get; set; }
        public Access Rights { get; set; }
    }

    public class Shelf
    {
        public Kind Sort { get; set; }
        public enum Kind { First, Second }
    }

    public class ObjectAndParsingTests
    {
        [Fact]
        public void EnumItemsCarryDisplayNamesAndDescriptions()
        {
            var items = EnumType.GetItems<Access>().ToList();
            Assert.Equal(new[] { "Read", "Write" }, items.Select(i => i.Name));     // zero dropped for [Flags]
            Assert.Equal("Can read", items[0].DisplayName);
            Assert.Equal("Read the data", items[0].Description);
            Assert.Equal("Can write", items[1].Description);                        // falls back to the display name
            Assert.Equal("None", EnumType.GetItems(typeof(Access), true).First().Name);
            Assert.Equal("Can read, Can write", (Access.Read | Access.Write).GetDisplayName());
            // int is not an enum, so this throws; ToList makes the call enumerate, so the
            // assertion holds whether the check runs at once or on first iteration.
            Assert.Throws<ArgumentException>(() => EnumType.GetItems(typeof(int)).ToList());
        }

        [Fact]
        public void ObjectHelpersFindAttributesAndCopyProperties()
        {
            Assert.Equal("Read the data", Access.Read.GetCustomAttribute<DescriptionAttribute>().Description);
            var from = new Record { Id = 7, Name = "new", When = new DateTime(2020, 1, 2) };
            var to = new Record { Id = 1, Name = "old" };
            from.CopyPropertyValues(to);
            // Rights was never set on either record, so only Name and When actually change.
            Assert.Equal(("new", 1, new DateTime(2020, 1, 2)), (to.Name, to.Id, to.When));    // primary key never copied

            var target = new Record { Name = "keep" };
            new Record { Name = "" }.UpdatePropertyValues(target, false);
            Assert.Equal("keep", target.Name);                                                 // empty source skipped
            // A fresh Record yields an empty sequence here.
            Assert.Empty(new Record().ListOfType());
        }

        [Fact]
        public void TrackingRecordsChangesWithAndWithoutRelationships()
        {
            var plain = new Record { Name = "a", Rights = Access.Read }.UpdatePropertyValuesWithTracking(new Record { Name = "b" }, false);
            Assert.Equal(new[] { "Name" }, plain.Select(c => c.PropertyName));                // enum is no data field

            var target = new Record { Name = "b" };
            // With true the enum property counts as well, so both changes are reported; the order
            // is not fixed, hence the OrderBy.
            var followed = new Record { Name = "a", Rights = Access.Read }.UpdatePropertyValuesWithTracking(target, true);
            Assert.Equal(new[] { "Name", "Rights" }, followed.Select(c => c.PropertyName).OrderBy(n => n));
            Assert.Equal(Access.Read, target.Rights);
            // OldValue is the target's value before it was overwritten.
            Assert.Equal("b", followed.Single(c => c.PropertyName == "Name").OldValue);
            Assert.Equal(new[] { "Sort" }, new Shelf { Sort = Shelf.Kind.Second }.UpdatePropertyValuesWithTracking(new Shelf(), true).Select(c => c.PropertyName));   // nested public type
        }

        [Fact]
        public void ParsingGivesValuesOrNull()
        {
            Assert.Equal(5, "5".ParseValueOrNull<int>());
            Assert.Null("x".ParseValueOrNull<int>());
            Assert.Equal(Access.Write, "Write".ParseValueOrNull<Access>());
            // A numeric string also parses to an enum: "2" is Write.
            Assert.Equal(Access.Write, "2".ParseValueOrNull(typeof(Access)));
            // A nullable target type parses as its underlying type.
            Assert.Equal(2.5m, "2.5".ParseValueOrNull(typeof(decimal?)));
            // Null input gives null rather than an exception.
            Assert.Null(((string)null).ParseValueOrNull(typeof(int)));
            Assert.Equal("s", "s".ParseValue<string>());
            Assert.Equal(new Version(1, 2), "1.2".ParseValue<Version>());
            // An unparseable value returns null, but a type with no parse support at all throws.
            Assert.Throws<ArgumentException>(() => "x".ParseValueOrNull(typeof(object)));
        }

        [Fact]
        public void TryReturnsDefaultOnFailure()
        {
            // The fallback value replaces the exception thrown by int.Parse.
            Assert.Equal(-1, "x".Try(int.Parse, -1));
            Assert.Equal(3, "3".Try(int.Parse));
            // The action overload reports success as a bool: false when it throws, true otherwise.
            Assert.False(0.Try(i => { throw new InvalidOperationException(); }));
            Assert.True(0.Try(i => { }));
        }
    }
}
