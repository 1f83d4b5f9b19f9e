/*
 * Holds per-project increment settings for one configuration and platform pair, and has two
 * storage paths. Which path is used depends on whether the project provides
 * IVsBuildPropertyStorage. With it, each setting is read and written as its own build property,
 * scoped to Configuration and Platform. Without it, the whole object goes to SettingsManager,
 * keyed by the project ID GUID. Save ends either way by asking the solution to save if dirty.
 * Reset re-reads the values; on the SettingsManager path it asks for the originally loaded values.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using BrineRio.AutomaticVersions.Integration;
using BrineRio.VisualStudio;
using IVsPackage = Microsoft.VisualStudio.Shell.Interop.IVsPackage;

namespace BrineRio.AutomaticVersions.DataModels
{
    [DebuggerDisplay("Configuration: {Configuration}, Platform: {Platform}, HasValue: {HasValue}, IsWebSite: {Project.IsWebSiteProject()}")]
    internal class ProjectIncrementSettings : IncrementSettings
    {

        /// <summary>
        /// Project, hierarchy and build storage are set once in the constructor and never change.
        /// </summary>
        private Project Project;
        private IVsHierarchy Hierarchy;
        private IVsBuildPropertyStorage BuildProperties;

        /// <summary>
        /// Chooses the storage path in Save and LoadSettings: build properties when true,
        /// SettingsManager when false.
        /// </summary>
        public bool HasBuildPropertyStorage
        {
            get
            {
                return ReferenceEquals(BuildProperties, null) == false;
            }
        }

        public string ProjectUniqueName
        {
            get { return Project.UniqueName; }
        }

        /// <summary>
        /// The setter makes a rooted path relative to the project file, while the getter returns
        /// the stored value unchanged. LoadSettings writes the backing field directly, so a loaded
        /// path is not resolved again.
        /// </summary>
        public override string AssemblyInfoFilePath
        {
            get
            {
                return base.AssemblyInfoFilePath;
            }
            set
            {
                base.AssemblyInfoFilePath = ResolveAssemblyInfoFilePath(value);
            }          
        }

        /// <summary>
        /// Leaves Configuration and Platform unset; the three-argument constructor assigns them
        /// afterwards.
        /// </summary>
        public ProjectIncrementSettings(Project project)
        {
            this.Project = project;
            this.Hierarchy = project.GetHierarchy();
            this.BuildProperties = project.GetBuildPropertyStorage();
        }

        public ProjectIncrementSettings(Project project, string configuration, string platform)
            : this(project)
        {
            this._Configuration = configuration;
            this._Platform = platform;
        }

        public override IncrementSettings Clone()
        {
            // Configuration and Platform are not passed to the constructor, so the clone has them
            // only as far as CopyFrom copies them.
            ProjectIncrementSettings obj = new ProjectIncrementSettings(this.Project);
            obj.CopyFrom(this);
            return obj;
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        public override void Load()
        {
            LoadSettings(resetValues: false);
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        public override void Save()
        {
            IVsSolution2 solution = Package.GetGlobalService(typeof(SVsSolution)) as IVsSolution2;

            if (!HasBuildPropertyStorage)
            {
                // The project ID GUID read from the hierarchy root is the key under which
                // SettingsManager keeps this project's settings.
                SettingsManager.Set(this.Hierarchy.GetGuidProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid), this, false);
                // A null hierarchy asks for the solution itself to be saved if dirty, whereas the
                // build-storage branch passes the project hierarchy.
                solution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);
            }
            else
            {
                // A null value is sent when a setting is off, such as PrimaryVersionType.None or a
                // version setting whose Update flag is false. That is the remove case of
                // SetOrRemoveProperty, so no stale text is kept for disabled settings.
                SetOrRemoveProperty(Properties.Resources.PrimaryVersionTypeVariable, PrimaryVersionType != PrimaryVersionType.None ? PrimaryVersionType.ToString() : null);
                SetOrRemoveProperty(Properties.Resources.AssemblyInfoFilePathVariable, AssemblyInfoFilePath);
                SetOrRemoveProperty(Properties.Resources.ShouldCreateLogs, ShouldCreateLogs.ToString());
                SetOrRemoveProperty(Properties.Resources.AdvancedSettingsExpanded, AdvancedSettingsExpanded.ToString());
                SetOrRemoveProperty(Properties.Resources.UpdateAssemblyVersionVariable, UpdateAssemblyVersion.ToString());
                SetOrRemoveProperty(Properties.Resources.UpdateAssemblyFileVersionVariable, UpdateAssemblyFileVersion.ToString());
                SetOrRemoveProperty(Properties.Resources.UpdateAssemblyInfoVersionVariable, UpdateAssemblyInfoVersion.ToString());
                SetOrRemoveProperty(Properties.Resources.AssemblyVersionSettingsVariable, UpdateAssemblyVersion ? AssemblyVersionSettings.ToString() : null);
                SetOrRemoveProperty(Properties.Resources.AssemblyFileVersionSettingsVariable, UpdateAssemblyFileVersion ? AssemblyFileVersionSettings.ToString() : null);
                // The assembly info version settings and the SemVer settings are each written only
                // when their base check returns true.
                SetOrRemoveProperty(Properties.Resources.AssemblyInfoVersionSettingsVariable, UpdateAssemblyinfoMSVersion() ? AssemblyInfoVersionSettings.ToString() : null);
                SetOrRemoveProperty(Properties.Resources.UpdatePackageVersion, UpdatePackageVersion.ToString());
                SetOrRemoveProperty(Properties.Resources.PackageVersionSettings, UpdatePackageVersion ? PackageVersionSettings.ToString() : null);
                SetOrRemoveProperty(Properties.Resources.AssemblyInfoVersionSemVerSettings, UpdateAssemblyinfoSemVer() ? AssemblyInfoVersionSemVerSettings.ToString() : null);
                SetOrRemoveProperty(Properties.Resources.AssemblyInfoVersionTypeVariable, AssemblyInfoVersionType.ToString());
                SetOrRemoveProperty(Properties.Resources.InheritWinAppVersionFromVariable, InheritWinAppVersionFrom.ToString());
                solution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, Hierarchy, 0);
            }
        }

        public override void Reset()
        {
            LoadSettings(resetValues: true);
        }

        /// <summary>
        /// resetValues asks SettingsManager for the values as loaded (ValueType.OriginalValue)
        /// in place of the current ones. On the build-storage path the flag has
        /// no effect, because the project properties are simply read again.
        /// </summary>
        private void LoadSettings(bool resetValues)
        {
            if (!HasBuildPropertyStorage)
            {
                // The lookup is keyed by project ID plus Configuration and Platform. When
                // SettingsManager returns null, nothing is copied and the fields keep their
                // earlier values.
                IncrementSettings settings = SettingsManager.Get(this.Project.GetProjectID(), Configuration, Platform, resetValues ? ValueType.OriginalValue : ValueType.Current);
                if (!ReferenceEquals(settings, null))
                {
                    this.CopyFrom(settings);
                    return;
                }
            }
            else
            {
                // Each property is read for the current Configuration and Platform exactly as they
                // are. A missing value falls back to the type default, so false for flags and the
                // default member for enums.
                _PrimaryVersionType = GetPropertyValueOrDefault<PrimaryVersionType>(Properties.Resources.PrimaryVersionTypeVariable);
                _AssemblyInfoFilePath = GetPropertyValueOrNull(Properties.Resources.AssemblyInfoFilePathVariable);
                // ShouldCreateLogs is the one flag whose fallback is true, so logging is on when
                // the property is absent.
                _ShouldCreateLogs = GetPropertyValueOrDefault<bool>(Properties.Resources.ShouldCreateLogs, true);
                _AdvancedSettingsExpanded = GetPropertyValueOrDefault<bool>(Properties.Resources.AdvancedSettingsExpanded);
                _UpdateAssemblyVersion = GetPropertyValueOrDefault<bool>(Properties.Resources.UpdateAssemblyVersionVariable);
                _UpdateAssemblyFileVersion = GetPropertyValueOrDefault<bool>(Properties.Resources.UpdateAssemblyFileVersionVariable);
                _UpdateAssemblyInfoVersion = GetPropertyValueOrDefault<bool>(Properties.Resources.UpdateAssemblyInfoVersionVariable);
                SetAssemblyVersionSettings(VersionSettings.Parse(GetPropertyValueOrNull(Properties.Resources.AssemblyVersionSettingsVariable)));
                SetAssemblyFileVersionSettings(VersionSettings.Parse(GetPropertyValueOrNull(Properties.Resources.AssemblyFileVersionSettingsVariable)));
                SetAssemblyInfoVersionSettings(VersionSettings.Parse(GetPropertyValueOrNull(Properties.Resources.AssemblyInfoVersionSettingsVariable)));
                _UpdatePackageVersion = GetPropertyValueOrDefault<bool>(Properties.Resources.UpdatePackageVersion);
                SetPackageVersionSettings(SemVerIncrementSettings.Parse(GetPropertyValueOrNull(Properties.Resources.PackageVersionSettings)));
                SetAssemblyInfoVersionSemVerSettings(SemVerIncrementSettings.Parse(GetPropertyValueOrNull(Properties.Resources.AssemblyInfoVersionSemVerSettings)));
                _AssemblyInfoVersionType = GetPropertyValueOrDefault<VersionType>(Properties.Resources.AssemblyInfoVersionTypeVariable);
                _InheritWinAppVersionFrom = GetPropertyValueOrDefault<WindowsApplicationVersionType>(Properties.Resources.InheritWinAppVersionFromVariable);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        public T GetPropertyValueOrDefault<T>(string propertyName, T defaultValue = default(T))
            where T : struct
        {
            // Goes straight to BuildProperties, so callers must check HasBuildPropertyStorage
            // first.
            return BuildProperties.GetPropertyValueOrDefault<T>(propertyName, Configuration, Platform, defaultValue);
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        public string GetPropertyValueOrNull(string propertyName)
        {
            return BuildProperties.GetPropertyValueOrNull(propertyName, Configuration, Platform);
        }

        private void SetOrRemoveProperty(string propertyName, string value)
        {
            // When only one of Configuration and Platform is set, the missing half comes from the
            // project's active configuration. For example, Configuration null with Platform "x64"
            // writes under the active configuration name with "x64". When both are null, both stay
            // null. Reads do not fill in the missing half this way.
            var projectConfiguration = Configuration == null && Platform != null ? Project.ConfigurationManager.ActiveConfiguration.ConfigurationName : Configuration;
            var projectPlatform = Platform == null && Configuration != null ? Project.ConfigurationManager.ActiveConfiguration.PlatformName : Platform;

            BuildProperties.SetOrRemoveProperty(propertyName, value, projectConfiguration, projectPlatform);
        }

        private string ResolveAssemblyInfoFilePath(string val)
        {
            // Only rooted paths are changed. If GetRelativePath returns null, the absolute path is
            // kept; relative and null paths pass through as given.
            if (val != null && Path.IsPathRooted(val))
            {
                val = Utilities.GetRelativePath(Project.FullName, val) ?? val;
            }

            return val;
        }

    }
}
