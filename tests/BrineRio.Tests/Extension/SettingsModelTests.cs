/*
 * Tests pin down the versioning extension's settings models by parsing and printing them.
 * VersionSettings and SemVerIncrementSettings are read from and written to dotted strings. Picking
 * a settings source on SolutionIncrementSettings sets its update flags, and Clone copies the
 * nested settings apart. SemVer is parsed, formatted and incremented, StringVersion is compared,
 * and relative paths are built. Each fact builds its own objects, so no state is shared between
 * tests. The Source helper only looks up the EnumType wrapper for one enum value.
 */
using System.IO;
using System.Linq;
using BrineRio.AutomaticVersions;
using BrineRio.AutomaticVersions.DataModels;
using Xunit;

namespace BrineRio.Tests.Extension
{
    public class SettingsModelTests
    {
        /// <summary>
        /// Single throws unless GetItems yields exactly one wrapper whose EnumItem equals the
        /// value, so every source type used below must appear once in that list.
        /// </summary>
        private static EnumType<IncrementSettingsSourceType> Source(IncrementSettingsSourceType type)
        {
            return EnumType.GetItems<IncrementSettingsSourceType>().Single(i => i.EnumItem == type);
        }

        [Fact]
        public void VersionSettingsParseWhatToStringWrites()
        {
            var settings = new VersionSettings { Major = IncrementType.Increment, Build = IncrementType.DayStamp };
            // The two parts left unset on a new instance print as None.
            Assert.Equal("Increment.None.DayStamp.None", settings.ToString());
            Assert.Equal(settings.ToString(), VersionSettings.Parse(settings.ToString()).ToString());
            // Parse fills missing trailing parts with NoneWithAutoReset, not with the None a new
            // instance gets: "None.Increment" becomes four parts.
            Assert.Equal("None.Increment.NoneWithAutoReset.NoneWithAutoReset", VersionSettings.Parse("None.Increment").ToString());
            // A name that is not an IncrementType falls back to NoneWithAutoReset instead of
            // failing the parse.
            Assert.Equal(IncrementType.NoneWithAutoReset, VersionSettings.Parse("Bogus.None").Major);
            // More than four parts makes Parse return null.
            Assert.Null(VersionSettings.Parse("a.b.c.d.e"));
            Assert.False(new VersionSettings().HasValue);
        }

        [Fact]
        public void SemVerSettingsParseAndLinkPatchToPreRelease()
        {
            // A new instance takes its major and minor from AssemblyVersion, with Patch
            // IncrementWithAutoReset and no pre-release.
            Assert.Equal("AssemblyVersion.IncrementWithAutoReset.None", new SemVerIncrementSettings().ToString());
            Assert.Equal("AssemblyVersion.IncrementWithAutoReset.None", SemVerIncrementSettings.Parse("AssemblyFileVersion.Increment").ToString());   // not three parts
            var parsed = SemVerIncrementSettings.Parse("AssemblyFileVersion.Increment.Beta");
            // Asking for a Beta pre-release turns Patch Increment into IncrementOnce when parsed.
            Assert.Equal("AssemblyFileVersion.IncrementOnce.Beta", parsed.ToString());
            parsed.PreRelease = PreReleaseType.None;
            // Clearing the pre-release moves Patch to IncrementWithAutoReset, so the two setters
            // keep each other consistent in both directions.
            Assert.Equal(PatchType.IncrementWithAutoReset, parsed.Patch);          // turning it off undoes IncrementOnce

            var chosen = SemVerIncrementSettings.Parse("None.None.Alpha");
            chosen.Patch = PatchType.Increment;                                      // clears the pre-release
            Assert.Equal((PatchType.Increment, PreReleaseType.None), (chosen.Patch, chosen.PreRelease));
        }

        [Fact]
        public void SourceSelectionsSetTheUpdateFlags()
        {
            var settings = new SolutionIncrementSettings();
            // A new instance has no assembly source chosen and still reports that it inherits.
            Assert.Null(settings.AssemblySettingsSource);
            Assert.True(settings.AssemblySourceInherits);
            // Choosing CustomSystemVersion switches on the assembly version update and flips the
            // inherit flags.
            settings.AssemblySettingsSource = Source(IncrementSettingsSourceType.CustomSystemVersion);
            Assert.True(settings.UpdateAssemblyVersion);
            Assert.True(settings.NotAssemblySourceInherits);

            settings.AssemblyInfoSettingsSource = Source(IncrementSettingsSourceType.CustomSemanticVersion1);
            // A semantic-version source for the assembly info turns on its SemVer update, and the
            // getter hands back a wrapper for the same item.
            Assert.True(settings.UpdateAssemblyinfoSemVer());
            Assert.Equal(IncrementSettingsSourceType.CustomSemanticVersion1, settings.AssemblyInfoSettingsSource.EnumItem);
            settings.AssemblyInfoSettingsSource = Source(IncrementSettingsSourceType.InheritParent);
            // Returning to InheritParent switches the update off and resets the version type to
            // SettingsVersion.
            Assert.Equal((false, VersionType.SettingsVersion), (settings.UpdateAssemblyInfoVersion, settings.AssemblyInfoVersionType));

            settings.PackageSettingsSource = Source(IncrementSettingsSourceType.CustomSemanticVersion1);
            settings.AssemblyFileSettingsSource = Source(IncrementSettingsSourceType.None);
            // A semantic source enables the package update, while the None source leaves the file
            // version update off.
            Assert.Equal((true, false), (settings.UpdatePackageVersion, settings.UpdateAssemblyFileVersion));
            settings.AssemblyFileSettingsSource = null;                              // ignored
            Assert.False(settings.UpdateAssemblyFileVersion);
        }

        [Fact]
        public void HasValueCountsThePackageVersion()
        {
            var settings = new SolutionIncrementSettings();
            // Every update flag starts off, so HasValue is false.
            Assert.False(settings.HasValue);
            settings.UpdatePackageVersion = true;
            // The package flag alone is enough to make HasValue true.
            Assert.True(settings.HasValue);
        }

        [Fact]
        public void CopiesDoNotShareSemVerSettings()
        {
            // The constructor takes configuration then platform, and both are checked on the copy.
            var original = new SolutionIncrementSettings("Debug", "x86") { UpdateAssemblyVersion = true };
            original.PackageVersionSettings.Patch = PatchType.None;
            var copy = (SolutionIncrementSettings)original.Clone();
            // Each of the three nested settings objects is changed only on the copy.
            copy.PackageVersionSettings.Patch = PatchType.Increment;
            copy.AssemblyInfoVersionSemVerSettings.MajorMinor = MajorMinorType.None;
            copy.AssemblyVersionSettings.Major = IncrementType.Increment;

            // Scalar fields reach the copy unchanged.
            Assert.Equal(("Debug", "x86", true), (copy.Configuration, copy.Platform, copy.UpdateAssemblyVersion));
            // The originals keep their values, so Clone gives the copy nested settings objects of
            // its own; the default MajorMinor of AssemblyVersion and Major of None also show here.
            Assert.Equal(PatchType.None, original.PackageVersionSettings.Patch);
            Assert.Equal(MajorMinorType.AssemblyVersion, original.AssemblyInfoVersionSemVerSettings.MajorMinor);
            Assert.Equal(IncrementType.None, original.AssemblyVersionSettings.Major);
        }

        [Fact]
        public void SemVerParsesFormatsAndIncrements()
        {
            var beta = new SemVer("1.2.3-beta.4");
            Assert.Equal((1, 2, 3, PreReleaseType.Beta, 4), (beta.Major, beta.Minor, beta.Patch, beta.PreReleaseMain, beta.PreReleaseVersion));
            // The SemVer 1 form joins the pre-release with a dash and pads its number to two
            // digits: beta.4 becomes beta-04.
            Assert.Equal("1.2.3-beta-04", beta.ToSemVer1String());
            Assert.Equal(PreReleaseType.Beta, new SemVer("1.2.3-beta-5").PreReleaseMain);
            // The capitalised "Beta" is not recognised, so no pre-release is found.
            Assert.Equal(PreReleaseType.None, new SemVer("1.2.3-Beta").PreReleaseMain);

            var manual = new SemVerIncrementSettings { MajorMinor = MajorMinorType.None, Patch = PatchType.None, PreRelease = PreReleaseType.Beta };
            // With numbers held and Beta kept, only the pre-release counter moves: 4 becomes 5.
            Assert.Equal("1.2.3-beta.5", beta.IncrementVersion(manual, null).ToString());
            manual.PreRelease = PreReleaseType.ReleaseCandidate;
            // A different pre-release kind drops the counter altogether.
            Assert.Equal("1.2.3-rc", beta.IncrementVersion(manual, null).ToString());
            var fromParent = new SemVerIncrementSettings { MajorMinor = MajorMinorType.AssemblyVersion, Patch = PatchType.NoneWithAutoReset };
            // Major and minor come from the passed "2.0", and the patch resets because they rose:
            // 1.2.3 becomes 2.0.0.
            Assert.Equal("2.0.0", new SemVer("1.2.3").IncrementVersion(fromParent, "2.0").ToString());
            // Only major and minor are compared: 1.3 beats 1.2, but 1.2.9 against 1.2.0 ties and
            // returns false.
            Assert.True(new SemVer("1.3.0").MajorMinorIsGreaterThan(new SemVer("1.2.9")));
            Assert.False(new SemVer("1.2.9").MajorMinorIsGreaterThan(new SemVer("1.2.0")));
        }

        [Fact]
        public void StringVersionsCompareByNumberAndEqualIgnoringCase()
        {
            // Numeric parts compare as numbers, so 10 beats 9.
            Assert.True(new StringVersion("1.10").CompareTo(new StringVersion("1.9")) > 0);
            // Parts holding letters compare as text, so "10a" sorts before "9a".
            Assert.True(new StringVersion("1.10a").CompareTo(new StringVersion("1.9a")) < 0);
            // Equality and the hash code both ignore case, so they agree.
            Assert.Equal(new StringVersion("1.2.A"), new StringVersion("1.2.a"));
            Assert.Equal(new StringVersion("1.2.A").GetHashCode(), new StringVersion("1.2.a").GetHashCode());
            // Equality still compares text, so "01" and "1" differ even though they are
            // numerically the same.
            Assert.NotEqual(new StringVersion("1.01"), new StringVersion("1.1"));
            // IsEquivalent treats missing trailing parts as zero.
            Assert.True(new StringVersion("1.2").IsEquivalent(new StringVersion("1.2.0.0")));
            Assert.True(new StringVersion("1.2.3").IsCompatible(new StringVersion("1.2.9")));
            // System.Version built from two numbers has Build and Revision of -1, and the string
            // keeps them.
            Assert.Equal("1.2.-1.-1", new StringVersion(new System.Version(1, 2)).ToString());
            // A single part is rejected with ArgumentException.
            Assert.Throws<System.ArgumentException>(() => new StringVersion("1"));
        }

        [Fact]
        public void RelativePathsNeedAFullFolderName()
        {
            var root = Path.Combine(Path.GetTempPath(), "App");
            var sep = Path.DirectorySeparatorChar;
            // The base here is a project file, so paths are taken from its folder; "AppInfo"
            // shares the prefix "App" yet is kept whole as a separate folder.
            Assert.Equal("AppInfo" + sep + "x.cs", BrineRio.AutomaticVersions.Utilities.GetRelativePath(Path.Combine(root, "App.csproj"), Path.Combine(root, "AppInfo", "x.cs")));
            // Folder names containing spaces come back unchanged.
            Assert.Equal("My Info" + sep + "x.cs", BrineRio.AutomaticVersions.Utilities.GetRelativePath(Path.Combine(root, "App.csproj"), Path.Combine(root, "My Info", "x.cs")));
            // When the base is the folder itself, the result starts with a "." segment.
            Assert.Equal("." + sep + "Lib" + sep + "a.cs", BrineRio.AutomaticVersions.Utilities.GetRelativePath(root, Path.Combine(root, "Lib", "a.cs")));
            // A whitespace base gives null.
            Assert.Null(BrineRio.AutomaticVersions.Utilities.GetRelativePath(" ", root));
            Assert.Equal("Major: None, Minor: None, Build: None, Revision: None, HasValue: False", new VersionSettings().ToTraceString());
        }
    }
}
