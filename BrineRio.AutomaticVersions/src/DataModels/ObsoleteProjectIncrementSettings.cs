/*
 * Moves legacy settings from a project's build property storage into a ProjectIncrementSettings.
 * Load fills the base fields from the storage, so RequiresUpgrade reflects stored data only after
 * Load has run. Upgrade builds a ProjectIncrementSettings for the same project from the loaded
 * configuration and Platform, copies the values, and then clears the old properties. Save writes
 * the values back under the same property names, and Reset rereads them. Clone throws
 * NotSupportedException.
 */
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using System;

namespace BrineRio.AutomaticVersions.DataModels
{
  /// <summary>
  /// This class only handles transferring old settings.
  /// </summary>
  [Obsolete("This class only handles transferring old settings.")]
  internal class ObsoleteProjectIncrementSettings : IncrementSettings, IObsoleteIncrementSettings<ProjectIncrementSettings>
  {
    private Project Project;
    private IVsBuildPropertyStorage ProjectProperties;
    /// <summary>
    /// True only when Load found a non-blank configuration; before Load, or when the property is
    /// missing or whitespace, this is false.
    /// </summary>
    public bool RequiresUpgrade => !string.IsNullOrWhiteSpace(Configuration);
    public ObsoleteProjectIncrementSettings(Project project)
    {
      Project = project;
      // Taken once here; every read and write in this class goes through this storage object.
      ProjectProperties = project.GetBuildPropertyStorage();
    }
    public ProjectIncrementSettings Upgrade()
    {
      var Result = new ProjectIncrementSettings(Project, Configuration, Platform);
      // Copying happens before the properties below are cleared, so the returned object keeps the
      // values after the old storage is emptied.
      Result.CopyFrom(this);

      // Each old property is passed null; the list also covers MajorMinor, PreRelease and Patch,
      // which Load never reads.
      SetOrRemoveProperty(Resources.ConfigurationVariable, null);
      SetOrRemoveProperty(Resources.AssemblyInfoFilePathVariable, null);
      SetOrRemoveProperty(Resources.ShouldCreateLogs, null);
      SetOrRemoveProperty(Resources.AdvancedSettingsExpanded, null);
      SetOrRemoveProperty(Resources.UpdateAssemblyVersionVariable, null);
      SetOrRemoveProperty(Resources.UpdateAssemblyFileVersionVariable, null);
      SetOrRemoveProperty(Resources.UpdateAssemblyInfoVersionVariable, null);
      SetOrRemoveProperty(Resources.AssemblyVersionSettingsVariable, null);
      SetOrRemoveProperty(Resources.AssemblyFileVersionSettingsVariable, null);
      SetOrRemoveProperty(Resources.AssemblyInfoVersionSettingsVariable, null);
      SetOrRemoveProperty(Resources.UpdatePackageVersion, null);
      SetOrRemoveProperty(Resources.MajorMinor, null);
      SetOrRemoveProperty(Resources.PreRelease, null);
      SetOrRemoveProperty(Resources.Patch, null);

      return Result;
    }
    public override IncrementSettings Clone() => throw new NotSupportedException();
    public override void Load()
    {
      // String settings come back as null when absent, while booleans fall back to defaults:
      // ShouldCreateLogs to true, the rest to false.
      _Configuration = GetPropertyValueOrNull(Resources.ConfigurationVariable);
      _AssemblyInfoFilePath = GetPropertyValueOrNull(Resources.AssemblyInfoFilePathVariable);
      _ShouldCreateLogs = this.GetPropertyValueOrDefault(Resources.ShouldCreateLogs, true);
      _AdvancedSettingsExpanded = this.GetPropertyValueOrDefault(Resources.AdvancedSettingsExpanded, false);
      _UpdateAssemblyVersion = this.GetPropertyValueOrDefault(Resources.UpdateAssemblyVersionVariable, false);
      _UpdateAssemblyFileVersion = this.GetPropertyValueOrDefault(Resources.UpdateAssemblyFileVersionVariable, false);
      _UpdateAssemblyInfoVersion = this.GetPropertyValueOrDefault(Resources.UpdateAssemblyInfoVersionVariable, false);
      // Parse receives null whenever the version settings property is absent.
      _AssemblyVersionSettings = VersionSettings.Parse(GetPropertyValueOrNull(Resources.AssemblyVersionSettingsVariable));
      _AssemblyFileVersionSettings = VersionSettings.Parse(GetPropertyValueOrNull(Resources.AssemblyFileVersionSettingsVariable));
      _AssemblyInfoVersionSettings = VersionSettings.Parse(GetPropertyValueOrNull(Resources.AssemblyInfoVersionSettingsVariable));
      _UpdatePackageVersion = this.GetPropertyValueOrDefault(Resources.UpdatePackageVersion, false);
    }
    public override void Save()
    {
      SetOrRemoveProperty(Resources.ConfigurationVariable, Configuration);
      SetOrRemoveProperty(Resources.AssemblyInfoFilePathVariable, AssemblyInfoFilePath);
      SetOrRemoveProperty(Resources.UpdateAssemblyVersionVariable, UpdateAssemblyVersion);
      SetOrRemoveProperty(Resources.ShouldCreateLogs, ShouldCreateLogs);
      SetOrRemoveProperty(Resources.AdvancedSettingsExpanded, AdvancedSettingsExpanded);
      SetOrRemoveProperty(Resources.UpdateAssemblyFileVersionVariable, UpdateAssemblyFileVersion);
      SetOrRemoveProperty(Resources.UpdateAssemblyInfoVersionVariable, UpdateAssemblyInfoVersion);
      // A version settings string is written only when its matching Update flag is set; otherwise
      // null is passed for that property.
      SetOrRemoveProperty(Resources.AssemblyVersionSettingsVariable, UpdateAssemblyVersion ? AssemblyVersionSettings : null);
      SetOrRemoveProperty(Resources.AssemblyFileVersionSettingsVariable, UpdateAssemblyFileVersion ? AssemblyFileVersionSettings : null);
      SetOrRemoveProperty(Resources.AssemblyInfoVersionSettingsVariable, UpdateAssemblyInfoVersion ? AssemblyInfoVersionSettings : null);
      // Unlike the other booleans, UpdatePackageVersion is passed as a string.
      SetOrRemoveProperty(Resources.UpdatePackageVersion, UpdatePackageVersion.ToString());
    }
    /// <summary>
    /// Rereads from storage, so any unsaved changes to the fields are discarded.
    /// </summary>
    public override void Reset() => Load();
    /// <summary>
    /// This method's T is its own struct type parameter, unrelated to the interface's T; the call
    /// is forwarded to the storage helper with the given default.
    /// </summary>
    public T GetPropertyValueOrDefault<T>(string propertyName, T defaultValue = default(T)) where T : struct
    {
      return ProjectProperties.GetPropertyValueOrDefault(propertyName, defaultValue: defaultValue);
    }
    public string GetPropertyValueOrNull(string propertyName) => ProjectProperties.GetPropertyValueOrNull(propertyName);
    private void SetOrRemoveProperty(string propertyName, object value) => ProjectProperties.SetOrRemoveProperty(propertyName, value);
  }
}
