/*
 * Covers how increment settings are stored and restored. This includes the in-memory
 * SettingsManager with original and modified values, the package writing and reading solution
 * properties, global settings saved through the settings view, and the one-time upgrade of legacy
 * solution variables. It also covers the build-property storage helpers and the Logger's
 * filtering. SettingsManager and Logger are process-wide, so each test starts and ends with an
 * empty store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using Moq;
using BrineRio.AutomaticVersions;
using BrineRio.AutomaticVersions.DataModels;
using BrineRio.AutomaticVersions.ViewModels;
using Xunit;
using Globals = BrineRio.AutomaticVersions.Properties.Globals;
using ValueType = BrineRio.AutomaticVersions.ValueType;

namespace BrineRio.Tests.Extension
{
#pragma warning disable CS0618 // the legacy settings classes are what the upgrade runs through
    public class PersistenceTests : IDisposable
    {
        /// <summary>
        /// TestIde.Install runs before every test, then the shared settings store is emptied so no
        /// test sees another's values.
        /// </summary>
        public PersistenceTests()
        {
            TestIde.Install();
            SettingsManager.Clear();
        }

        public void Dispose()
        {
            SettingsManager.Clear();
        }

        /// <summary>
        /// Passing true stores an original value. While only originals exist, HasModifications is
        /// false for the solution, whose key is the null project ID.
        /// </summary>
        [Fact]
        public void SettingsManagerKeepsOriginalAndModifiedValues()
        {
            var original = new SolutionIncrementSettings("Debug", "Any CPU") { UpdateAssemblyVersion = true };
            SettingsManager.Set(null, original, true);
            Assert.False(SettingsManager.HasModifications(null));

            // Configuration and platform are given in other letter cases, yet Load finds the
            // stored values.
            var loaded = new SolutionIncrementSettings("debug", "ANY CPU");
            loaded.Load();
            Assert.True(loaded.UpdateAssemblyVersion);                               // keys ignore case
            loaded.UpdateAssemblyFileVersion = true;
            SettingsManager.Set(null, loaded);
            Assert.True(SettingsManager.HasModifications(null, "Debug", "Any CPU"));
            // The original entry is the very instance first stored, not a copy of the modified
            // one.
            Assert.Same(original, SettingsManager.Get(null, "Debug", "Any CPU", ValueType.OriginalValue));

            // Reset brings back the original values, which never had UpdateAssemblyFileVersion
            // set.
            var reset = new SolutionIncrementSettings("Debug", "Any CPU");
            reset.Reset();
            Assert.False(reset.UpdateAssemblyFileVersion);

            // A project is keyed by its Guid. Storing without an original counts as a
            // modification, while a default settings object has no values to list.
            var projectID = Guid.NewGuid();
            SettingsManager.Set(projectID, new SolutionIncrementSettings());
            Assert.True(SettingsManager.HasModifications(projectID));
            Assert.Empty(SettingsManager.Get(projectID, false));                   // no values set
            SettingsManager.Remove(projectID);
            SettingsManager.Remove(null, "DEBUG", "any cpu");
            Assert.False(SettingsManager.Contains(projectID) || SettingsManager.Contains(null));
        }

        /// <summary>
        /// GetUninitializedObject runs no constructor, so only members that need no constructed
        /// state may be called on the result.
        /// </summary>
        private static AutomaticVersionsPackage UnconstructedPackage()
        {
            // AsyncPackage's constructor needs WPF; the persistence members need none of its state.
            return (AutomaticVersionsPackage)FormatterServices.GetUninitializedObject(typeof(AutomaticVersionsPackage));
        }

        [Fact]
        public void SolutionPropertiesRoundTripPerConfiguration()
        {
            var saved = new SolutionIncrementSettings("Release", "x64") { UpdateAssemblyVersion = true, ShouldCreateLogs = false, AdvancedSettingsExpanded = true };
            saved.AssemblyVersionSettings.Build = IncrementType.Increment;
            SettingsManager.Set(null, new SolutionIncrementSettings("Release", "x64"), true);
            SettingsManager.Set(null, saved);

            var bag = new DictionaryPropertyBag();
            var package = UnconstructedPackage();
            ((IVsPersistSolutionProps)package).WriteSolutionProps(null, "AutomaticVersions", bag);
            // Solution-level keys carry a configuration|platform suffix. The value is the four
            // part rules joined by dots in major, minor, build, revision order, here with only
            // Build set.
            Assert.Equal("None.None.Increment.None", bag.Values["AssemblyVersionSettings.Release|x64"]);
            // Writing makes the modified values the new originals, so nothing counts as modified
            // afterwards.
            Assert.False(SettingsManager.HasModifications(null));

            var read = new SolutionIncrementSettings("Release", "x64");
            // ReadPropertyValues is private, so it is invoked by reflection to read the bag back
            // into fresh settings for the same configuration.
            typeof(AutomaticVersionsPackage).GetMethod("ReadPropertyValues", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(package, new object[] { bag, read });
            Assert.Equal((true, false, true, IncrementType.Increment), (read.UpdateAssemblyVersion, read.ShouldCreateLogs, read.AdvancedSettingsExpanded, read.AssemblyVersionSettings.Build));
        }

        [Fact]
        public void ProjectSettingsWithoutBuildStorageAreWrittenToTheSolution()
        {
            var projectID = Guid.NewGuid();
            var hierarchy = new Mock<IVsHierarchy>();
            // Moq hands back, through the out parameter, the value projectID held when this setup
            // ran, so the hierarchy reports that project's ID.
            hierarchy.Setup(h => h.GetGuidProperty(It.IsAny<uint>(), It.IsAny<int>(), out projectID)).Returns(0);
            // A project without IVsBuildPropertyStorage, as ProjectIncrementSettings.Save stores it.
            var settings = (ProjectIncrementSettings)FormatterServices.GetUninitializedObject(typeof(ProjectIncrementSettings));
            settings.UpdatePackageVersion = true;
            typeof(ProjectIncrementSettings).GetField("Project", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, new Mock<Project>().Object);
            SettingsManager.Set(projectID, settings, true);
            // The same instance is stored as both original and modified value, so the project has
            // an entry for WriteSolutionProps to write.
            SettingsManager.Set(projectID, settings);

            var bag = new DictionaryPropertyBag();
            ((IVsPersistSolutionProps)UnconstructedPackage()).WriteSolutionProps(hierarchy.Object, "AutomaticVersions", bag);
            // Project keys have no configuration suffix. Booleans are written as "True", and the
            // package version rule as three dot-joined values.
            Assert.Equal("True", bag.Values["UpdatePackageVersion"]);
            Assert.Equal("AssemblyVersion.IncrementWithAutoReset.None", bag.Values["PackageVersionSettings"]);
        }

        [Fact]
        public void GlobalSettingsAreSavedInTheUserSettingsThroughTheView()
        {
            var global = GlobalIncrementSettings.Current;
            var view = new IncrementSettingsView(global, Path.Combine(Path.GetTempPath(), "App", "App.csproj"));
            view.Load();
            var changed = new List<string>();
            view.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The user settings outlive the test, so each value differs from the stored one.
            bool logs = !global.ShouldCreateLogs;
            // Each new value is chosen to differ from the stored one, so every assignment below
            // raises PropertyChanged.
            var minor = global.AssemblyVersionSettings.Minor == IncrementType.DateStamp ? IncrementType.MonthStamp : IncrementType.DateStamp;
            var folder = Guid.NewGuid().ToString("N");
            view.ShouldCreateLogs = logs;
            view.AssemblyVersionSettings.Minor = minor;
            view.AssemblyInfoFilePath = Path.Combine(Path.GetTempPath(), "App", folder, "Info.cs");
            // Changing a part of the assembly version settings is reported as "AssemblyVersion"
            // rather than the settings property's own name.
            Assert.Equal(new[] { "ShouldCreateLogs", "AssemblyVersion", "AssemblyInfoFilePath" }, changed);

            // Reload re-reads the persisted user settings, proving the view saved them. The file
            // path is stored relative to the project's folder.
            Globals.Default.Reload();
            Assert.Equal(logs, Globals.Default.ShouldCreateLogs);
            Assert.Equal(Path.Combine(folder, "Info.cs"), Globals.Default.AssemblyInfoFilePath);
            // Reset reloads the global settings from storage, which now holds the new minor rule.
            global.Reset();
            Assert.Equal(minor, global.AssemblyVersionSettings.Minor);
        }

        [Fact]
        public void LegacySolutionSettingsAreUpgradedOnce()
        {
            // The legacy solution variables include a "Patch" entry, which the upgrade must also
            // consume.
            var values = new Dictionary<string, object>
            {
                ["IncrementConfiguration"] = "Debug",
                ["UpdateAssemblyVersion"] = "True",
                ["AssemblyVersionSettings"] = "Increment.None.None.None",
                ["Patch"] = "Increment",
            };
            var globals = new Mock<EnvDTE.Globals>();
            globals.Setup(g => g.VariableNames).Returns(() => values.Keys.Cast<object>().ToArray());
            globals.Setup(g => g.get_VariableExists(It.IsAny<string>())).Returns<string>(values.ContainsKey);
            globals.Setup(g => g[It.IsAny<string>()]).Returns<string>(name => values[name]);
            // Ending persistence of a variable removes it from the dictionary, so an empty
            // dictionary shows that the upgrade stopped persisting every legacy variable.
            globals.Setup(g => g.set_VariablePersists(It.IsAny<string>(), false)).Callback<string, bool>((name, persists) => values.Remove(name));
            var solution = new Mock<Solution>();
            solution.Setup(s => s.Globals).Returns(globals.Object);

            var legacy = new ObsoleteSolutionIncrementSettings(solution.Object);
            legacy.Load();
            Assert.True(legacy.RequiresUpgrade);
            var upgraded = legacy.Upgrade();
            Assert.Equal(("Debug", true, IncrementType.Increment), (upgraded.Configuration, upgraded.UpdateAssemblyVersion, upgraded.AssemblyVersionSettings.Major));
            Assert.Empty(values);

            var again = new ObsoleteSolutionIncrementSettings(solution.Object);
            again.Load();
            // With the legacy variables gone, a second load finds nothing to upgrade.
            Assert.False(again.RequiresUpgrade);
        }

        [Fact]
        public void ProjectPropertiesAreSetAndRemovedPerConfiguration()
        {
            // Keys are the property name, then configuration and platform joined by '|', matching
            // the configuration string the storage receives.
            var stored = new Dictionary<string, string> { ["P|Debug|Any CPU"] = "old" };
            var storage = new Mock<IVsBuildPropertyStorage>();
            string value;
            storage.Setup(s => s.GetPropertyValue(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<uint>(), out value))
                .Returns(new GetProperty((string name, string configuration, uint type, out string result) => stored.TryGetValue(name + "|" + configuration, out result) ? 0 : 1));
            storage.Setup(s => s.SetPropertyValue(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<uint>(), It.IsAny<string>()))
                .Returns<string, string, uint, string>((name, configuration, type, text) => { stored[name + "|" + configuration] = text; return 0; });
            storage.Setup(s => s.RemoveProperty(It.IsAny<string>(), It.IsAny<string>(), It.IsAny<uint>()))
                .Returns<string, string, uint>((name, configuration, type) => { stored.Remove(name + "|" + configuration); return 0; });

            // A null platform resolves to Any CPU, so "Q" is stored as Q|Release|Any CPU and read
            // back under that pair.
            storage.Object.SetOrRemoveProperty("Q", "new", "Release", null);
            Assert.Equal("new", storage.Object.GetPropertyValueOrNull("Q", "Release", "Any CPU"));
            // A null value removes the property instead of storing it, leaving only Q.
            storage.Object.SetOrRemoveProperty("P", null, "Debug", "Any CPU");
            Assert.Equal(new[] { "Q|Release|Any CPU" }, stored.Keys);
            // With no configuration and no platform the result is an empty string. With a platform
            // alone, Debug is supplied as the configuration.
            Assert.Equal("", ((string)null).ResolveConfiguration(null));
            Assert.Equal("Debug|x64", ((string)null).ResolveConfiguration("x64"));
        }

        /// <summary>
        /// The out parameter rules out Func delegates, so this delegate type lets Returns compute
        /// GetPropertyValue's out value from the stored dictionary.
        /// </summary>
        private delegate int GetProperty(string name, string configuration, uint type, out string result);

        [Fact]
        public void LoggerWritesEverythingButGatedVerboseEvents()
        {
            var listener = new CollectingListener();
            Logger.Listeners.Add(listener);
            try
            {
                Logger.Info("info {0}", 1);
                Logger.Warning("warning");
                Logger.Error(new InvalidOperationException("broken"));
                Logger.Log("verbose");
                // The condition is false, so nothing is logged.
                Logger.LogIf(false, TraceEventTypeError, "skipped");
                Logger.Log(System.Diagnostics.TraceEventType.Verbose, (object)"data");
                // A failed Assert logs its formatted message as an error and throws
                // ApplicationException.
                Assert.Throws<ApplicationException>(() => Logger.Assert(false, "failed {0}", 2));
            }
            finally
            {
                Logger.Listeners.Remove(listener);
            }

            // Exception entries, which start with "Error: System.", are filtered out. The
            // message-only Log call is absent from the result, while the explicit Verbose call
            // with an object is present.
            Assert.Equal(new[] { "Information: info 1", "Warning: warning", "Verbose: data", "Error: failed 2" }, listener.Messages.Where(m => !m.StartsWith("Error: System.")));
            Assert.Contains(listener.Messages, m => m.StartsWith("Error: System.InvalidOperationException: broken"));
        }

        private const System.Diagnostics.TraceEventType TraceEventTypeError = System.Diagnostics.TraceEventType.Error;
    }
#pragma warning restore CS0618
}
