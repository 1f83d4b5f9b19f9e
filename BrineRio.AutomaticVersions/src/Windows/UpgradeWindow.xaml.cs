using System.Windows;
using BrineRio.AutomaticVersions.DataModels;
using BrineRio.AutomaticVersions.ViewModels;
using BrineRio.VisualStudio;

namespace BrineRio.AutomaticVersions.Windows
{
#pragma warning disable CS0618 // The obsolete settings classes exist to carry legacy settings over.
    /// <summary>
    /// Tells of the settings upgrade; confirming it moves the legacy settings of the open solution
    /// and its projects to the current storage.
    /// </summary>
    public partial class UpgradeWindow
    {
        public UpgradeWindow()
        {
            InitializeComponent();
            Message.Text = AutomaticVersions.Resources.UpgradeSettingsMessage;
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            var dte = IdeContext.DTE;
            if (dte != null && dte.Solution != null && dte.Solution.IsOpen)
            {
                UpgradeSettings(new ObsoleteSolutionIncrementSettings(dte.Solution));
                // A project without build-property storage keeps its settings in the .sln, which
                // the solution upgrade above already covers.
                foreach (var project in new SettingsView().Projects)
                {
                    if (project.DTEProject.SupportsBuildPropertyStorage())
                        UpgradeSettings(new ObsoleteProjectIncrementSettings(project.DTEProject));
                }
            }

            MessageBox.Show(this, AutomaticVersions.Resources.UpgradeSettingsCompletedMessage, AutomaticVersions.Resources.PackageName);
            DialogResult = true;
        }

        private static void UpgradeSettings<T>(IObsoleteIncrementSettings<T> legacySettings) where T : IncrementSettings
        {
            legacySettings.Load();
            if (legacySettings.RequiresUpgrade)
            {
                legacySettings.Upgrade().Save();
            }
        }
    }
#pragma warning restore CS0618
}
