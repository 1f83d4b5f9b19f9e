/*
 * Checks that the extension's command-table XML agrees with the compiled constants. The two
 * GuidSymbol values must equal those in Guids. Each public static uint field of Commands needs an
 * IDSymbol of the same name and value, and the Button ids must be exactly the command names. The
 * file is located by searching upward from the test output folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BrineRio.AutomaticVersions;
using Xunit;

namespace BrineRio.Tests.Extension
{
    public class CommandTableTests
    {
        private static readonly XNamespace Vsct = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";

        /// <summary>
        /// Walks up to the first ancestor folder holding BrineRio.sln, so the test runs from any
        /// output folder. If no ancestor has it, Parent eventually yields null and the loop throws.
        /// </summary>
        private static XDocument LoadCommandTable()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "BrineRio.sln")))
                folder = folder.Parent;
            return XDocument.Load(Path.Combine(folder.FullName, "BrineRio.AutomaticVersions", "src", "AutomaticVersions.vsct"));
        }

        [Fact]
        public void CommandTableUsesThePackagesGuidAndCommandIds()
        {
            var table = LoadCommandTable();
            var commandSet = table.Descendants(Vsct + "GuidSymbol").Single(g => (string)g.Attribute("name") == "guidAutomaticVersionsCmdSet");
            Assert.Equal(Guids.AutomaticVersionsCmdSet, new Guid((string)commandSet.Attribute("value")));
            var package = table.Descendants(Vsct + "GuidSymbol").Single(g => (string)g.Attribute("name") == "guidAutomaticVersionsPkg");
            Assert.Equal(new Guid(Guids.AutomaticVersionsPkgString), new Guid((string)package.Attribute("value")));

            // IDSymbol values are read as hexadecimal; Convert.ToUInt32 with base 16 also accepts
            // a leading 0x.
            var ids = commandSet.Elements(Vsct + "IDSymbol").ToDictionary(s => (string)s.Attribute("name"), s => Convert.ToUInt32((string)s.Attribute("value"), 16));
            var commands = typeof(Commands).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(uint)).ToList();
            // The fixed count of 11 makes the test fail when a command field is added or removed
            // without this test being updated.
            Assert.Equal(11, commands.Count);
            foreach (var command in commands)
                Assert.Equal((uint)command.GetValue(null), ids[command.Name]);

            var buttons = table.Descendants(Vsct + "Button").Select(b => (string)b.Attribute("id"));
            // Both sides are sorted before comparison, so order in the XML is irrelevant. A
            // duplicate or missing button still changes the sequence and fails.
            Assert.Equal(commands.Select(c => c.Name).OrderBy(n => n), buttons.OrderBy(n => n));
        }
    }
}
