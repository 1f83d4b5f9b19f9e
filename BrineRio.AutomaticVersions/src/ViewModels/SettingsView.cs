/*
 * Backs a settings screen that edits version-increment settings at one of three scopes: global,
 * the whole solution, or a single project. The scope can be narrowed to a configuration and
 * platform pair. The Load*Settings methods record the chosen scope, its folder and a freshly
 * loaded IncrementSettingsView; changing the configuration or platform calls RefreshSettings,
 * which reloads the same scope with the new pair. Project, configuration, platform and enum option
 * lists are built on first read and cached in fields, and resetting sets the configuration and
 * platform lists to null so they are rebuilt for the new scope. SetSourceTypes must run before the
 * Selected*Format getters are read, because they fall back to the first entry of option lists that
 * stay null until then.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace BrineRio.AutomaticVersions.ViewModels
{
    using BrineRio.AutomaticVersions.DataModels;
    using System.Collections.Generic;
    using System.IO;
    using EnvDTE;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Integration;

    internal class SettingsView : ViewBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Visual Studio automation root. The `as` cast leaves null when the service is not a DTE2,
        /// and HasSolution tests for that null.
        /// </summary>
        private EnvDTE80.DTE2 _vsInstance = Package.GetGlobalService(typeof(DTE)) as EnvDTE80.DTE2;
        /// <summary>
        /// Resolves a project's unique name to its hierarchy wherever per-project configurations,
        /// platforms or settings are needed.
        /// </summary>
        private IVsSolution _Solution = Package.GetGlobalService(typeof(SVsSolution)) as IVsSolution;
        /// <summary>
        /// Holds GlobalItemText, SolutionItemText or a project unique name. Configurations,
        /// Platforms, the pair setters and RefreshSettings branch on it. Only LoadSettings assigns
        /// it.
        /// </summary>
        private string _SelectedItem;
        private List<ProjectWrapper> _Projects;
        private Dictionary<string, string> _Configurations;
        private Dictionary<string, string> _Platforms;
        private EnumType<IncrementType>[] _IncrementTypes;
        private EnumType<VersionType>[] _VersionTypes;
        private EnumType<PrimaryVersionType>[] _PrimaryVersionTypes;
        private EnumType<MajorMinorType>[] _MajorMinorTypes;
        private EnumType<WindowsApplicationVersionType>[] _WinAppVersionTypes;
        private EnumType<PatchType>[] _PatchTypes;
        private EnumType<PreReleaseType>[] _PreReleaseTypes;
        private string _SelectedItemFolder;
        private string _SelectedConfiguration;
        private string _SelectedPlatform;
        private IncrementSettingsView _SelectedSettings;
        public string SelectedItem { get { return _SelectedItem; } }
        /// <summary>
        /// Compares against the first comma-separated part of the moniker, e.g.
        /// ".NETStandard,Version=v2.0" yields ".NETStandard".
        /// </summary>
        public bool isDotNetStandard { get { return frameworkMoniker == ".NETStandard"; } }
        public bool isDotNetCore { get { return frameworkMoniker == ".NETCoreApp"; } }
        public bool isDotNetCoreOrStandard { get { return (isDotNetCore || isDotNetStandard); } }
        private string outputType { get; set;}
        /// <summary>
        /// True only when the project's OutputType text is exactly "0". An absent property gives ""
        /// and so false.
        /// </summary>
        public bool IsOutputWinExe { get { return outputType == "0"; }  }
        /// <summary>
        /// Starts empty, so all three framework flags are false until a project is loaded. Only
        /// LoadProjectSettings updates it, so it keeps the value from the last loaded project.
        /// </summary>
        private string frameworkMoniker { get; set; } = "";
        /// <summary>
        /// The assembly-info selector is shown only while that format resolves to the
        /// CustomSemanticVersion1 source, including the fallback to the first option.
        /// </summary>
        public bool AssemblyInfoVersionSelectorVisible { get { return SelectedAssemblyInfoVersionFormat.EnumItem == IncrementSettingsSourceType.CustomSemanticVersion1; } }

        /// <summary>
        /// Built once per instance and never reset. Projects inside solution folders are inserted
        /// at the front, so they end up ahead of top-level projects and in reverse order. E.g.
        /// top-level C and then a folder holding A and B give [C], then [A, C], then [B, A, C].
        /// </summary>
        public IEnumerable<ProjectWrapper> Projects
        {
            get
            {
                if (_Projects == null)
                {
                    _Projects = new List<ProjectWrapper>();
                    if (HasSolution)
                    {
                        foreach (Project item in _vsInstance.Solution.Projects)
                        {
                            // If this is a solution folder
                            if (item.Kind == EnvDTE80.ProjectKinds.vsProjectKindSolutionFolder)
                            {
                                // Children of a solution folder are filtered only by
                                // GetValidSubProjects, not by the loaded and supported checks used
                                // for top-level projects.
                                foreach (var subItem in GetValidSubProjects(item))
                                {
                                    try
                                    {
                                        // A project whose wrapper constructor throws
                                        // NotImplementedException is left out of the list and does
                                        // not stop the scan.
                                        _Projects.Insert(0, new ProjectWrapper(subItem));
                                    }
                                    catch (NotImplementedException)
                                    {
                                    }
                                }
                            }
                            else if (item.IsLoaded() && item.IsSupportedProject())
                            {
                                try
                                {
                                    _Projects.Add(new ProjectWrapper(item));
                                }
                                catch (NotImplementedException)
                                {
                                }
                            }
                        }
                    }
                }
                return _Projects;
            }
        }
        /// <summary>
        /// The first entry maps NullItemText to null and stands for "no configuration"; the global
        /// scope gets only that entry. The result is cached until the private setter assigns null.
        /// </summary>
        public Dictionary<string, string> Configurations
        {
            get
            {
                if (_Configurations == null)
                {
                    _Configurations = new Dictionary<string, string>();
                    _Configurations.Add(Resources.NullItemText, null);
                    if (HasSolution && _SelectedItem != Resources.GlobalItemText)
                    {
                        if (_SelectedItem == Resources.SolutionItemText)
                        {
                            // Solution configurations are name and platform combinations, so a
                            // name such as Debug can repeat. ContainsKey keeps Dictionary.Add from
                            // throwing on the second one.
                            foreach (EnvDTE80.SolutionConfiguration2 item in _vsInstance.Solution.SolutionBuild.SolutionConfigurations)
                            {
                                if (!_Configurations.ContainsKey(item.Name))
                                {
                                    _Configurations.Add(item.Name, item.Name);
                                }
                            }
                        }
                        else
                        {
                            IVsHierarchy myIVsHierarchy;
                            // For a project scope, _SelectedItem must be a unique name the
                            // solution can resolve, because the hierarchy is used without a null
                            // check.
                            _Solution.GetProjectOfUniqueName(_SelectedItem, out myIVsHierarchy);
                            foreach (string item in (object[])myIVsHierarchy.GetProject().ConfigurationManager.ConfigurationRowNames)
                            {
                                if (!_Configurations.ContainsKey(item))
                                {
                                    _Configurations.Add(item, item);
                                }
                            }
                        }
                    }
                }
                return _Configurations;
            }
            // Assigning null also clears the selected configuration, and SetSelectedConfiguration
            // then clears the platform, so the pair stays consistent with the emptied list.
            private set
            {
                if (_Configurations != value)
                {
                    _Configurations = value;
                    if (value == null)
                    {
                        SetSelectedConfiguration(null);
                    }
                    OnPropertyChanged("Configurations");
                }
            }
        }

        /// <summary>
        /// Same list as the solution branch of Configurations, but rebuilt on every call,
        /// independent of the selected scope, and without the HasSolution guard.
        /// </summary>
        public Dictionary<string, string> SolutionConfigurations()
        {
            var retval = new Dictionary<string, string>();
            retval.Add(Resources.NullItemText, null);
            foreach (EnvDTE80.SolutionConfiguration2 item in _vsInstance.Solution.SolutionBuild.SolutionConfigurations)
            {
                if (!retval.ContainsKey(item.Name))
                {
                    retval.Add(item.Name, item.Name);
                }
            }
            return retval;
        }

        /// <summary>
        /// Collects distinct platform names across solution configurations. E.g. Debug|x64 and
        /// Release|x64 produce a single "x64" entry after the null choice.
        /// </summary>
        public Dictionary<string, string> SolutionPlatforms()
        {
            var retval = new Dictionary<string, string>();
            retval.Add(Resources.NullItemText, null);
            foreach (EnvDTE80.SolutionConfiguration2 item in _vsInstance.Solution.SolutionBuild.SolutionConfigurations)
            {
                if (!retval.ContainsKey(item.PlatformName))
                {
                    retval.Add(item.PlatformName, item.PlatformName);
                }
            }
            return retval;
        }

        /// <summary>
        /// Mirrors Configurations: a null choice first, then distinct platform names for the
        /// solution or for the selected project. The result is cached until set to null.
        /// </summary>
        public Dictionary<string, string> Platforms
        {
            get
            {
                if (_Platforms == null)
                {
                    _Platforms = new Dictionary<string, string>();
                    _Platforms.Add(Resources.NullItemText, null);
                    if (HasSolution && _SelectedItem != Resources.GlobalItemText)
                    {
                        if (_SelectedItem == Resources.SolutionItemText)
                        {
                            foreach (EnvDTE80.SolutionConfiguration2 item in _vsInstance.Solution.SolutionBuild.SolutionConfigurations)
                            {
                                if (!_Platforms.ContainsKey(item.PlatformName))
                                {
                                    _Platforms.Add(item.PlatformName, item.PlatformName);
                                }
                            }
                        }
                        else
                        {
                            IVsHierarchy myIVsHierarchy;
                            _Solution.GetProjectOfUniqueName(_SelectedItem, out myIVsHierarchy);
                            foreach (string item in (object[])myIVsHierarchy.GetProject().ConfigurationManager.PlatformNames)
                            {
                                if (!_Platforms.ContainsKey(item))
                                {
                                    _Platforms.Add(item, item);
                                }
                            }
                        }
                    }
                }
                return _Platforms;
            }
            private set
            {
                if (_Platforms != value)
                {
                    _Platforms = value;
                    if (value == null)
                    {
                        SetSelectedPlatform(null);
                    }
                    OnPropertyChanged("Platforms");
                }
            }
        }

        public EnumType<IncrementType>[] IncrementTypes
        {
            get
            {
                if (_IncrementTypes == null)
                {
                    _IncrementTypes = EnumType.GetItems<IncrementType>().ToArray();
                }
                return _IncrementTypes;
            }
        }
        public EnumType<VersionType>[] VersionTypes
        {
            get
            {
                if (_VersionTypes == null)
                {
                    // Random is left out of the version choices offered here.
                    _VersionTypes = EnumType.GetItems<VersionType>().Where(x => x.EnumItem != VersionType.Random).ToArray();
                }
                return _VersionTypes;
            }
        }
        public EnumType<PrimaryVersionType>[] PrimaryVersionTypes
        {
            get
            {
                if (_PrimaryVersionTypes == null)
                {
                    _PrimaryVersionTypes = EnumType.GetItems<PrimaryVersionType>().ToArray();
                }
                return _PrimaryVersionTypes;
            }
        }
        public EnumType<MajorMinorType>[] MajorMinorTypes
        {
            get
            {
                if (_MajorMinorTypes == null)
                {
                    _MajorMinorTypes = EnumType.GetItems<MajorMinorType>().ToArray();
                }
                return _MajorMinorTypes;
            }
        }
        public EnumType<WindowsApplicationVersionType>[] WinAppVersionTypes
        {
            get
            {
                if (_WinAppVersionTypes == null)
                {
                    _WinAppVersionTypes = EnumType.GetItems<WindowsApplicationVersionType>().ToArray();
                }
                return _WinAppVersionTypes;
            }
        }
        public EnumType<PatchType>[] PatchTypes
        {
            get
            {
                if (_PatchTypes == null)
                {
                    _PatchTypes = EnumType.GetItems<PatchType>().ToArray();
                }
                return _PatchTypes;
            }
        }
        public EnumType<PreReleaseType>[] PreReleaseTypes
        {
            get
            {
                if (_PreReleaseTypes == null)
                {
                    _PreReleaseTypes = EnumType.GetItems<PreReleaseType>().ToArray();
                }
                return _PreReleaseTypes;
            }
        }
        public string SelectedItemFolder
        {
            get
            {
                return _SelectedItemFolder;
            }
            set
            {
                if (_SelectedItemFolder != value)
                {
                    _SelectedItemFolder = value;
                    OnPropertyChanged("SelectedItemFolder");
                }
            }
        }
        /// <summary>
        /// SetSelectedConfiguration may also fill in or clear the platform. RefreshSettings then
        /// reloads the current scope for the new pair without resetting the lists.
        /// </summary>
        public string SelectedConfiguration
        {
            get
            {
                return _SelectedConfiguration;
            }
            set
            {
                if (_SelectedConfiguration != value)
                {
                    SetSelectedConfiguration(value);
                    RefreshSettings();
                }
            }
        }
        /// <summary>
        /// Same as SelectedConfiguration: pair adjustment first, then a reload of the current
        /// scope.
        /// </summary>
        public string SelectedPlatform
        {
            get
            {
                return _SelectedPlatform;
            }
            set
            {
                if (_SelectedPlatform != value)
                {
                    SetSelectedPlatform(value);
                    RefreshSettings();
                }
            }
        }

        /// <summary>
        /// When nothing has been loaded yet, the getter falls back to the global settings. That
        /// path loads and subscribes the view but raises no change event.
        /// </summary>
        public IncrementSettingsView SelectedSettings
        {
            get
            {
                if (_SelectedSettings == null)
                {
                    SetSelectedSettings(new IncrementSettingsView(GlobalIncrementSettings.Current, null));
                }
                return _SelectedSettings;
            }
            set
            {
                if (_SelectedSettings != value)
                {
                    SetSelectedSettings(value);
                    OnPropertyChanged("SelectedSettings");
                }
            }
        }
        /// <summary>
        /// Solution.Count counts the solution's projects, so an open solution with no projects
        /// counts as none.
        /// </summary>
        private bool HasSolution { get { return _vsInstance != null && _vsInstance.Solution.Count > 0; } }
        /// <summary>
        /// Also requires a saved solution file, since LoadSolutionSettings derives its folder from
        /// the solution's path.
        /// </summary>
        public bool HasTrueSolution { get { return HasSolution && !string.IsNullOrEmpty(_vsInstance.Solution.FileName); } }

        public void LoadGlobalSettings(bool resetConfigurations = true)
        {
            // The reset runs before the settings view is built so that the new view sees the
            // cleared pair.
            ResetConfigurationAndPlatform(resetConfigurations);

            LoadSettings(
                Resources.GlobalItemText,
                Environment.CurrentDirectory,
                new IncrementSettingsView(GlobalIncrementSettings.Current, null));
        }

        /// <summary>
        /// Does nothing without a saved solution. After a reset the settings are built with a null
        /// configuration and platform.
        /// </summary>
        public void LoadSolutionSettings(bool resetConfigurations = true)
        {
            if (HasTrueSolution)
            {
                ResetConfigurationAndPlatform(resetConfigurations);

                var settings = new IncrementSettingsView(new SolutionIncrementSettings(SelectedConfiguration, SelectedPlatform), null);
                LoadSettings(Resources.SolutionItemText, Path.GetDirectoryName(_vsInstance.Solution.FullName), settings);
            }
        }

        /// <summary>
        /// Does nothing without a solution. Framework and output type are read before the settings
        /// view is built so the framework flags and IsOutputWinExe describe this project.
        /// </summary>
        public void LoadProjectSettings(string uniqueName, bool resetConfigurations = true)
        {
            if (HasSolution)
            {
                ResetConfigurationAndPlatform(resetConfigurations);

                IVsHierarchy hierarchy;
                _Solution.GetProjectOfUniqueName(uniqueName, out hierarchy);
                var project = hierarchy.GetProject();
                var projectKind = project.GetProjectKind();
                if (project != null)
                {
                    GetFrameworkOfProject(project);
                    outputType = GetOutputTypeOfProject(project);

                    string fullName;
                    // Web site projects take the solution's path instead of the project's, both as
                    // the settings file name and for the displayed folder.
                    if (project.IsWebSiteProject())
                    {
                        fullName = _vsInstance.Solution.FullName;
                    }
                    else
                    {
                        fullName = project.FullName;
                    }

                    var settings = new IncrementSettingsView(new ProjectIncrementSettings(project, SelectedConfiguration, SelectedPlatform), fullName);
                    LoadSettings(uniqueName, Path.GetDirectoryName(fullName), settings);
                }
            }
        }


        private string GetOutputTypeOfProject(Project project)
        {
            try
            {
                // Properties.Item throws ArgumentException for an unknown property name, which is
                // turned into "".
                return project.Properties.Item("OutputType").Value.ToString();
            }
            catch (ArgumentException)
            {
                return "";
            }
        }
        private void GetFrameworkOfProject(Project project)
        {
            try
            {
                // Keeps only the part before the first comma, e.g. ".NETCoreApp,Version=v3.1"
                // becomes ".NETCoreApp". A missing property leaves it empty.
                frameworkMoniker = project.Properties.Item("TargetFrameworkMonikers").Value.ToString().Split(',')[0];
            }
            catch (ArgumentException){
                frameworkMoniker = "";
            }            
        }

        private void ResetConfigurationAndPlatform(bool reset)
        {
            if (reset)
            {
                // Nulling the lists clears any selection through their setters. If the lists were
                // already null, the selection setters below do the clearing instead, and a real
                // change there calls RefreshSettings, which reloads the previous scope with reset
                // off before the caller loads the new one.
                Configurations = Platforms = null;
                SelectedConfiguration = SelectedPlatform = null;
            }
        }

        private void LoadSettings(string itemName, string itemFolder, IncrementSettingsView view)
        {
            // Assigned first and without an event, so it already names the new scope when
            // SelectedItemFolder and SelectedSettings raise theirs.
            _SelectedItem = itemName;
            SelectedItemFolder = itemFolder;
            SelectedSettings = view;
        }

        /// <summary>
        /// Keeps the pair either fully set or fully empty. A configuration chosen without a
        /// platform takes the platform of the active solution or project configuration. Clearing
        /// the configuration clears the platform. The recursion stops after one step because the
        /// other value is then already set or already null. E.g. choosing "Release" while Debug|x64
        /// is active gives platform "x64".
        /// </summary>
        private void SetSelectedConfiguration(string value)
        {
            _SelectedConfiguration = value;
            OnPropertyChanged("SelectedConfiguration");
            if(_SelectedConfiguration != null && _SelectedPlatform == null)
            {
                if (_SelectedItem == Resources.SolutionItemText)
                {
                    var activeConfig = (EnvDTE80.SolutionConfiguration2)_vsInstance.Solution.SolutionBuild.ActiveConfiguration;
                    SetSelectedPlatform(activeConfig.PlatformName);
                }
                else
                {
                    IVsHierarchy myIVsHierarchy;
                    _Solution.GetProjectOfUniqueName(_SelectedItem, out myIVsHierarchy);

                    Project project = myIVsHierarchy.GetProject();
                    SetSelectedPlatform(project.ConfigurationManager.ActiveConfiguration.PlatformName);
                }
            }
            else if(_SelectedConfiguration == null && _SelectedPlatform != null)
            {
                SetSelectedPlatform(null);
            }
        }
        /// <summary>
        /// Counterpart of SetSelectedConfiguration. A platform chosen alone takes the active
        /// configuration's name, and clearing the platform clears the configuration. Neither method
        /// reloads the settings; the public setters do that.
        /// </summary>
        private void SetSelectedPlatform(string value)
        {
            _SelectedPlatform = value;
            OnPropertyChanged("SelectedPlatform");
            if (_SelectedPlatform != null && _SelectedConfiguration == null)
            {
                if (_SelectedItem == Resources.SolutionItemText)
                {
                    var activeConfig = (EnvDTE80.SolutionConfiguration2)_vsInstance.Solution.SolutionBuild.ActiveConfiguration;
                    SetSelectedConfiguration(activeConfig.Name);
                }
                else
                {
                    IVsHierarchy myIVsHierarchy;
                    _Solution.GetProjectOfUniqueName(_SelectedItem, out myIVsHierarchy);

                    Project project = myIVsHierarchy.GetProject();
                    SetSelectedConfiguration(project.ConfigurationManager.ActiveConfiguration.ConfigurationName);
                }
            }
            else if(_SelectedPlatform == null && _SelectedConfiguration != null)
            {
                SetSelectedConfiguration(null);
            }
        }

        /// <summary>
        /// Every new view is loaded here. Any property change inside the view is forwarded as a
        /// SelectedSettings change, so bindings on this object update too.
        /// </summary>
        private void SetSelectedSettings(IncrementSettingsView value)
        {
            _SelectedSettings = value;
            if (_SelectedSettings != null)
            {
                _SelectedSettings.Load();
                _SelectedSettings.PropertyChanged += (sender, e) => OnPropertyChanged("SelectedSettings");
            }
        }

        /// <summary>
        /// Passes false so the cached lists and the just-chosen pair survive the reload.
        /// </summary>
        private void RefreshSettings()
        {
            if (_SelectedItem == Resources.GlobalItemText)
            {
                LoadGlobalSettings(false);
            }
            else if (_SelectedItem == Resources.SolutionItemText)
            {
                LoadSolutionSettings(false);
            }
            else
            {
                LoadProjectSettings(_SelectedItem, false);
            }
        }

        /// <summary>
        /// Returns the stored source, or the first option for the current level when none is
        /// stored. E.g. at global level with no stored source this is the first of
        /// CustomSystemVersion and None by Value.
        /// </summary>
        public EnumType<IncrementSettingsSourceType> SelectedAssemblyVersionFormat
        {
            get
            {
                var retval = SelectedSettings.AssemblySettingsSource;
                if (retval == null)
                {
                    retval = AssemblyVersionFormatOptions.First();
                }
                return retval;
            }
            set
            {
                SelectedSettings.AssemblySettingsSource = value;
                OnPropertyChanged("SelectedAssemblyVersionFormat");
            }
        }

        /// <summary>
        /// Same fallback as the assembly version, using the file-version option list.
        /// </summary>
        public EnumType<IncrementSettingsSourceType> SelectedAssemblyFileVersionFormat
        {
            get
            {
                var retval = SelectedSettings.AssemblyFileSettingsSource;
                if (retval == null)
                {
                    retval = AssmeblyFileVersionFormatOptions.First();
                }
                return retval;
            }
            set
            {
                SelectedSettings.AssemblyFileSettingsSource = value;
                OnPropertyChanged("SelectedAssemblyFileVersionFormat");
            }
        }

        /// <summary>
        /// Same fallback using the assembly-info list. AssemblyInfoVersionSelectorVisible depends
        /// on this result.
        /// </summary>
        public EnumType<IncrementSettingsSourceType> SelectedAssemblyInfoVersionFormat
        {
            get
            {
                var retval = SelectedSettings.AssemblyInfoSettingsSource;
                if (retval == null)
                {
                    retval = AssemblyInfoVersionFormatOptions.First();
                }
                return retval;
            }
            set
            {
                SelectedSettings.AssemblyInfoSettingsSource = value;
                OnPropertyChanged("SelectedAssemblyInfoVersionFormat");
            }
        }

        /// <summary>
        /// Falls back to the first of None and CustomSemanticVersion1 in enum order.
        /// </summary>
        public EnumType<IncrementSettingsSourceType> SelectedPackageVersionFormat
        {
            get
            {
                var retval = SelectedSettings.PackageSettingsSource;
                if (retval == null)
                {
                    retval = PackageVersionFormatOptions.First();
                }
                return retval;
            }
            set
            {
                SelectedSettings.PackageSettingsSource = value;
                OnPropertyChanged("SelectedPackageVersionFormat");
            }
        }

        /// <summary>
        /// Null until SetSourceTypes assigns them.
        /// </summary>
        public IEnumerable<IncrementSettingsSource> AssemblyVersionFormatOptions { get; set; }
        public IEnumerable<IncrementSettingsSource> AssmeblyFileVersionFormatOptions { get; set; }
        public IEnumerable<IncrementSettingsSource> AssemblyInfoVersionFormatOptions { get; set; }

        public IEnumerable<IncrementSettingsSource> PackageVersionFormatOptions { get; set; }

        /// <summary>
        /// Assembly and file versions share one rule, and assembly info adds
        /// CustomSemanticVersion1. IsParentItem reads SelectedSettings, so calling this after
        /// loading a scope gives options that match its configuration and platform.
        /// </summary>
        public void SetSourceTypes(SettingsLevel settingsLevel)
        {
            AssemblyVersionFormatOptions = GetAssemblyVersionFormatOptions(settingsLevel);
            AssmeblyFileVersionFormatOptions = GetAssemblyVersionFormatOptions(settingsLevel);
            AssemblyInfoVersionFormatOptions = GetAssemblyInfoFormatOptions(settingsLevel);
            // Package version offers only None or CustomSemanticVersion1.
            PackageVersionFormatOptions = AllFormatOptions.Where(q => q.EnumItem == IncrementSettingsSourceType.None || q.EnumItem == IncrementSettingsSourceType.CustomSemanticVersion1);

            OnPropertyChanged("AssemblyVersionFormatOptions");
            OnPropertyChanged("AssmeblyFileVersionFormatOptions");
            OnPropertyChanged("AssemblyInfoVersionFormatOptions");
            OnPropertyChanged("PackageVersionFormatOptions");
        }


        private IEnumerable<IncrementSettingsSource> GetAssemblyInfoFormatOptions(SettingsLevel settingsLevel)
        {
            // Single throws unless exactly one match exists, so each source type must occur once
            // in the enum list.
            var retval = GetAssemblyVersionFormatOptions(settingsLevel).ToList();
            retval.Add(AllFormatOptions.Single(q => q.EnumItem == IncrementSettingsSourceType.CustomSemanticVersion1));
            // E.g. a non-parent item yields CustomSystemVersion, InheritParent and
            // CustomSemanticVersion1, ordered by Value.
            return retval.OrderBy(o => o.Value);
        }

        /// <summary>
        /// Only the query is cached. Select is deferred, so each enumeration builds new
        /// IncrementSettingsSource objects, and PackageVersionFormatOptions, a Where over it, does
        /// so on every read.
        /// </summary>
        private IEnumerable<IncrementSettingsSource> AllFormatOptions
        {
            get
            {
                if (_allFormatOptions == null)
                {
                    _allFormatOptions = EnumType.GetItems<IncrementSettingsSourceType>().ToList()
                        .Select(q => new IncrementSettingsSource(q));
                }
                return _allFormatOptions;
            }
        }
        private IEnumerable<IncrementSettingsSource> _allFormatOptions;

        private IEnumerable<IncrementSettingsSource> GetAssemblyVersionFormatOptions(SettingsLevel settingsLevel)
        {
            var retval = new List<IncrementSettingsSource>();

            // CustomSystemVersion is always offered; the second choice depends on whether the item
            // is the configuration-free parent and on the level.
            retval.Add(AllFormatOptions.Single(q => q.EnumItem == IncrementSettingsSourceType.CustomSystemVersion));

            if (IsParentItem)
            {
                // Parent items inherit from the next level up. The global level offers None
                // instead. An unlisted level gets only CustomSystemVersion.
                switch (settingsLevel)
                {
                    case SettingsLevel.GlobalSettings:
                        retval.Add(AllFormatOptions.Single(q => q.EnumItem == IncrementSettingsSourceType.None));
                        break;
                    case SettingsLevel.SolutionSettings:
                        retval.Add(AllFormatOptions.Single(q => q.EnumItem == IncrementSettingsSourceType.InheritGlobal));
                        break;
                    case SettingsLevel.ProjectSettings:
                        retval.Add(AllFormatOptions.Single(q => q.EnumItem == IncrementSettingsSourceType.InheritSolution));
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // E.g. a Release|x64 item offers CustomSystemVersion and InheritParent.
                retval.Add(AllFormatOptions.Single(q => q.EnumItem == IncrementSettingsSourceType.InheritParent));
            }

            return retval.OrderBy(o => o.Value);
        }

        /// <summary>
        /// Depth-first walk that lists a node before its descendants. A node is kept only when it
        /// has a file name and a configuration manager, so solution folders are skipped but still
        /// searched. Items without a sub-project reach the null check and add nothing.
        /// </summary>
        private IEnumerable<Project> GetValidSubProjects(Project rootProject)
        {
            var verifiedSubProjects = new List<Project>();

            if (rootProject == null)
            {
                return verifiedSubProjects;
            }

            if (!string.IsNullOrEmpty(rootProject.FullName) && rootProject.ConfigurationManager != null)
            {
                verifiedSubProjects.Add(rootProject);
            }

            foreach (ProjectItem item in rootProject.ProjectItems)
            {
                verifiedSubProjects.AddRange(GetValidSubProjects(item.SubProject));
            }
            return verifiedSubProjects;
        }

        /// <summary>
        /// True when both configuration and platform are empty or "Any". E.g. ("Any", null) is
        /// true, while ("Debug", null) is false.
        /// </summary>
        private bool IsParentItem { get { return (string.IsNullOrEmpty(SelectedSettings.Configuration) || SelectedSettings.Configuration == "Any") && (string.IsNullOrEmpty(SelectedSettings.Platform) || SelectedSettings.Platform == "Any"); } }
    }
}
