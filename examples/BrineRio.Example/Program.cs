/*
 * Runs a handful of the library's extension methods on a three-element array and some literals,
 * and prints one line per call. It checks nothing and returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrineRio.Example
{
    /// <summary>
    /// A few of the library's calls on input built here, with their results printed.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Holds the Name that the search call matches on and the Age that the median call reads.
        /// </summary>
        private class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
        }

        private static void Main()
        {
            var people = new[]
            {
                new Person { Name = "Ada Lovelace", Age = 36 },
                new Person { Name = "Alan Turing", Age = 41 },
                new Person { Name = "Grace Hopper", Age = 85 },
            };

            Console.WriteLine("Search 'tur': " + people.Search(new[] { "tur" }, p => p.Name).Select(p => p.Name).ToConcatenatedString(", "));
            Console.WriteLine("Median age: " + people.Median(p => p.Age));
            Console.WriteLine("Short name: " + "Grace Hopper".ToShortString(8));
            Console.WriteLine("Parsed: " + "42".ParseValueOrNull<int>());
            Console.WriteLine("Day name: " + new DateTime(2024, 3, 5).GetDayName(System.Globalization.CultureInfo.GetCultureInfo("fr-FR")));
            Console.WriteLine("Rows in table: " + people.ToDataTable().Rows.Count);
        }
    }
}
