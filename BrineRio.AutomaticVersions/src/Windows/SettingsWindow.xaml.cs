/*
 * Builds a settings window whose tree holds a global node, an optional solution node and one node
 * per project, each tagged with the configuration and platform it stands for. Selecting a node
 * loads the matching settings into the view model and shows or hides form sections to suit that
 * level and project kind. The view model, kept as the window's DataContext and created on first
 * use, is the state every handler reads and writes. The constructor calls InitializeComponent
 * before filling the tree, because the named items that LoadGlobalItems and BindProjects use come
 * from the XAML. Each settings load ends in ResetSourceTypeComboBoxes, and the combo box handlers
 * write the user's choices back to the view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrineRio.AutomaticVersions.Integration;
using BrineRio.AutomaticVersions.ViewModels;

namespace BrineRio.AutomaticVersions.Windows
{
    public partial class SettingsWindow
    {
        private bool settingChangedManually;

        /// <summary>
        /// Returns the DataContext cast to SettingsView and creates one when none is set, so every
        /// read after the first shares one instance; a DataContext of any other type makes the cast
        /// throw.
        /// </summary>
        private SettingsView ViewModel
        {
            get {
                if (DataContext == null)
                    DataContext = new SettingsView();
                return (SettingsView)DataContext;
            }
            set => DataContext = value;
        }

        public SettingsWindow()
        {
            InitializeComponent();
            LoadGlobalItems();
            BindProjects(ViewModel.Projects);
            LocalLoadGlobalSettings();

            // The version comes from the running assembly; the null-conditional calls leave only
            // the prefix text if no name or version is available.
            Title = "Automatic Versions Settings v" + Assembly.GetExecutingAssembly()?.GetName()?.Version;
        }

        #region Load Code

        /// <summary>
        /// Payload stored in each tree node's Tag: the configuration and platform key/value pairs
        /// the node selects, its display text, and the project identity that decides which settings
        /// load. The global node sets only Title and Subtitle, so its project names stay empty
        /// strings.
        /// </summary>
        class TreeViewItemInformation
        {
            public KeyValuePair<string, string> Configuration { get; set; }
            public KeyValuePair<string, string> Platform { get; set; }
            public string Title { get; set; }
            public string Subtitle { get; set; }
            public string ProjectName { get; set; } = "";
            public string ProjectUniqueName { get; set; } = "";
        }

        /// <summary>
        /// Recursively adds one node directly under RootItem for every project, so subprojects
        /// appear at the same level as their parents. Project nodes use the "Any" configuration and
        /// platform pairs; if no "Any" key exists, FirstOrDefault gives a pair with null key and
        /// value, and those parts of the subtitle print as empty text.
        /// </summary>
        private void BindProjects(IEnumerable<ProjectWrapper> projects)
        {
            var config = ViewModel.SolutionConfigurations().Where(item => item.Key == "Any").FirstOrDefault();
            var platform = ViewModel.SolutionPlatforms().Where(item => item.Key == "Any").FirstOrDefault();

            foreach (var item in projects)
            {
                try
                {
                    var treeItem = new TreeViewItem
                    {
                        Header = item.DTEProject.Name,
                        Tag = new TreeViewItemInformation
                        {
                            ProjectName = item.DTEProject.Name,
                            ProjectUniqueName = item.DTEProject.UniqueName,
                            Configuration = config,
                            Platform = platform,
                            Title = item.DTEProject.Name,
                            Subtitle = $"{config.Key} Configuration, {platform.Key} Platform"
                        }
                    };

                    // .NET Standard projects get only Debug and Release children, and their own
                    // node is made unselectable; all other projects get the full configuration by
                    // platform grid and stay clickable.
                    if (item.DTEProject.IsDotNetStandard())
                    {
                        BindNewRules(treeItem);
                        MakeItemUnselectable(treeItem);
                    }
                    else
                    {
                        BindRules(treeItem);
                        treeItem.Cursor = Cursors.Hand;
                    }

                    treeItem.Selected += TreeItem_Selected;
                    RootItem.Items.Add(treeItem);
                }
                catch (NotImplementedException) { }

                BindProjects(item.SubProjects);
            }
        }

        /// <summary>
        /// Adds one leaf for each solution configuration whose key is exactly Debug or Release,
        /// each paired with the "Any CPU" platform; if neither key exists, the project node has no
        /// children. Headers show the pair's value, while BindRules shows keys.
        /// </summary>
        private void BindNewRules(TreeViewItem projectTreeItem)
        {
            var treeProjectData = projectTreeItem.Tag as TreeViewItemInformation;
            var configurations = ViewModel.SolutionConfigurations().Where(x => x.Key == "Debug" || x.Key == "Release");
            var anyCpu = ViewModel.SolutionPlatforms().Where(x => x.Key == "Any CPU").FirstOrDefault();

            foreach (var item in configurations)
            {
                var childItem = new TreeViewItem
                {
                    Header = item.Value,
                    Tag = new TreeViewItemInformation
                    {
                        Configuration = item,
                        Platform = anyCpu,
                        ProjectName = treeProjectData.ProjectName,
                        ProjectUniqueName = treeProjectData.ProjectUniqueName,
                        Title = treeProjectData.Title,
                        Subtitle = item.Value + " Configuration"
                    }
                };
                childItem.Selected += TreeItem_Selected;
                childItem.FontStyle = FontStyles.Normal;
                childItem.Cursor = Cursors.Hand;
                projectTreeItem.Items.Add(childItem);
            }
        }

        /// <summary>
        /// Builds two levels: an unselectable header for each configuration except "Any", and under
        /// it a selectable leaf for each platform except "Any". With configurations Any, Debug and
        /// Release and platforms Any, x86 and x64, this gives two headers with two leaves each,
        /// four selectable leaves in all.
        /// </summary>
        private void BindRules(TreeViewItem projectTreeItem)
        {
            var treeProjectData = projectTreeItem.Tag as TreeViewItemInformation;

            foreach (var configuration in ViewModel.SolutionConfigurations())
            {
                if (configuration.Key == "Any")
                    continue;

                var config = new TreeViewItem { Header = configuration.Key };
                MakeItemUnselectable(config);
                projectTreeItem.Items.Add(config);

                foreach (var platform in ViewModel.SolutionPlatforms())
                {
                    if (platform.Key == "Any")
                        continue;

                    var treeViewItemData = new TreeViewItemInformation
                    {
                        Configuration = configuration,
                        Platform = platform,
                        ProjectName = treeProjectData.ProjectName,
                        ProjectUniqueName = treeProjectData.ProjectUniqueName,
                        Title = treeProjectData.Title,
                        Subtitle = $"{configuration.Key}, {platform.Key}"
                    };

                    var childItem = new TreeViewItem
                    {
                        Header = platform.Key,
                        Tag = treeViewItemData
                    };

                    childItem.Selected += TreeItem_Selected;
                    childItem.FontStyle = FontStyles.Normal;
                    childItem.Cursor = Cursors.Hand;
                    config.Items.Add(childItem);
                }
            }
        }

        /// <summary>
        /// Focusable set to false stops the item from taking focus, which keeps clicks and arrow
        /// keys from selecting it; italics and the arrow cursor mark it as inactive.
        /// </summary>
        private void MakeItemUnselectable(TreeViewItem item)
        {
            item.Focusable = false;
            item.FontStyle = FontStyles.Italic;
            item.Cursor = Cursors.Arrow;
        }

        private void TreeItem_Selected(object sender, RoutedEventArgs e)
        {
            // Selected is a routed event, so marking it handled keeps ancestor tree items from
            // also handling this selection.
            e.Handled = true;
            ToggleFileDialog(true);
            SettingsSublabel.Visibility = Visibility.Visible;

            var data = (TreeViewItemInformation)(sender as TreeViewItem).Tag;
            // Settings load again only when the leaf belongs to a different project or solution
            // than the one already loaded; moving between leaves of the same project only changes
            // configuration and platform below.
            if (ViewModel.SelectedItem != data.ProjectUniqueName)
            {
                // The solution node and its leaves carry the solution item text as their unique
                // name, and that is how they are told apart from project leaves.
                if (data.ProjectUniqueName == AutomaticVersions.Resources.SolutionItemText)
                    HandleSolutionItemSelected();
                else
                {
                    ViewModel.LoadProjectSettings(data.ProjectUniqueName, true);
                }
            }

            if (ViewModel.SelectedConfiguration != data.Configuration.Value)
            {
                ViewModel.SelectedConfiguration = data.Configuration.Value;
            }
            ViewModel.SelectedPlatform = data.Platform.Value;

            // Only project leaves adjust the sections; solution leaves keep the layout set when
            // solution settings were loaded.
            if (data.ProjectUniqueName != AutomaticVersions.Resources.SolutionItemText)
            {
                // For projects the view model reports as .NET Core or Standard, the AssemblyInfo
                // file controls are hidden, pack settings are shown, and AssemblyFileVersion is
                // removed from the primary version choices.
                if (ViewModel.isDotNetCoreOrStandard)
                {
                    AssemblyInfoVersionSection.Visibility = Visibility.Collapsed;
                    AssemblyInfoLocationLabel.Visibility = Visibility.Collapsed;
                    AssemblyInfoLocationSelector.Visibility = Visibility.Collapsed;
                    PackUpdateSettingsSection.Visibility = Visibility.Visible;
                    PrimaryVersionTypeSelector.ItemsSource = ViewModel.PrimaryVersionTypes.Where(p => p.EnumItem != PrimaryVersionType.AssemblyFileVersion);
                }
                else
                {
                    AssemblyInfoVersionSection.Visibility = Visibility.Visible;
                    AssemblyInfoLocationLabel.Visibility = Visibility.Visible;
                    AssemblyInfoLocationSelector.Visibility = Visibility.Visible;
                    PackUpdateSettingsSection.Visibility = Visibility.Collapsed;
                    PrimaryVersionTypeSelector.ItemsSource = ViewModel.PrimaryVersionTypes;
                }
                WinAppVersionSettingsSection.Visibility = ViewModel.IsOutputWinExe ? Visibility.Visible : Visibility.Collapsed;
            }
            // The source type lists depend on the level, so they are rebuilt after every
            // selection, even when only the platform changed.
            ResetSourceTypeComboBoxes(data.ProjectUniqueName == AutomaticVersions.Resources.SolutionItemText ? SettingsLevel.SolutionSettings : SettingsLevel.ProjectSettings);
        }

        private void GlobalItem_Selected(object sender, RoutedEventArgs e)
        {
            // Passing false collapses the browse button and widens the path box; only leaves
            // reached through TreeItem_Selected show the button.
            ToggleFileDialog(false);
            LocalLoadGlobalSettings();
        }

        /// <summary>
        /// Returns the form to the global layout, loads the global settings, and then refreshes the
        /// combo boxes, so the boxes are filled from the view model's state after the load.
        /// </summary>
        private void LocalLoadGlobalSettings()
        {
            SettingsSublabel.Visibility = Visibility.Collapsed;
            AssemblyInfoVersionSection.Visibility = Visibility.Visible;
            AssemblyInfoLocationLabel.Visibility = Visibility.Visible;
            AssemblyInfoLocationSelector.Visibility = Visibility.Visible;
            PackUpdateSettingsSection.Visibility = Visibility.Collapsed;
            PrimaryVersionTypeSelector.ItemsSource = ViewModel.PrimaryVersionTypes;
            WinAppVersionSettingsSection.Visibility = Visibility.Collapsed;

            ViewModel.LoadGlobalSettings(true);

            ResetSourceTypeComboBoxes(SettingsLevel.GlobalSettings);
        }

        private void SolutionItem_Selected(object sender, RoutedEventArgs e)
        {
            ToggleFileDialog(false);
            HandleSolutionItemSelected();
        }


        /// <summary>
        /// Runs both when the solution node is clicked and when TreeItem_Selected meets a solution
        /// leaf for a newly selected item, and sets the solution layout before loading.
        /// </summary>
        private void HandleSolutionItemSelected()
        {
            SettingsSublabel.Visibility = Visibility.Visible;
            AssemblyInfoVersionSection.Visibility = Visibility.Visible;
            AssemblyInfoLocationLabel.Visibility = Visibility.Visible;
            AssemblyInfoLocationSelector.Visibility = Visibility.Visible;
            PackUpdateSettingsSection.Visibility = Visibility.Collapsed;
            PrimaryVersionTypeSelector.ItemsSource = ViewModel.PrimaryVersionTypes;
            WinAppVersionSettingsSection.Visibility = Visibility.Collapsed;

            ViewModel.LoadSolutionSettings(true);

            ResetSourceTypeComboBoxes(SettingsLevel.SolutionSettings);
        }

        #endregion

        #region SettingsChangedEvent

        private void AssemblyInfoDialog_Click(object sender, RoutedEventArgs e)
        {
            // Starts the picker in the selected item's folder and accepts any file type; on cancel
            // the stored path stays unchanged.
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = ViewModel.SelectedItemFolder,
                Filter = "All Files (*.*)|*.*"
            };

            if (dialog.ShowDialog(this) == true)
                ViewModel.SelectedSettings.AssemblyInfoFilePath = dialog.FileName;
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(this, AutomaticVersions.Resources.UpgradeSettingsCompletedMessage, AutomaticVersions.Resources.PackageName);
        }

        private void ViewLogs_Click(object sender, RoutedEventArgs e)
        {
            // Show, unlike ShowDialog, leaves the settings window usable; setting Owner keeps the
            // log window above it and closes it together with its owner.
            var logsWindow = new ViewLogsWindow
            {
                Owner = this,
            };
            logsWindow.Show();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Donate_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://links.example/donate"));
        }

        /// <summary>
        /// Clicking a label toggles its target check box. Both casts throw if sender is not a Label
        /// or Target is not a CheckBox, and a null (indeterminate) IsChecked stays null, because
        /// negating a null bool? gives null.
        /// </summary>
        private void Label_MouseClick(object sender, MouseButtonEventArgs e)
        {
            var label = (Label)sender;
            if (label.Target != null)
            {
                var chk = (CheckBox)label.Target;
                chk.IsChecked = !chk.IsChecked;
            }
        }

        private void SeeDocumentationSite(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link with the shell's default handler; marking the event handled stops the
            // Hyperlink from trying to navigate by itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        #endregion

        void ResetSelection() => ViewModel.SelectedSettings = null;

        /// <summary>
        /// With true, the path box takes one column and the browse button shows in the next; with
        /// false, the box spans both columns and the button is collapsed.
        /// </summary>
        void ToggleFileDialog(bool toggle)
        {
            AssemblyInfoPath.SetValue(Grid.ColumnSpanProperty, toggle ? 1 : 2);
            AssemblyInfoDialog.Visibility = toggle ? Visibility.Visible : Visibility.Collapsed;
        }

        #region HelperMethods

        public void LoadGlobalItems()
        {
            // The global node's tag has no configuration, platform or project name, and the
            // constructor selects this node first.
            GlobalItem.Tag = new TreeViewItemInformation
            {
                Title = AutomaticVersions.Resources.GlobalItemText,
                Subtitle = null
            };
            GlobalItem.IsSelected = true;

            var config = ViewModel.SolutionConfigurations().Where(item => item.Key == "Any").FirstOrDefault();
            var platform = ViewModel.SolutionPlatforms().Where(item => item.Key == "Any").FirstOrDefault();

            // The solution node uses the "Any" pairs and the full grid from BindRules. It is added
            // even when HasTrueSolution is false, but stays collapsed then.
            var trueSolutionItem = new TreeViewItem
            {
                Header = AutomaticVersions.Resources.SolutionItemText,
                Tag = new TreeViewItemInformation
                {
                    Title = AutomaticVersions.Resources.SolutionItemText,
                    Subtitle = $"{config.Key} Configuration, {platform.Key} Platform",
                    Configuration = config,
                    Platform = platform,
                    ProjectUniqueName = AutomaticVersions.Resources.SolutionItemText
                }
            };
            trueSolutionItem.Selected += SolutionItem_Selected;
            trueSolutionItem.Visibility = ViewModel.HasTrueSolution ? Visibility.Visible : Visibility.Collapsed;
            trueSolutionItem.Name = "SolutionItem";
            trueSolutionItem.Cursor = Cursors.Hand;
            BindRules(trueSolutionItem);
            RootItem.Items.Add(trueSolutionItem);
        }

        /// <summary>
        /// Expands the root and moves the selection to the global node, so the root never stays as
        /// the selected item.
        /// </summary>
        public void RootItemSelected(object sender, RoutedEventArgs e)
        {
            (sender as TreeViewItem).IsExpanded = true;
            GlobalItem.IsSelected = true;
        }

        /// <summary>
        /// SetSourceTypes runs first so the option lists and selected formats match the level. Each
        /// ItemsSource is set before its SelectedValue, because SelectedValue can only match an
        /// item in the current list.
        /// </summary>
        private void ResetSourceTypeComboBoxes(SettingsLevel settingsLevel)
        {
            ViewModel.SetSourceTypes(settingsLevel);

            AssemblyVersionSource.ItemsSource = ViewModel.AssemblyVersionFormatOptions;
            AssemblyFileVersionSource.ItemsSource = ViewModel.AssmeblyFileVersionFormatOptions;
            AssemblyInfoVersionSource.ItemsSource = ViewModel.AssemblyInfoVersionFormatOptions;
            PackageVersionSource.ItemsSource = ViewModel.PackageVersionFormatOptions;

            AssemblyVersionSource.SelectedValue = ViewModel.SelectedAssemblyVersionFormat.EnumItem;
            AssemblyFileVersionSource.SelectedValue = ViewModel.SelectedAssemblyFileVersionFormat.EnumItem;
            AssemblyInfoVersionSource.SelectedValue = ViewModel.SelectedAssemblyInfoVersionFormat.EnumItem;
            PackageVersionSource.SelectedValue = ViewModel.SelectedPackageVersionFormat.EnumItem;

            SetAssemblyInfoVersionSelectorVisibility();
        }

        private void PackageVersionSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Requires both an added and a removed item. Right after ItemsSource is replaced, the
            // programmatic pick in ResetSourceTypeComboBoxes has no removed item, so the refresh
            // does not write back into the view model, while a user replacing an existing choice
            // does.
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            {
                var selectedSource = e.AddedItems[0] as EnumType<IncrementSettingsSourceType>;
                ViewModel.SelectedPackageVersionFormat = selectedSource;
            }
        }

        private void AssemblyVersionSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            {
                var selectedSource = e.AddedItems[0] as EnumType<IncrementSettingsSourceType>;
                ViewModel.SelectedAssemblyVersionFormat = selectedSource;
            }
        }

        private void AssemblyFileVersionSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            {
                var selectedSource = e.AddedItems[0] as EnumType<IncrementSettingsSourceType>;
                ViewModel.SelectedAssemblyFileVersionFormat = selectedSource;
            }
        }

        /// <summary>
        /// Besides storing the choice, this handler recalculates which AssemblyInfo version
        /// selector is visible, since that depends on the chosen source.
        /// </summary>
        private void AssemblyInfoVersionSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            {
                var selectedSource = e.AddedItems[0] as EnumType<IncrementSettingsSourceType>;
                ViewModel.SelectedAssemblyInfoVersionFormat = selectedSource;

                SetAssemblyInfoVersionSelectorVisibility();
            }
        }

        /// <summary>
        /// Exactly one of the two selectors is visible at a time; Hidden rather than Collapsed
        /// keeps their space in the layout, so swapping them does not move nearby controls.
        /// </summary>
        private void SetAssemblyInfoVersionSelectorVisibility()
        {
            AssemblyInfoSemVersionSelector.Visibility = ViewModel.AssemblyInfoVersionSelectorVisible ? Visibility.Visible : Visibility.Hidden;
            AssemblyInfoMSVersionSelector.Visibility = !ViewModel.AssemblyInfoVersionSelectorVisible ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion
    }

}
