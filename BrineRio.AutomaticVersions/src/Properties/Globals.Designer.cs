namespace BrineRio.AutomaticVersions.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.3.0")]
    internal sealed class Globals : global::System.Configuration.ApplicationSettingsBase, System.IDisposable {
        private const int _MaximumWaitTime = 30000;
        private const string _SettingsLockKey = "AutomaticVersions:ApplicationSettings:Globals";
        
        private global::System.Threading.Mutex _Locker = new global::System.Threading.Mutex(false, _SettingsLockKey);
        
        public override void Save() {
            ExecuteThreadSafe(() => { base.Save(); });
        }
        
        public override void Upgrade() {
            ExecuteThreadSafe(() => { base.Upgrade(); });
        }
        
        public void Dispose() {
            if (_Locker != null) {
                _Locker.Dispose();
            }
        }
        
        private void ExecuteThreadSafe(global::System.Action action) {
            var lockedSuccessfully = false;
            
            try {
                if (_Locker.WaitOne(_MaximumWaitTime)) {
                    lockedSuccessfully = true;
                    action.Invoke();
                } else {
                    throw new global::System.ApplicationException("Settings file is currently busy and unable to save.");
                }
            } catch (global::System.Exception ex) {
                Logger.Error(ex);
                throw;
            } finally {
                if (lockedSuccessfully) {
                    _Locker.ReleaseMutex();
                }
            }
        }
        
        private static Globals defaultInstance = ((Globals)(global::System.Configuration.SettingsBase.Synchronized(new Globals())));
        
        public static Globals Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RequiresUpgrade {
            get {
                return ((bool)(this["RequiresUpgrade"]));
            }
            set {
                this["RequiresUpgrade"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConfigurationName {
            get {
                return ((string)(this["ConfigurationName"]));
            }
            set {
                this["ConfigurationName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PlatformName {
            get {
                return ((string)(this["PlatformName"]));
            }
            set {
                this["PlatformName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::BrineRio.AutomaticVersions.PrimaryVersionType PrimaryVersionType {
            get {
                return ((global::BrineRio.AutomaticVersions.PrimaryVersionType)(this["PrimaryVersionType"]));
            }
            set {
                this["PrimaryVersionType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AssemblyInfoFilePath {
            get {
                return ((string)(this["AssemblyInfoFilePath"]));
            }
            set {
                this["AssemblyInfoFilePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UpdateAssemblyVersion {
            get {
                return ((bool)(this["UpdateAssemblyVersion"]));
            }
            set {
                this["UpdateAssemblyVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UpdateAssemblyFileVersion {
            get {
                return ((bool)(this["UpdateAssemblyFileVersion"]));
            }
            set {
                this["UpdateAssemblyFileVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UpdateAssemblyInfoVersion {
            get {
                return ((bool)(this["UpdateAssemblyInfoVersion"]));
            }
            set {
                this["UpdateAssemblyInfoVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Enabled {
            get {
                return ((bool)(this["Enabled"]));
            }
            set {
                this["Enabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeMessageEnabled {
            get {
                return ((bool)(this["UpgradeMessageEnabled"]));
            }
            set {
                this["UpgradeMessageEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShouldCreateLogs {
            get {
                return ((bool)(this["ShouldCreateLogs"]));
            }
            set {
                this["ShouldCreateLogs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AdvancedSettingsExpanded {
            get {
                return ((bool)(this["AdvancedSettingsExpanded"]));
            }
            set {
                this["AdvancedSettingsExpanded"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UpdatePackageVersion {
            get {
                return ((bool)(this["UpdatePackageVersion"]));
            }
            set {
                this["UpdatePackageVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::BrineRio.AutomaticVersions.MajorMinorType MajorMinor {
            get {
                return ((global::BrineRio.AutomaticVersions.MajorMinorType)(this["MajorMinor"]));
            }
            set {
                this["MajorMinor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::BrineRio.AutomaticVersions.PatchType Patch {
            get {
                return ((global::BrineRio.AutomaticVersions.PatchType)(this["Patch"]));
            }
            set {
                this["Patch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AssemblyInfoVersionUsesSemVerSettings {
            get {
                return ((bool)(this["AssemblyInfoVersionUsesSemVerSettings"]));
            }
            set {
                this["AssemblyInfoVersionUsesSemVerSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::BrineRio.AutomaticVersions.PreReleaseType PreRelease {
            get {
                return ((global::BrineRio.AutomaticVersions.PreReleaseType)(this["PreRelease"]));
            }
            set {
                this["PreRelease"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SettingsVersion")]
        public global::BrineRio.AutomaticVersions.VersionType AssemblyInfoVersionType {
            get {
                return ((global::BrineRio.AutomaticVersions.VersionType)(this["AssemblyInfoVersionType"]));
            }
            set {
                this["AssemblyInfoVersionType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::BrineRio.AutomaticVersions.WindowsApplicationVersionType InheritWinAppVersionFrom {
            get {
                return ((global::BrineRio.AutomaticVersions.WindowsApplicationVersionType)(this["InheritWinAppVersionFrom"]));
            }
            set {
                this["InheritWinAppVersionFrom"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::BrineRio.AutomaticVersions.VersionSettings AssemblyVersionSettings {
            get {
                return ((global::BrineRio.AutomaticVersions.VersionSettings)(this["AssemblyVersionSettings"]));
            }
            set {
                this["AssemblyVersionSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::BrineRio.AutomaticVersions.VersionSettings AssemblyFileVersionSettings {
            get {
                return ((global::BrineRio.AutomaticVersions.VersionSettings)(this["AssemblyFileVersionSettings"]));
            }
            set {
                this["AssemblyFileVersionSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::BrineRio.AutomaticVersions.VersionSettings AssemblyInfoVersionSettings {
            get {
                return ((global::BrineRio.AutomaticVersions.VersionSettings)(this["AssemblyInfoVersionSettings"]));
            }
            set {
                this["AssemblyInfoVersionSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::BrineRio.AutomaticVersions.SemVerIncrementSettings AssemblyInfoVersionSemVerSettings {
            get {
                return ((global::BrineRio.AutomaticVersions.SemVerIncrementSettings)(this["AssemblyInfoVersionSemVerSettings"]));
            }
            set {
                this["AssemblyInfoVersionSemVerSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::BrineRio.AutomaticVersions.SemVerIncrementSettings PackageVersionSettings {
            get {
                return ((global::BrineRio.AutomaticVersions.SemVerIncrementSettings)(this["PackageVersionSettings"]));
            }
            set {
                this["PackageVersionSettings"] = value;
            }
        }
    }
}
