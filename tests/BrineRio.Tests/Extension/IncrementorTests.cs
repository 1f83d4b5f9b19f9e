/*
 * Tests the version arithmetic and parsing helpers of the Incrementor base directly, without
 * touching files. Each incrementor has its private build moment fixed by reflection, so date and
 * time stamp types give repeatable values. Raise and Stamp wrap IncrementStringVersion. The
 * remaining tests cover the attribute regexes, parent-version lookup, text positions and
 * assembly-info path resolution.
 */
using System;
using System.IO;
using System.Reflection;
using EnvDTE80;
using Moq;
using BrineRio.AutomaticVersions;
using Xunit;

namespace BrineRio.Tests.Extension
{
    public class IncrementorTests
    {
        /// <summary>
        /// The DTE is a Moq object with no setups. IncrementDateTime is declared on Incrementor, so
        /// the field is looked up on that type and set on the DTEIncrementor instance, which
        /// derives from it.
        /// </summary>
        private static DTEIncrementor NewIncrementor()
        {
            var incrementor = new DTEIncrementor(new Mock<DTE2>().Object);
            typeof(Incrementor).GetField("IncrementDateTime", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(incrementor, new DateTime(2024, 2, 14, 18, 30, 40, DateTimeKind.Utc));
            return incrementor;
        }

        /// <summary>
        /// One IncrementType per version part. By default this is not a new-version build and no
        /// command is targeted. The result is returned in its string form.
        /// </summary>
        private static string Raise(string version, IncrementType major, IncrementType minor, IncrementType build, IncrementType revision, bool isNewVersion = false, BuildCommandType? command = null)
        {
            var settings = new VersionSettings { Major = major, Minor = minor, Build = build, Revision = revision };
            return NewIncrementor().IncrementStringVersion(new StringVersion(version), settings, isNewVersion, command).ToString();
        }

        /// <summary>
        /// Only Revision has a rule and the other parts are fixed at 1.0.0, so the fourth part is
        /// the stamp value alone.
        /// </summary>
        private static string Stamp(IncrementType type)
        {
            return Raise("1.0.0.0", IncrementType.None, IncrementType.None, IncrementType.None, type);
        }

        /// <summary>
        /// On-demand parts stay put on an ordinary build and all rise by one when the new-version
        /// flag is true.
        /// </summary>
        [Fact]
        public void BuildNewVersionRaisesTheOnDemandParts()
        {
            var demand = IncrementType.IncrementOnDemand;
            Assert.Equal("1.2.3.4", Raise("1.2.3.4", demand, demand, demand, demand));
            Assert.Equal("2.3.4.5", Raise("1.2.3.4", demand, demand, demand, demand, true));
        }

        /// <summary>
        /// A targeted command raises only its own on-demand part. ProjectVersion raises every
        /// on-demand part, as an untargeted new version does.
        /// </summary>
        [Fact]
        public void TargetedCommandsRaiseOnlyTheirPart()
        {
            var demand = IncrementType.IncrementOnDemand;
            Assert.Equal("2.2.3.4", Raise("1.2.3.4", demand, demand, demand, demand, true, BuildCommandType.SolutionMajorVersion));
            Assert.Equal("1.3.3.4", Raise("1.2.3.4", demand, demand, demand, demand, true, BuildCommandType.ProjectMinorVersion));
            Assert.Equal("1.2.4.4", Raise("1.2.3.4", demand, demand, demand, demand, true, BuildCommandType.ProjectBuildVersion));
            Assert.Equal("1.2.3.5", Raise("1.2.3.4", demand, demand, demand, demand, true, BuildCommandType.SolutionRevisionVersion));
            Assert.Equal("2.3.4.5", Raise("1.2.3.4", demand, demand, demand, demand, true, BuildCommandType.ProjectVersion));
            // Always-increment parts stay while another part is targeted; reset types still reset.
            Assert.Equal("1.2.4.0", Raise("1.2.3.4", IncrementType.Increment, IncrementType.None, demand, IncrementType.NoneWithAutoReset, true, BuildCommandType.SolutionBuildVersion));
        }

        [Fact]
        public void IncrementAndResetRules()
        {
            Assert.Equal("2.3.4.5", Raise("1.2.3.4", IncrementType.Increment, IncrementType.Increment, IncrementType.Increment, IncrementType.Increment));
            // Major Increment goes 1 to 2, which resets the IncrementWithResetOnIncrease minor to
            // 0. Build None keeps 3. Revision NoneWithAutoReset drops to 0 because a higher part
            // rose.
            Assert.Equal("2.0.3.0", Raise("1.2.3.4", IncrementType.Increment, IncrementType.IncrementWithResetOnIncrease, IncrementType.None, IncrementType.NoneWithAutoReset));
            // No higher part rose, so the minor increments 2 to 3 instead of resetting, and the
            // revision still resets.
            Assert.Equal("1.3.3.0", Raise("1.2.3.4", IncrementType.None, IncrementType.IncrementWithResetOnIncrease, IncrementType.None, IncrementType.NoneWithAutoReset));
            // The on-demand major with reset clears every lower part, including the minor whose
            // own rule is Increment, giving 2.0.0.0.
            Assert.Equal("2.0.0.0", Raise("1.2.3.4", IncrementType.IncrementOnDemandWithReset, IncrementType.Increment, IncrementType.None, IncrementType.NoneWithAutoReset, true));
            // A three-part version stays three parts: the Revision rule adds no fourth part.
            Assert.Equal("1.2.4", Raise("1.2.3", IncrementType.None, IncrementType.None, IncrementType.Increment, IncrementType.Increment));
            // A non-numeric part that a rule must raise throws ArgumentException, and a null
            // version throws ArgumentNullException.
            Assert.Throws<ArgumentException>(() => Raise("1.2.x", IncrementType.None, IncrementType.None, IncrementType.Increment, IncrementType.None));
            Assert.Throws<ArgumentNullException>(() => NewIncrementor().IncrementStringVersion(null, new VersionSettings()));
        }

        [Fact]
        public void StampsComeFromTheBuildMoment()
        {
            // Each value comes from the fixed build moment. The date stamp joins the two-digit
            // year with the three-digit day of year. The MMdd stamp keeps its leading zero because
            // versions are compared as text here.
            Assert.Equal("1.0.0.45", Stamp(IncrementType.DayOfYearStamp));
            Assert.Equal("1.0.0.14", Stamp(IncrementType.DayStamp));
            Assert.Equal("1.0.0.2", Stamp(IncrementType.MonthStamp));
            Assert.Equal("1.0.0.2024", Stamp(IncrementType.YearStamp));
            Assert.Equal("1.0.0.24", Stamp(IncrementType.ShortYearStamp));
            Assert.Equal("1.0.0.24045", Stamp(IncrementType.DateStamp));
            Assert.Equal("1.0.0.0214", Stamp(IncrementType.MMddStamp));
            Assert.Equal("1.0.0.2402", Stamp(IncrementType.YearMonth));
            Assert.Equal("1.0.0.1830", Stamp(IncrementType.TimeStamp));
            Assert.Equal("1.0.0.1", Stamp(IncrementType.Quarter));
            Assert.Equal("1.0.0.8810", Stamp(IncrementType.DeltaDayStamp));
            // The time of day at the fixed moment is 66640 seconds after midnight; halved, that is
            // 33320.
            Assert.Equal("1.0.0.33320", Stamp(IncrementType.HalfOfSecondsSinceMidnight));
        }

        /// <summary>
        /// Both regexes skip lines commented out with // or ', accept the Attribute suffix and
        /// spaces inside the parentheses, and capture the version in the group named Version.
        /// </summary>
        [Fact]
        public void AttributePatternsFindCSharpAndVisualBasicForms()
        {
            var csharp = "// [assembly: AssemblyVersion(\"9.9.9.9\")]\n[assembly: AssemblyVersion(\"1.2.3.4\")]\n[assembly: AssemblyFileVersionAttribute( \"5.6\" )]";
            Assert.Equal("1.2.3.4", Incrementor.AssemblyVersion.Match(csharp).Groups["Version"].Value);
            Assert.Equal("5.6", Incrementor.AssemblyFileVersion.Match(csharp).Groups["Version"].Value);
            var vb = "' <Assembly: AssemblyVersion(\"9.9\")>\n<Assembly: AssemblyVersion(\"2.0.0.0\")>\n<Assembly: AssemblyInformationalVersion(\"2.0-beta\")>";
            Assert.Equal("2.0.0.0", Incrementor.AssemblyVersion.Match(vb).Groups["Version"].Value);

            var incrementor = NewIncrementor();
            // With None the VB text yields its informational version. A file version missing from
            // the VB text is expected to fall back to 1.0.0.0.
            Assert.Equal("5.6", incrementor.GetParentVersion(MajorMinorType.AssemblyFileVersion, csharp));
            Assert.Equal("2.0-beta", incrementor.GetParentVersion(MajorMinorType.None, vb));
            Assert.Equal("1.0.0.0", incrementor.GetParentVersion(MajorMinorType.AssemblyFileVersion, vb));
        }

        [Fact]
        public void LocationsAreZeroBasedLineAndColumn()
        {
            var text = string.Join(Environment.NewLine, "abc", "[x]", "yz");
            var incrementor = NewIncrementor();
            incrementor.GetLocation(text, text.IndexOf('['), out int line, out int column);
            Assert.Equal((1, 0), (line, column));
            incrementor.GetLocation(text, text.IndexOf('z'), out line, out column);
            Assert.Equal((2, 1), (line, column));
        }

        /// <summary>
        /// A relative path resolves against the project's folder and takes the project language's
        /// extension (.txt becomes .cs for a .csproj). A null path gives the language's default
        /// AssemblyInfo file, and a rooted path is returned unchanged. A .fsproj has no default.
        /// </summary>
        [Fact]
        public void AssemblyInfoPathsResolveAgainstTheProject()
        {
            var project = Path.Combine(Path.GetTempPath(), "App", "App.csproj");
            var folder = Path.GetDirectoryName(project);
            Assert.Equal(Path.Combine(folder, "Props", "Info.cs"), Incrementor.ResolveAssemblyInfoPath(project, Path.Combine("Props", "Info.txt")));
            Assert.EndsWith("AssemblyInfo.vb", Incrementor.ResolveAssemblyInfoPath(Path.Combine(folder, "App.vbproj"), null));
            Assert.Equal("/abs/Info.cs", Incrementor.ResolveAssemblyInfoPath(project, "/abs/Info.cs"));
            Assert.Null(Incrementor.GetDefaultAssemblyInfoPath("App.fsproj"));
        }
    }
}
