/*
 * Drives DTEIncrementor through a Moq DTE in which text replacement writes straight into a real
 * temporary file, so each test asserts on the file's text. Assembly-info tests call
 * IncrementVersionFramework. SDK-style tests call IncrementVersionStandard on project properties
 * whose Value is tracked. A collecting listener on the shared Logger captures messages for the
 * warning and log assertions. xUnit builds a fresh instance per test, so the file, the mocks and
 * the listener are new each time.
 */
using System;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Moq;
using BrineRio.AutomaticVersions;
using BrineRio.AutomaticVersions.DataModels;
using Xunit;

namespace BrineRio.Tests.Extension
{
    /// <summary>
    /// DTEIncrementor against a Moq DTE whose text document edits a real file.
    /// </summary>
    public class DTEIncrementorTests : IDisposable
    {
        /// <summary>
        /// The temp file is the assembly-info text every test writes first; Dispose deletes it.
        /// </summary>
        private readonly string file = Path.GetTempFileName();
        private readonly Mock<DTE2> dte = new Mock<DTE2>();
        private readonly Mock<Project> project = new Mock<Project>();
        private readonly CollectingListener log = new CollectingListener();

        /// <summary>
        /// ReplaceText on the text document does a plain string replace on the file.
        /// FindProjectItem for that path returns an item that reports itself open, so edits go
        /// through the document. The project's active configuration is Debug with Any CPU.
        /// </summary>
        public DTEIncrementorTests()
        {
            var textDocument = new Mock<TextDocument>();
            textDocument.Setup(t => t.ReplaceText(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<int>()))
                .Callback<string, string, int>((find, replace, options) => File.WriteAllText(file, File.ReadAllText(file).Replace(find, replace)))
                .Returns(true);
            var item = new Mock<ProjectItem>();
            item.Setup(i => i.get_IsOpen(It.IsAny<string>())).Returns(true);
            item.Setup(i => i.Document.Object("TextDocument")).Returns(textDocument.Object);
            dte.Setup(d => d.Solution.FindProjectItem(file)).Returns(item.Object);
            project.Setup(p => p.ConfigurationManager.ActiveConfiguration.ConfigurationName).Returns("Debug");
            project.Setup(p => p.ConfigurationManager.ActiveConfiguration.PlatformName).Returns("Any CPU");
            project.Setup(p => p.FileName).Returns(file);
            Logger.Listeners.Add(log);
        }

        /// <summary>
        /// Removes the listener from the process-wide Logger so later tests do not collect into it,
        /// then deletes the temp file.
        /// </summary>
        public void Dispose()
        {
            Logger.Listeners.Remove(log);
            File.Delete(file);
        }

        /// <summary>
        /// Null configuration and platform produce settings that the other tests expect to apply to
        /// the Debug/Any CPU project. ShouldCreateLogs is on because some tests assert on logged
        /// messages.
        /// </summary>
        private static SolutionIncrementSettings Settings(string configuration = null, string platform = null)
        {
            return new SolutionIncrementSettings(configuration, platform) { PrimaryVersionType = PrimaryVersionType.None, ShouldCreateLogs = true };
        }

        [Fact]
        public void AssemblyInfoAttributesAreRaised()
        {
            // The first line is a commented-out attribute; the expected text leaves it as written,
            // so only the live attributes are matched.
            File.WriteAllText(file, "// [assembly: AssemblyVersion(\"0.0.0.1\")]\n[assembly: AssemblyVersion(\"1.2.3.4\")]\n[assembly: AssemblyFileVersion(\"1.2.3.4\")]");
            var settings = Settings();
            settings.UpdateAssemblyVersion = true;
            settings.AssemblyVersionSettings = new VersionSettings { Revision = IncrementType.Increment };
            settings.UpdateAssemblyFileVersion = true;
            settings.AssemblyFileVersionSettings = new VersionSettings { Build = IncrementType.IncrementOnDemand };

            var incrementor = new DTEIncrementor(dte.Object);
            incrementor.IncrementVersionFramework(project.Object, file, settings, true);
            incrementor.IncrementVersionFramework(project.Object, file, settings, true);      // each attribute once per build

            Assert.Equal("// [assembly: AssemblyVersion(\"0.0.0.1\")]\n[assembly: AssemblyVersion(\"1.2.3.5\")]\n[assembly: AssemblyFileVersion(\"1.2.4.4\")]", File.ReadAllText(file));
            Assert.Contains(log.Messages, m => m.StartsWith("Information: Incremented") && m.Contains("1.2.3.4 -> 1.2.3.5"));
        }

        [Fact]
        public void LayersForOtherConfigurationsAreSkipped()
        {
            File.WriteAllText(file, "[assembly: AssemblyVersion(\"1.0\")]");
            // Settings scoped to Release while the project builds Debug, so the Minor increment
            // must not touch the file.
            var settings = Settings("Release", "Any CPU");
            settings.UpdateAssemblyVersion = true;
            settings.AssemblyVersionSettings = new VersionSettings { Minor = IncrementType.Increment };
            new DTEIncrementor(dte.Object).IncrementVersionFramework(project.Object, file, settings);
            Assert.Equal("[assembly: AssemblyVersion(\"1.0\")]", File.ReadAllText(file));
        }

        /// <summary>
        /// Both attributes have only two parts. AssemblyVersion's rule asks only for Minor, so it
        /// raises no warning. The file version's Build rule asks for a missing part, giving exactly
        /// one warning, while its Minor still goes 1.0 to 1.1.
        /// </summary>
        [Fact]
        public void MissingPartsWarnOnlyWhenARuleAsksForThem()
        {
            File.WriteAllText(file, "[assembly: AssemblyVersion(\"1.0\")]\n[assembly: AssemblyFileVersion(\"1.0\")]");
            var settings = Settings();
            settings.UpdateAssemblyVersion = true;
            settings.AssemblyVersionSettings = new VersionSettings { Minor = IncrementType.Increment };
            settings.UpdateAssemblyFileVersion = true;
            settings.AssemblyFileVersionSettings = new VersionSettings { Minor = IncrementType.Increment, Build = IncrementType.Increment };
            new DTEIncrementor(dte.Object).IncrementVersionFramework(project.Object, file, settings);

            var warnings = log.Messages.Where(m => m.StartsWith("Warning")).ToList();
            Assert.Equal(new[] { "Warning: Cannot increment Build number because it does not exist." }, warnings);
            Assert.Contains("AssemblyFileVersion(\"1.1\")", File.ReadAllText(file));
        }

        [Fact]
        public void MissingAttributesAreAppended()
        {
            File.WriteAllText(file, "using System.Reflection;");
            var settings = Settings();
            settings.UpdateAssemblyVersion = true;
            settings.AssemblyVersionSettings = new VersionSettings { Major = IncrementType.Increment };
            settings.AssemblyInfoSettingsSource = EnumType.GetItems<IncrementSettingsSourceType>().Single(i => i.EnumItem == IncrementSettingsSourceType.CustomSemanticVersion1);
            settings.AssemblyInfoVersionSemVerSettings = new SemVerIncrementSettings { MajorMinor = MajorMinorType.AssemblyVersion, Patch = PatchType.Increment };
            new DTEIncrementor(dte.Object).IncrementVersionFramework(project.Object, file, settings);

            var text = File.ReadAllText(file);
            Assert.Contains(Environment.NewLine + "[assembly: AssemblyVersion(\"1.0.0.0\")]", text);
            Assert.EndsWith("\n[assembly: AssemblyInformationalVersion(\"1.0.1\")]", text);
        }

        /// <summary>
        /// With a .vb extension the missing AssemblyFileVersion is expected in the &lt;Assembly:
        /// ...&gt; form. Raising Build on an absent version gives 0.0.1.0. The .vb copy is a
        /// separate file, so finally deletes it here instead of in Dispose.
        /// </summary>
        [Fact]
        public void MissingAttributeIsAppendedInTheFilesOwnForm()
        {
            var vb = Path.ChangeExtension(file, ".vb");
            File.WriteAllText(vb, "<Assembly: AssemblyVersion(\"1.0.0.0\")>");
            var settings = Settings();
            settings.UpdateAssemblyFileVersion = true;
            settings.AssemblyFileVersionSettings = new VersionSettings { Build = IncrementType.Increment };
            try
            {
                new DTEIncrementor(dte.Object).IncrementVersionFramework(project.Object, vb, settings);
                Assert.Equal("<Assembly: AssemblyVersion(\"1.0.0.0\")>" + Environment.NewLine + "<Assembly: AssemblyFileVersion(\"0.0.1.0\")>", File.ReadAllText(vb));
            }
            finally
            {
                File.Delete(vb);
            }
        }

        /// <summary>
        /// AssemblyVersion 3.4 is newer than the informational 3.3. So Patch NoneWithAutoReset
        /// restarts at 0, and PreRelease Beta replaces "beta.2" with plain "beta", giving
        /// 3.4.0-beta. UpdateAssemblyVersion is not set, so the AssemblyVersion line stays.
        /// </summary>
        [Fact]
        public void SemanticInformationalVersionFollowsTheAssemblyVersion()
        {
            File.WriteAllText(file, "[assembly: AssemblyVersion(\"3.4.0.0\")]\n[assembly: AssemblyInformationalVersion(\"3.3.7-beta.2\")]");
            var settings = Settings();
            settings.AssemblyInfoSettingsSource = EnumType.GetItems<IncrementSettingsSourceType>().Single(i => i.EnumItem == IncrementSettingsSourceType.CustomSemanticVersion1);
            settings.AssemblyInfoVersionSemVerSettings = new SemVerIncrementSettings { MajorMinor = MajorMinorType.AssemblyVersion, Patch = PatchType.NoneWithAutoReset, PreRelease = PreReleaseType.Beta };
            new DTEIncrementor(dte.Object).IncrementVersionFramework(project.Object, file, settings);
            Assert.Contains("AssemblyInformationalVersion(\"3.4.0-beta\")", File.ReadAllText(file));
        }

        /// <summary>
        /// SetupProperty makes Value remember what the incrementor assigns, so the test can read
        /// back the new value. Each property is returned from project.Properties.Item for its name.
        /// </summary>
        private Mock<Property> ProjectProperty(string name, string value)
        {
            var property = new Mock<Property>();
            property.SetupProperty(p => p.Value, value);
            project.Setup(p => p.Properties.Item(name)).Returns(property.Object);
            return property;
        }

        [Fact]
        public void SdkProjectPropertiesAreRaised()
        {
            var assemblyVersion = ProjectProperty("AssemblyVersion", "2.1.0.0");
            var fileVersion = ProjectProperty("FileVersion", "2.1.0.7");
            var version = ProjectProperty("Version", "2.0.5");
            var settings = Settings();
            settings.UpdateAssemblyVersion = true;
            settings.AssemblyVersionSettings = new VersionSettings { Build = IncrementType.Increment };
            settings.UpdateAssemblyFileVersion = true;
            settings.AssemblyFileVersionSettings = new VersionSettings { Revision = IncrementType.Increment };
            settings.UpdatePackageVersion = true;
            settings.PackageVersionSettings = new SemVerIncrementSettings { MajorMinor = MajorMinorType.AssemblyVersion, Patch = PatchType.IncrementWithAutoReset };

            new DTEIncrementor(dte.Object).IncrementVersionStandard(project.Object, settings);

            Assert.Equal("2.1.1.0", assemblyVersion.Object.Value);
            Assert.Equal("2.1.0.8", fileVersion.Object.Value);
            Assert.Equal("2.1.0", version.Object.Value);                     // 2.1 is newer than 2.0: patch restarts
            project.Verify(p => p.Save(It.IsAny<string>()), Times.AtLeastOnce());
        }

        /// <summary>
        /// With MajorMinor None the 4.2 prefix is kept. Patch is raised as a number, so 9 becomes
        /// 10 and not a string carry.
        /// </summary>
        [Fact]
        public void PackageVersionSetManuallyKeepsItsMajorAndMinor()
        {
            var version = ProjectProperty("Version", "4.2.9");
            var settings = Settings();
            settings.UpdatePackageVersion = true;
            settings.PackageVersionSettings = new SemVerIncrementSettings { MajorMinor = MajorMinorType.None, Patch = PatchType.Increment };
            new DTEIncrementor(dte.Object).IncrementVersionStandard(project.Object, settings);
            Assert.Equal("4.2.10", version.Object.Value);
        }
    }
}
