/*
 * Presents one level of increment settings to WPF bindings and saves every edit. The constructor
 * subscribes to the wrapped settings' PropertyChanged, so the setters here only forward values.
 * When the settings report a change, the handler re-raises it under the same name and then saves.
 * Load re-reads the settings and announces a change to all properties. AssemblyInfoFilePath is the
 * only setter that alters its value: it stores rooted paths relative to the owner file.
 */
using System.ComponentModel;
using System.IO;

namespace BrineRio.AutomaticVersions.ViewModels
{
    /// <summary>
    /// One settings level (global, solution or project) as the settings window shows it. Every
    /// edit is re-raised for the bindings and saved through the wrapped settings.
    /// </summary>
    internal class IncrementSettingsView : ViewBase
    {
        private readonly IncrementSettings _Settings;
        private readonly string _FullName;

        /// <summary>
        /// fullName is the file the settings belong to (the project or, for web sites, the
        /// solution); chosen AssemblyInfo paths are kept relative to it. Null for global and
        /// solution settings.
        /// </summary>
        public IncrementSettingsView(IncrementSettings settings, string fullName)
        {
            _Settings = settings;
            _FullName = fullName;
            // Without this subscription, edits would neither refresh the bindings nor be saved.
            _Settings.PropertyChanged += Settings_PropertyChanged;
        }

        public void Load()
        {
            _Settings.Load();
            // A null property name tells bindings that every property changed, so all fields show
            // the freshly loaded values.
            OnPropertyChanged(null);
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            // Saving runs on every single change, so there is no separate save step; the bindings
            // are told about the change before the save.
            _Settings.Save();
        }

        public string Configuration { get { return _Settings.Configuration; } }
        public string Platform { get { return _Settings.Platform; } }

        public string AssemblyInfoFilePath
        {
            get { return _Settings.AssemblyInfoFilePath; }
            set
            {
                // Only a rooted path with a known owner file is rewritten. Relative paths, null,
                // and paths under global or solution settings are stored as given, and when
                // GetRelativePath gives null the rooted path is kept.
                if (value != null && _FullName != null && Path.IsPathRooted(value))
                    value = Utilities.GetRelativePath(_FullName, value) ?? value;
                _Settings.AssemblyInfoFilePath = value;
            }
        }

        /// <summary>
        /// These setters, like the ones below, only forward the value; the change notice and the
        /// save come back through Settings_PropertyChanged.
        /// </summary>
        public EnumType<IncrementSettingsSourceType> AssemblySettingsSource
        {
            get { return _Settings.AssemblySettingsSource; }
            set { _Settings.AssemblySettingsSource = value; }
        }

        public EnumType<IncrementSettingsSourceType> AssemblyFileSettingsSource
        {
            get { return _Settings.AssemblyFileSettingsSource; }
            set { _Settings.AssemblyFileSettingsSource = value; }
        }

        public EnumType<IncrementSettingsSourceType> AssemblyInfoSettingsSource
        {
            get { return _Settings.AssemblyInfoSettingsSource; }
            set { _Settings.AssemblyInfoSettingsSource = value; }
        }

        public EnumType<IncrementSettingsSourceType> PackageSettingsSource
        {
            get { return _Settings.PackageSettingsSource; }
            set { _Settings.PackageSettingsSource = value; }
        }

        /// <summary>
        /// The version settings objects are handed out with no setter, so this view cannot replace
        /// them.
        /// </summary>
        public VersionSettings AssemblyVersionSettings { get { return _Settings.AssemblyVersionSettings; } }
        public VersionSettings AssemblyFileVersionSettings { get { return _Settings.AssemblyFileVersionSettings; } }
        public VersionSettings AssemblyInfoVersionSettings { get { return _Settings.AssemblyInfoVersionSettings; } }
        public SemVerIncrementSettings AssemblyInfoVersionSemVerSettings { get { return _Settings.AssemblyInfoVersionSemVerSettings; } }
        public SemVerIncrementSettings PackageVersionSettings { get { return _Settings.PackageVersionSettings; } }

        public PrimaryVersionType PrimaryVersionType
        {
            get { return _Settings.PrimaryVersionType; }
            set { _Settings.PrimaryVersionType = value; }
        }

        public bool ShouldCreateLogs
        {
            get { return _Settings.ShouldCreateLogs; }
            set { _Settings.ShouldCreateLogs = value; }
        }

        public bool AdvancedSettingsExpanded
        {
            get { return _Settings.AdvancedSettingsExpanded; }
            set { _Settings.AdvancedSettingsExpanded = value; }
        }

        public WindowsApplicationVersionType InheritWinAppVersionFrom
        {
            get { return _Settings.InheritWinAppVersionFrom; }
            set { _Settings.InheritWinAppVersionFrom = value; }
        }
    }
}
