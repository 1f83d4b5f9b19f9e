/*
 * Holds the user-wide increment settings, backed by Properties.Globals.Default. One lazily created
 * instance is reached through Current, which loads the stored values on first access. Load copies
 * each stored value into the base-class fields, and Save writes them back and then persists the
 * store. Reset first reloads the store, discarding its unsaved changes, and then loads again.
 * Clone builds a second instance and fills it through CopyFrom, which is the only way outside code
 * gets another instance.
 */
namespace BrineRio.AutomaticVersions.DataModels
{
    internal class GlobalIncrementSettings : IncrementSettings
    {

        /// <summary>
        /// Created and loaded on the first read of Current and returned on every later read.
        /// </summary>
        private static GlobalIncrementSettings _Current;

        /// <summary>
        /// Private, so instances come only from Current and Clone.
        /// </summary>
        private GlobalIncrementSettings()
        {
        }

        public override IncrementSettings Clone()
        {
            GlobalIncrementSettings obj = new GlobalIncrementSettings();
            obj.CopyFrom(this);
            return obj;
        }

        public override void Load()
        {
            // Text values pass through Utilities.TextOrNull here and again in Save, so the same
            // conversion applies in both directions.
            _Configuration = Utilities.TextOrNull(Properties.Globals.Default.ConfigurationName);
            _Platform = Utilities.TextOrNull(Properties.Globals.Default.PlatformName);
            _AssemblyInfoFilePath = Utilities.TextOrNull(Properties.Globals.Default.AssemblyInfoFilePath);
            _ShouldCreateLogs = Properties.Globals.Default.ShouldCreateLogs;
            _AdvancedSettingsExpanded = Properties.Globals.Default.AdvancedSettingsExpanded;
            this._PrimaryVersionType = Properties.Globals.Default.PrimaryVersionType;
            this._UpdateAssemblyVersion = Properties.Globals.Default.UpdateAssemblyVersion;
            this._UpdateAssemblyFileVersion = Properties.Globals.Default.UpdateAssemblyFileVersion;
            this._UpdateAssemblyInfoVersion = Properties.Globals.Default.UpdateAssemblyInfoVersion;
            // Version settings go through the base setter methods, not straight into fields.
            this.SetAssemblyVersionSettings(Properties.Globals.Default.AssemblyVersionSettings);
            this.SetAssemblyFileVersionSettings(Properties.Globals.Default.AssemblyFileVersionSettings);
            this.SetAssemblyInfoVersionSettings(Properties.Globals.Default.AssemblyInfoVersionSettings);
            this._UpdatePackageVersion = Properties.Globals.Default.UpdatePackageVersion;
            this.SetPackageVersionSettings(Properties.Globals.Default.PackageVersionSettings);
            this._AssemblyInfoVersionUsesSemverSettings = Properties.Globals.Default.AssemblyInfoVersionUsesSemVerSettings;
            this.SetAssemblyInfoVersionSemVerSettings(Properties.Globals.Default.AssemblyInfoVersionSemVerSettings);
            this._AssemblyInfoVersionType = Properties.Globals.Default.AssemblyInfoVersionType;
            this._InheritWinAppVersionFrom = Properties.Globals.Default.InheritWinAppVersionFrom;
        }

        public override void Save()
        {
            Properties.Globals.Default.ConfigurationName = Utilities.TextOrNull(Configuration);
            Properties.Globals.Default.PlatformName = Utilities.TextOrNull(Platform);
            Properties.Globals.Default.AssemblyInfoFilePath = Utilities.TextOrNull(AssemblyInfoFilePath);
            Properties.Globals.Default.PrimaryVersionType = this.PrimaryVersionType;
            Properties.Globals.Default.UpdateAssemblyVersion = UpdateAssemblyVersion;
            Properties.Globals.Default.UpdateAssemblyFileVersion = UpdateAssemblyFileVersion;
            Properties.Globals.Default.UpdateAssemblyInfoVersion = UpdateAssemblyInfoVersion;
            Properties.Globals.Default.ShouldCreateLogs = ShouldCreateLogs;
            Properties.Globals.Default.AdvancedSettingsExpanded = AdvancedSettingsExpanded;
            Properties.Globals.Default.AssemblyVersionSettings = AssemblyVersionSettings;
            Properties.Globals.Default.AssemblyFileVersionSettings = AssemblyFileVersionSettings;
            Properties.Globals.Default.AssemblyInfoVersionSettings = AssemblyInfoVersionSettings;
            Properties.Globals.Default.UpdatePackageVersion = UpdatePackageVersion;
            Properties.Globals.Default.PackageVersionSettings = PackageVersionSettings;
            Properties.Globals.Default.AssemblyInfoVersionSemVerSettings = AssemblyInfoVersionSemVerSettings;
            Properties.Globals.Default.AssemblyInfoVersionType = AssemblyInfoVersionType;
            Properties.Globals.Default.InheritWinAppVersionFrom = InheritWinAppVersionFrom;
            // Globals.Save waits up to 30 seconds for a named mutex. If it cannot get the mutex,
            // it throws ApplicationException; that and any other save error are logged and
            // rethrown to the caller.
            Properties.Globals.Default.Save();
        }

        public override void Reset()
        {
            // Reload drops in-memory changes to Globals.Default before Load copies from it, so
            // unsaved edits on this instance are lost as well.
            Properties.Globals.Default.Reload();
            Load();
        }

        public static GlobalIncrementSettings Current
        {
            get
            {
                // The first access creates and loads the instance; Load does not run again unless
                // Reset is called.
                if (ReferenceEquals(_Current, null))
                {
                    _Current = new GlobalIncrementSettings();
                    _Current.Load();
                }

                return _Current;
            }
        }
    }
}
