/*
 * Holds solution-wide increment settings for one configuration and platform pair, stored only
 * through SettingsManager under a null project key. Load and Reset fetch the current or the
 * originally loaded values and copy them in through CopyFrom. When SettingsManager returns null,
 * the fields are left as they were. Save hands this object to SettingsManager and then asks the
 * solution to save if dirty.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace BrineRio.AutomaticVersions.DataModels
{
    internal class SolutionIncrementSettings : IncrementSettings
    {

        public SolutionIncrementSettings()
        {
        }

        public SolutionIncrementSettings(string configuration, string platform) : this()
        {
            this._Configuration = configuration;
            this._Platform = platform;
        }

        public override IncrementSettings Clone()
        {
            // Configuration and Platform reach the clone only through CopyFrom.
            SolutionIncrementSettings obj = new SolutionIncrementSettings();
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
            // The null key marks the solution-level entry, separate from project entries that are
            // keyed by project ID.
            SettingsManager.Set(null, this, false);
            IVsSolution2 solution = Package.GetGlobalService(typeof(SVsSolution)) as IVsSolution2;
            solution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);
        }

        public override void Reset()
        {
            LoadSettings(true);
        }

        private void LoadSettings(bool resetValues)
        {
            // OriginalValue is requested only by Reset, and Current by Load.
            var settings = SettingsManager.Get(null, Configuration, Platform, resetValues ? ValueType.OriginalValue : ValueType.Current);
            if (!ReferenceEquals(settings, null))
            {
                this.CopyFrom(settings);
            }
        }

    }
}
