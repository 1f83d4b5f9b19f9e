/*
 * Moves legacy settings kept as solution global variables into a SolutionIncrementSettings. Load
 * fills the base fields from Solution.Globals, and RequiresUpgrade is checked after that. Upgrade
 * copies the loaded values into a new SolutionIncrementSettings and then removes every old global
 * variable. Only Load, Upgrade and RequiresUpgrade are usable, because Clone, Save and Reset throw
 * NotSupportedException.
 */
using EnvDTE;
using EnvDTE80;
using System;

namespace BrineRio.AutomaticVersions.DataModels
{
  /// <summary>
  /// This class only handles transferring old settings stored in the ExtensibilityGlobals section.
  /// </summary>
  [Obsolete("This class only handles transferring old settings stored in the ExtensibilityGlobals section.")]
  internal class ObsoleteSolutionIncrementSettings : IncrementSettings, IObsoleteIncrementSettings<SolutionIncrementSettings>
  {
    private Solution Solution;
    /// <summary>
    /// HasValue from the base class lets settings with no configuration still count as needing an
    /// upgrade.
    /// </summary>
    public bool RequiresUpgrade => !string.IsNullOrWhiteSpace(Configuration) || HasValue;
    public ObsoleteSolutionIncrementSettings(Solution solution)
    {
      Solution = solution;
    }
    public SolutionIncrementSettings Upgrade()
    {
      // The copy is made before the globals are removed below, so the result keeps the values once
      // the old storage is gone.
      var Result = new SolutionIncrementSettings();
      Result.CopyFrom(this);

      // Fourteen variables are removed, including MajorMinor, Patch and PreRelease, which Load
      // never reads.
      Solution.Globals.RemoveGlobalVariable(Resources.ConfigurationVariable);
      Solution.Globals.RemoveGlobalVariable(Resources.AssemblyInfoFilePathVariable);
      Solution.Globals.RemoveGlobalVariable(Resources.ShouldCreateLogs);
      Solution.Globals.RemoveGlobalVariable(Resources.AdvancedSettingsExpanded);
      Solution.Globals.RemoveGlobalVariable(Resources.UpdateAssemblyVersionVariable);
      Solution.Globals.RemoveGlobalVariable(Resources.UpdateAssemblyFileVersionVariable);
      Solution.Globals.RemoveGlobalVariable(Resources.UpdateAssemblyInfoVersionVariable);
      Solution.Globals.RemoveGlobalVariable(Resources.AssemblyVersionSettingsVariable);
      Solution.Globals.RemoveGlobalVariable(Resources.AssemblyFileVersionSettingsVariable);
      Solution.Globals.RemoveGlobalVariable(Resources.AssemblyInfoVersionSettingsVariable);
      Solution.Globals.RemoveGlobalVariable(Resources.UpdatePackageVersion);
      Solution.Globals.RemoveGlobalVariable(Resources.MajorMinor);
      Solution.Globals.RemoveGlobalVariable(Resources.Patch);
      Solution.Globals.RemoveGlobalVariable(Resources.PreRelease);

      return Result;
    }
    public override IncrementSettings Clone() => throw new NotSupportedException();
    public override void Load()
    {
      // Strings are read as stored; booleans fall back to defaults when absent: ShouldCreateLogs
      // to true, the rest to false.
      _Configuration = Solution.Globals.GetGlobalVariable(Resources.ConfigurationVariable);
      _AssemblyInfoFilePath = Solution.Globals.GetGlobalVariable(Resources.AssemblyInfoFilePathVariable);
      _ShouldCreateLogs = Solution.Globals.GetGlobalVariableOrDefault(Resources.ShouldCreateLogs, true);
      _AdvancedSettingsExpanded = Solution.Globals.GetGlobalVariableOrDefault(Resources.AdvancedSettingsExpanded, false);
      _UpdateAssemblyVersion = Solution.Globals.GetGlobalVariableOrDefault(Resources.UpdateAssemblyVersionVariable, false);
      _UpdateAssemblyFileVersion = Solution.Globals.GetGlobalVariableOrDefault(Resources.UpdateAssemblyFileVersionVariable, false);
      _UpdateAssemblyInfoVersion = Solution.Globals.GetGlobalVariableOrDefault(Resources.UpdateAssemblyInfoVersionVariable, false);
      // Each version settings variable is read and passed directly to VersionSettings.Parse.
      _AssemblyVersionSettings = VersionSettings.Parse(Solution.Globals.GetGlobalVariable(Resources.AssemblyVersionSettingsVariable));
      _AssemblyFileVersionSettings = VersionSettings.Parse(Solution.Globals.GetGlobalVariable(Resources.AssemblyFileVersionSettingsVariable));
      _AssemblyInfoVersionSettings = VersionSettings.Parse(Solution.Globals.GetGlobalVariable(Resources.AssemblyInfoVersionSettingsVariable));
      _UpdatePackageVersion = Solution.Globals.GetGlobalVariableOrDefault(Resources.UpdatePackageVersion, false);
    }
    /// <summary>
    /// Throwing here means these settings can only be read and upgraded, never written back to the
    /// solution globals.
    /// </summary>
    public override void Save() => throw new NotSupportedException();
    public override void Reset() => throw new NotSupportedException();
  }
}
