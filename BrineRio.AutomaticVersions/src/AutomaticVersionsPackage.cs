/*
 * Hosts a Visual Studio package that increments project version numbers as part of builds and
 * keeps the increment settings inside the solution file. InitializeAsync fetches the automation,
 * solution, build-manager and running-document-table services on the main thread, advises this
 * object as the sink for solution, build and document events, and registers eleven menu commands.
 * Document changes mark the owning ProjectWrapper in _Projects with ShouldBuild. When a project's
 * configuration update begins, the DTEIncrementor created in UpdateSolution_Begin increments that
 * project if it was marked, if the update is forced, or if a build-new-version command started the
 * build. Those commands set _BuildCommandType and _IsNewVersionBuild before starting the build,
 * and UpdateSolution_Done resets both afterwards. Settings move between the solution file's
 * property bags and SettingsManager through ReadSolutionProps and WriteSolutionProps, one key per
 * setting and configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using BrineRio.AutomaticVersions.DataModels;
using BrineRio.AutomaticVersions.Diagnostics;
using BrineRio.AutomaticVersions.Integration;
using BrineRio.AutomaticVersions.Properties;
using BrineRio.AutomaticVersions.Windows;
using Constants = EnvDTE.Constants;
using Globals = BrineRio.AutomaticVersions.Properties.Globals;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using Task = System.Threading.Tasks.Task;

namespace BrineRio.AutomaticVersions
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </para>
    /// <para>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </para>
    /// </remarks>
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideAutoLoad(UIContextGuids80.NoSolution, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideSolutionProps(Strings.SolutionPersistenceKey)]
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [ProvideService(typeof(AutomaticVersionsPackage), IsAsyncQueryable = true)]
    [InstalledProductRegistration("#110", "#112", "3.0.45", IconResourceID = 400)]
    [Guid(Guids.AutomaticVersionsPkgString)]
    public sealed class AutomaticVersionsPackage :
        AsyncPackage,
        IVsPersistSolutionProps,
        IVsPersistSolutionOpts,
        IVsRunningDocTableEvents3,
        IVsSolutionEvents3,
        IVsSolutionLoadEvents,
        IVsUpdateSolutionEvents2,
        IDisposable
    {
        #region Private Fields

        /// <summary>
        /// _IsBuilding is true from UpdateSolution_Begin to UpdateSolution_Done, and while it is
        /// set OnAfterAttributeChangeEx ignores document changes. _IsNewVersionBuild is set by
        /// BuildNewProjectVersion and BuildNewSolutionVersion and cleared in UpdateSolution_Done;
        /// while it is set, UpdateProjectCfg_Begin increments every project it sees, whether or not
        /// the project changed.
        /// </summary>
        private bool _IsBuilding, _IsNewVersionBuild;
        /// <summary>
        /// One ProjectWrapper per project hierarchy, created on first lookup by
        /// FindOrAddByHierarchy, which every handler here uses for lookups. Entries leave through
        /// OnBeforeUnloadProject and OnBeforeCloseProject, and the whole collection is emptied in
        /// OnAfterCloseSolution and disposed in Dispose.
        /// </summary>
        private ProjectWrapperCollection _Projects = new ProjectWrapperCollection(null);

        /// <summary>
        /// Cookies returned by the three Advise calls in WireUpAllEventHandlers; Dispose(bool)
        /// hands them back to the matching Unadvise calls, so they must stay unchanged while the
        /// package is sited.
        /// </summary>
        private uint
            _BuildEventsCookie,
            _DocumentEventsCookie,
            _SolutionEventsCookie;

        /// <summary>
        /// Shell services fetched once in InitializeAsync with 'as' casts, so each is null when the
        /// service is missing; Logger.Assert reports that case but initialization carries on.
        /// </summary>
        private DTE2 _ApplicationObject;
        private IVsSolution _SolutionObject;
        private IVsSolutionBuildManager2 _SolutionBuildManager;
        private IVsRunningDocumentTable _DocumentTable;
        /// <summary>
        /// Replaced by a new DTEIncrementor at the start of every solution build;
        /// UpdateProjectCfg_Begin calls it, so UpdateSolution_Begin must have run before any
        /// project update reaches that call.
        /// </summary>
        private DTEIncrementor _Incrementor;
        /// <summary>
        /// Set by BuildNewProjectVersion to each selected project in turn, so after its loop it
        /// holds the last one; UpdateSolution_Done sets it back to null.
        /// </summary>
        private Project _NewVersionTarget;
        /// <summary>
        /// Created lazily by InitializeTraceListeners and attached to Logger.Listeners; QueryClose
        /// detaches and disposes whichever of them exist.
        /// </summary>
        private TaskListTraceListener _TaskListTraceListener;
        private StatusBarTraceListener _StatusBarTraceListener;
        private BuildOutputTraceListener _BuildOutputTraceListener;
        private GeneralOutputTraceListener _GeneralOutputTraceListener;
        /// <summary>
        /// Session guard for ShowUpgradeWindow: the upgrade window appears at most once per package
        /// instance, in addition to the persisted UpgradeMessageEnabled setting.
        /// </summary>
        private bool _ShowUpgradeMessage = true;
        /// <summary>
        /// Which version part a command asked to bump; null for the plain build-new-version
        /// commands and for ordinary builds. The Major, Minor, Build and Revision handlers set it
        /// before delegating, UpdateProjectCfg_Begin passes it to IncrementVersion, and
        /// UpdateSolution_Done clears it.
        /// </summary>
        private BuildCommandType? _BuildCommandType;

        #endregion // Private Fields

        #region Public Constructors

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public AutomaticVersionsPackage()
        {
            // Both handlers are attached in the constructor, before the package is sited, so
            // failures and assembly lookups during initialization already go through them.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // Runs the settings migration once per new settings version: the stored values are
            // upgraded and reloaded, then RequiresUpgrade is cleared and saved so the next start
            // skips this block.
            if (Globals.Default.RequiresUpgrade)
            {
                Globals.Default.Upgrade();
                Globals.Default.Reload();
                Globals.Default.RequiresUpgrade = false;
                Globals.Default.Save();
            }
        }

        /// <summary>
        /// Answers assembly lookups the runtime could not satisfy, but only for this assembly's own
        /// simple name: if StringVersion.IsCompatible accepts the requested version, the already
        /// loaded assembly is returned. Any other name, or a version it rejects, yields null, which
        /// leaves the lookup to other handlers or lets it fail.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            AssemblyName thisAssemblyName = thisAssembly.GetName();
            AssemblyName requestedAssemblyName = new AssemblyName(args.Name);

            if (thisAssemblyName.Name == requestedAssemblyName.Name)
            {
                StringVersion thisAssemblyVersion = new StringVersion(thisAssemblyName.Version.ToString());
                // A request that names no version is compared with this assembly's own version
                // instead.
                StringVersion requestedAssemblyVersion = new StringVersion((requestedAssemblyName.Version ?? thisAssemblyName.Version).ToString());

                if (thisAssemblyVersion.IsCompatible(requestedAssemblyVersion))
                {
                    return thisAssembly;
                }
            }

            return null;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; a thrown value that is not an Exception reaches
            // Logger.Error as null.
            Logger.Error(e.ExceptionObject as Exception);
        }

        #endregion // Public Constructors

        #region Overridden Members
        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override async Task InitializeAsync(
            CancellationToken cancellationToken,
            IProgress<ServiceProgressData> progress)
        {
            Logger.Log("Initializing...");
            await base.InitializeAsync(cancellationToken, progress); // When initialized asynchronously, the current thread may be a background thread at this point.
            Logger.Log("Initialized.");

            // The shell services below are single-threaded, so they are queried and advised on
            // the main thread.
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            // GetGlobalService returns an object; the cast to DTE2 gives null rather than throwing
            // if the returned object does not implement it.
            _ApplicationObject = GetGlobalService(typeof(DTE)) as DTE2;
            Logger.Assert(_ApplicationObject != null, "Unable to load automation model.");

            _SolutionObject = GetGlobalService(typeof(SVsSolution)) as IVsSolution;
            Logger.Assert(_SolutionObject != null, "Unable to load solution service.");

            _SolutionBuildManager = GetGlobalService(typeof(SVsSolutionBuildManager)) as IVsSolutionBuildManager2;
            Logger.Assert(_SolutionBuildManager != null, "Unable to load build service.");

            _DocumentTable = GetGlobalService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;
            Logger.Assert(_DocumentTable != null, "Unable to load document service.");

            // The order matters: WireUpAllEventHandlers dereferences the services assigned above
            // and events can arrive as soon as it returns, while the menu handlers use
            // _ApplicationObject whenever they run.
            await WireUpAllEventHandlers();
            await LoadMenuButtons(cancellationToken);
        }

        /// <summary>
        /// Passes this package as the sink for all three event sources, since it implements
        /// IVsSolutionEvents3, IVsUpdateSolutionEvents2 and IVsRunningDocTableEvents3 itself.
        /// </summary>
        private async Task WireUpAllEventHandlers()
        {
            // Wire up Solution events.
            _SolutionObject.AdviseSolutionEvents(this, out _SolutionEventsCookie);
            _SolutionBuildManager.AdviseUpdateSolutionEvents(this, out _BuildEventsCookie);
            _DocumentTable.AdviseRunningDocTableEvents(this, out _DocumentEventsCookie);
            Logger.Log("Event handlers registered.");
        }

        private async Task LoadMenuButtons(CancellationToken cancellationToken)
        {
            // The service comes back as object; only an OleMenuCommandService is used, and when
            // that cast fails no commands are registered.
            IMenuCommandService mcsAsync = (await GetServiceAsync(typeof(IMenuCommandService))) as IMenuCommandService;
            OleMenuCommandService mcs = mcsAsync as OleMenuCommandService;
            if (mcs != null)
            {
                // Create the command for the menu item.
                CommandID projectCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewProjectVersion);
                // Each CommandID pairs the shared command-set GUID with one Commands value, and
                // each MenuCommand routes its invocation to a handler below. The Major, Minor,
                // Build and Revision variants only set _BuildCommandType and then delegate to the
                // plain handler.
                MenuCommand buildNewProjectItem = new MenuCommand(BuildNewProjectVersion, projectCommandID);
                CommandID projectMajorCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewProjectMajorVersion);
                MenuCommand buildNewProjectMajorItem = new MenuCommand(BuildNewProjectMajorVersion, projectMajorCommandID);
                CommandID projectMinorCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewProjectMinorVersion);
                MenuCommand buildNewProjectMinorItem = new MenuCommand(BuildNewProjectMinorVersion, projectMinorCommandID);
                CommandID projectBuildCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewProjectBuildVersion);
                MenuCommand buildNewProjectBuildItem = new MenuCommand(BuildNewProjectBuildVersion, projectBuildCommandID);
                CommandID projectRevisionCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewProjectRevisionVersion);
                MenuCommand buildNewProjectRevisionItem = new MenuCommand(BuildNewProjectRevisionVersion, projectRevisionCommandID);

                // Same pattern for the solution-wide commands, which build the whole solution
                // instead of the selected projects.
                CommandID solutionCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewSolutionVersion);
                MenuCommand buildNewSolutionItem = new MenuCommand(BuildNewSolutionVersion, solutionCommandID);
                CommandID solutionMajorCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewSolutionMajorVersion);
                MenuCommand buildNewSolutionMajorItem = new MenuCommand(BuildNewSolutionMajorVersion, solutionMajorCommandID);
                CommandID solutionMinorCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewSolutionMinorVersion);
                MenuCommand buildNewSolutionMinorItem = new MenuCommand(BuildNewSolutionMinorVersion, solutionMinorCommandID);
                CommandID solutionBuildCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewSolutionBuildVersion);
                MenuCommand buildNewSolutionBuildItem = new MenuCommand(BuildNewSolutionBuildVersion, solutionBuildCommandID);
                CommandID solutionRevisionCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewSolutionRevisionVersion);
                MenuCommand buildNewSolutionRevisionItem = new MenuCommand(BuildNewSolutionRevisionVersion, solutionRevisionCommandID);

                // Opens the settings window, preceded by the one-time upgrade notice.
                CommandID toolWindowCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precVersionSettings);
                MenuCommand menuToolWin = new MenuCommand(ShowSettingsWindow, toolWindowCommandID);

                // Registering the commands with the command service needs the main thread, which
                // InitializeAsync has already switched to.
                await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
                // A command becomes active only after AddCommand; its ID must match an entry in
                // the compiled command table named in ProvideMenuResource for the menu item to
                // appear.
                mcs.AddCommand(buildNewProjectItem);
                mcs.AddCommand(buildNewProjectMajorItem);
                mcs.AddCommand(buildNewProjectMinorItem);
                mcs.AddCommand(buildNewProjectBuildItem);
                mcs.AddCommand(buildNewProjectRevisionItem);

                mcs.AddCommand(buildNewSolutionItem);
                mcs.AddCommand(buildNewSolutionMajorItem);
                mcs.AddCommand(buildNewSolutionMinorItem);
                mcs.AddCommand(buildNewSolutionBuildItem);
                mcs.AddCommand(buildNewSolutionRevisionItem);

                mcs.AddCommand(menuToolWin);
                Logger.Log("Menu commands created.");
            }
        }

        /// <summary>
        /// Lazily yields every project hierarchy in the solution. Because this is an iterator,
        /// GetProjectEnum is called only when enumeration starts, on whatever thread does the
        /// iterating.
        /// </summary>
        private IEnumerable<IVsHierarchy> GetVsProjects()
        {
            // An empty GUID together with EPF_ALLPROJECTS applies no project-type filter.
            var rguidEnumOnlyThisType = Guid.Empty;
            IEnumHierarchies ppenum;
            _SolutionObject.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_ALLPROJECTS, ref rguidEnumOnlyThisType, out ppenum);
            var rgelt = new IVsHierarchy[1];
            uint pceltFetched = 0;
            ppenum.Reset();

            // Fetches one hierarchy at a time into the one-element buffer; the loop ends on the
            // first call that does not return S_OK or fetches nothing.
            while (ppenum.Next(1, rgelt, out pceltFetched) == VSConstants.S_OK && pceltFetched == 1)
            {
                yield return rgelt[0];
            }
        }

        /// <summary>
        /// Asks the solution service whether loading has fully completed.
        /// </summary>
        private async Task<bool> IsSolutionLoadedAsync()
        {
            await JoinableTaskFactory.SwitchToMainThreadAsync(); // Note that queries for solution service may require the main thread
            IVsSolution solService = (await GetServiceAsync(typeof(SVsSolution))) as IVsSolution;
            var value = solService.GetProperty((int)__VSPROPID4.VSPROPID_IsSolutionFullyLoaded, out object isSolutionFullyLoaded);
            // True only when GetProperty succeeds and the value is a boxed true; a failed call, a
            // null or a non-bool value all give false.
            return ErrorHandler.Succeeded(value) && isSolutionFullyLoaded is bool && (bool)isSolutionFullyLoaded;
        }

        #endregion Package Members

        /// <summary>
        /// Runs when the shell asks whether the package may close. Menu commands are removed, then
        /// each trace listener that was created is detached from Logger.Listeners before it is
        /// disposed, so later log calls do not reach a disposed listener; the answer itself comes
        /// from the base implementation.
        /// </summary>
        protected override int QueryClose(out bool canClose)
        {
            IMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as IMenuCommandService;
            if (mcs != null)
            {
                // RemoveCommand receives newly built MenuCommand objects carrying the same IDs and
                // handlers used at registration.
                CommandID projectCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewProjectVersion);
                MenuCommand buildNewProjectItem = new MenuCommand(BuildNewProjectVersion, projectCommandID);
                mcs.RemoveCommand(buildNewProjectItem);

                CommandID solutionCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precBuildNewSolutionVersion);
                MenuCommand buildNewSolutionItem = new MenuCommand(BuildNewSolutionVersion, solutionCommandID);
                mcs.RemoveCommand(buildNewSolutionItem);

                CommandID toolWindowCommandID = new CommandID(Guids.AutomaticVersionsCmdSet, (int)Commands.precVersionSettings);
                MenuCommand menuToolWin = new MenuCommand(ShowSettingsWindow, toolWindowCommandID);
                mcs.RemoveCommand(menuToolWin);

                Logger.Log("Menu commands removed.");
            }

            if (_TaskListTraceListener != null)
            {
                Logger.Listeners.Remove(_TaskListTraceListener);
                _TaskListTraceListener.Dispose();
            }

            if (_StatusBarTraceListener != null)
            {
                Logger.Listeners.Remove(_StatusBarTraceListener);
                _StatusBarTraceListener.Dispose();
            }

            // The build-output and general-output listeners are created together in
            // InitializeTraceListeners, so one null check covers both.
            if (_BuildOutputTraceListener != null)
            {
                Logger.Listeners.Remove(_BuildOutputTraceListener);
                Logger.Listeners.Remove(_GeneralOutputTraceListener);
                _BuildOutputTraceListener.Dispose();
                _GeneralOutputTraceListener.Dispose();
            }

            return base.QueryClose(out canClose);
        }
        
        #endregion // Overridden Members

        #region Event Callbacks

        /// <summary>
        /// ShowUpgradeWindow may open a modal notice first; the settings window opens modally after
        /// it closes.
        /// </summary>
        private void ShowSettingsWindow(object sender, EventArgs e)
        {
            ShowUpgradeWindow();
            new SettingsWindow().ShowModal();
        }

        /// <summary>
        /// Builds the projects selected in Solution Explorer as a new version. Trace listeners are
        /// ensured first so the entry message is captured, and _IsNewVersionBuild is set before any
        /// build starts so UpdateProjectCfg_Begin increments each project regardless of its change
        /// flag.
        /// </summary>
        private void BuildNewProjectVersion(object sender, EventArgs e)
        {
            InitializeTraceListeners();
            Logger.Log("[EnterCommand] Build New Project Version.");
            _IsNewVersionBuild = true;

            // ActiveSolutionProjects returns the selection as an object; when it is not an Array,
            // no project build is started.
            if (_ApplicationObject.ActiveSolutionProjects is Array projectArray)
            {
                SolutionBuild2 solutionBuild = (SolutionBuild2)_ApplicationObject.Solution.SolutionBuild;

                for (int index = 0; index < projectArray.Length; index++)
                {
                    _NewVersionTarget = projectArray.GetValue(index) as Project;
                    Logger.Log("Building '{0}'.", _NewVersionTarget.UniqueName);
                    // Each project is built in the active solution configuration with
                    // WaitForBuildToFinish false, so the call returns before the build completes
                    // and the loop moves on at once.
                    solutionBuild.BuildProject(solutionBuild.ActiveConfiguration.Name, _NewVersionTarget.UniqueName, false);
                }
            }

            Logger.Log("[ExitCommand] Build New Project Version.");
        }

        private void BuildNewProjectMajorVersion(object sender, EventArgs e)
        {
            // Records a Major bump, then runs the common project path, which builds the selection
            // with _IsNewVersionBuild set.
            _BuildCommandType = BuildCommandType.ProjectMajorVersion;
            BuildNewProjectVersion(sender, e);
        }

        private void BuildNewProjectMinorVersion(object sender, EventArgs e)
        {
            // Records a Minor bump before the common project path.
            _BuildCommandType = BuildCommandType.ProjectMinorVersion;
            BuildNewProjectVersion(sender, e);
        }

        private void BuildNewProjectBuildVersion(object sender, EventArgs e)
        {
            // Records a Build-part bump before the common project path.
            _BuildCommandType = BuildCommandType.ProjectBuildVersion;
            BuildNewProjectVersion(sender, e);
        }

        private void BuildNewProjectRevisionVersion(object sender, EventArgs e)
        {
            // Records a Revision bump before the common project path.
            _BuildCommandType = BuildCommandType.ProjectRevisionVersion;
            BuildNewProjectVersion(sender, e);
        }

        /// <summary>
        /// Starts a build of the whole solution with _IsNewVersionBuild set, so every project
        /// updated in that build is incremented. Build runs with its default WaitForBuildToFinish
        /// of false, so the exit message is logged while the build is still running.
        /// </summary>
        private void BuildNewSolutionVersion(object sender, EventArgs e)
        {
            InitializeTraceListeners();
            Logger.Log("[EnterCommand] Build New Solution Version.");
            _IsNewVersionBuild = true;

            SolutionBuild sb = _ApplicationObject.Solution.SolutionBuild;
            sb.Build();

            Logger.Log("[ExitCommand] Build New Solution Version.");
        }

        private void BuildNewSolutionMajorVersion(object sender, EventArgs e)
        {
            // Records a Major bump, then builds the whole solution through the common solution
            // path.
            _BuildCommandType = BuildCommandType.SolutionMajorVersion;
            BuildNewSolutionVersion(sender, e);
        }

        private void BuildNewSolutionMinorVersion(object sender, EventArgs e)
        {
            // Records a Minor bump before the common solution path.
            _BuildCommandType = BuildCommandType.SolutionMinorVersion;
            BuildNewSolutionVersion(sender, e);
        }

        private void BuildNewSolutionBuildVersion(object sender, EventArgs e)
        {
            // Records a Build-part bump before the common solution path.
            _BuildCommandType = BuildCommandType.SolutionBuildVersion;
            BuildNewSolutionVersion(sender, e);
        }

        private void BuildNewSolutionRevisionVersion(object sender, EventArgs e)
        {
            // Records a Revision bump before the common solution path.
            _BuildCommandType = BuildCommandType.SolutionRevisionVersion;
            BuildNewSolutionVersion(sender, e);
        }

        private void ShowUpgradeWindow()
        {
            // Shows the notice only when the persisted setting allows it and it has not yet been
            // shown in this session; the session flag is cleared before the window opens.
            if (Globals.Default.UpgradeMessageEnabled && _ShowUpgradeMessage)
            {
                _ShowUpgradeMessage = false;
                UpgradeWindow upgradeWindow = new UpgradeWindow();
                upgradeWindow.ShowModal();

                // DialogResult is a nullable bool; only an explicit true turns the message off for
                // good. Closing the window without confirming gives null, so !(null == true) is
                // true and the message stays enabled for later sessions.
                Globals.Default.UpgradeMessageEnabled = !(upgradeWindow.DialogResult == true);
                Globals.Default.Save();
            }
        }

        #endregion // Event Callbacks
        #region IVsPersistSolutionProps

        int IVsPersistSolutionProps.ReadSolutionProps(IVsHierarchy pHierarchy, string pszProjectName, string pszProjectMk, string pszKey, int fPreLoad, IPropertyBag pPropBag)
        {
            // Only sections stored under SolutionPersistenceKey are read. Any exception while
            // reading is swallowed and S_OK is still returned, so solution loading continues.
            if (Strings.SolutionPersistenceKey.CompareTo(pszKey) == 0)
            {
                try
                {
                    Guid? projectID = pHierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid);

                    // A null hierarchy means the solution-level section; otherwise the section
                    // belongs to that project.
                    if (pHierarchy == null)
                    {
                        // Solution-level settings: first the base entry with no configuration or
                        // platform, then one entry per solution configuration, each read from its
                        // own suffixed keys. They are stored under a null project ID with true as
                        // the third argument, the same value WriteSolutionProps passes after
                        // saving.
                        SolutionIncrementSettings ssps = ReadSolutionSettings(null, null, pPropBag);
                        SettingsManager.Set(null, ssps, true);

                        foreach (SolutionConfiguration2 configuration in _ApplicationObject.Solution.SolutionBuild.SolutionConfigurations)
                        {
                            SolutionIncrementSettings csps = ReadSolutionSettings(configuration.Name, configuration.PlatformName, pPropBag);
                            SettingsManager.Set(null, csps, true);
                        }
                    }
                    else
                    {
                        // Project-level settings follow the same base-then-per-configuration
                        // pattern over the solution configurations, stored under the project's ID
                        // GUID.
                        Project project = pHierarchy.GetProject();

                        ProjectIncrementSettings pps = ReadProjectSettings(null, null, project, pPropBag);
                        SettingsManager.Set(projectID, pps, true);

                        foreach (SolutionConfiguration2 configuration in _ApplicationObject.Solution.SolutionBuild.SolutionConfigurations)
                        {
                            ProjectIncrementSettings cps = ReadProjectSettings(configuration.Name, configuration.PlatformName, project, pPropBag);
                            SettingsManager.Set(projectID, cps, true);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Builds a solution settings object for one configuration and platform, both null for the
        /// base entry, and fills it from the bag.
        /// </summary>
        private SolutionIncrementSettings ReadSolutionSettings(string configuration, string platform, IPropertyBag properties)
        {
            SolutionIncrementSettings settings = new SolutionIncrementSettings(configuration, platform);
            ReadPropertyValues(properties, settings);
            return settings;
        }

        /// <summary>
        /// Same as ReadSolutionSettings, but the settings object is tied to the given project.
        /// </summary>
        private ProjectIncrementSettings ReadProjectSettings(string configuration, string platform, Project project, IPropertyBag properties)
        {
            ProjectIncrementSettings settings = new ProjectIncrementSettings(project, configuration, platform);
            ReadPropertyValues(properties, settings);
            return settings;
        }

        /// <summary>
        /// Every key is a resource name followed by a configuration suffix, so base and
        /// per-configuration values share one property bag. When the resolved configuration is null
        /// or whitespace the suffix is null, which string concatenation treats as empty, leaving
        /// the bare name; a configuration resolving to, say, Release gives the name plus
        /// ".Release".
        /// </summary>
        private void ReadPropertyValues(IPropertyBag properties, IncrementSettings settings)
        {
            string configuration = settings.Configuration.ResolveConfiguration(settings.Platform);
            string configurationSuffix = !string.IsNullOrWhiteSpace(configuration) ? "." + configuration : null;

            settings.AssemblyInfoFilePath = properties.GetPropertyValue(Resources.AssemblyInfoFilePathVariable + configurationSuffix);
            // Missing keys fall back to the defaults given in each call: logs on, advanced view
            // collapsed, AssemblyVersion as primary type. WritePropertyValues omits
            // PrimaryVersionType and AdvancedSettingsExpanded when they hold these same defaults,
            // so an omitted key reads back as the value that was left out.
            settings.ShouldCreateLogs = properties.GetPropertyValueOrDefault(Resources.ShouldCreateLogs + configurationSuffix, true);
            settings.AdvancedSettingsExpanded = properties.GetPropertyValueOrDefault(Resources.AdvancedSettingsExpanded + configurationSuffix, false);
            settings.PrimaryVersionType = properties.GetPropertyValueOrDefault(Resources.PrimaryVersionTypeVariable + configurationSuffix, PrimaryVersionType.AssemblyVersion);

            // All three update flags default to off when their keys are absent.
            settings.UpdateAssemblyVersion = properties.GetPropertyValueOrDefault(Resources.UpdateAssemblyVersionVariable + configurationSuffix, false);
            settings.UpdateAssemblyFileVersion = properties.GetPropertyValueOrDefault(Resources.UpdateAssemblyFileVersionVariable + configurationSuffix, false);
            settings.UpdateAssemblyInfoVersion = properties.GetPropertyValueOrDefault(Resources.UpdateAssemblyInfoVersionVariable + configurationSuffix, false);

            // The three version settings are parsed from raw strings; WritePropertyValues writes
            // each one only when its update condition holds, so the key may be absent when it is
            // parsed here.
            settings.AssemblyVersionSettings = VersionSettings.Parse(properties.GetPropertyValue(Resources.AssemblyVersionSettingsVariable + configurationSuffix));
            settings.AssemblyFileVersionSettings = VersionSettings.Parse(properties.GetPropertyValue(Resources.AssemblyFileVersionSettingsVariable + configurationSuffix));
            settings.AssemblyInfoVersionSettings = VersionSettings.Parse(properties.GetPropertyValue(Resources.AssemblyInfoVersionSettingsVariable + configurationSuffix));

            // The package version flag defaults to off; its settings are parsed the same way as
            // the version settings above.
            settings.UpdatePackageVersion = properties.GetPropertyValueOrDefault(Resources.UpdatePackageVersion + configurationSuffix, false);
            settings.PackageVersionSettings = SemVerIncrementSettings.Parse(properties.GetPropertyValue(Resources.PackageVersionSettings + configurationSuffix));

            settings.AssemblyInfoVersionSemVerSettings = SemVerIncrementSettings.Parse(properties.GetPropertyValue(Resources.AssemblyInfoVersionSemVerSettings + configurationSuffix));
            // The AssemblyInfo version kind and the inheritance source fall back to
            // SettingsVersion and None when absent.
            settings.AssemblyInfoVersionType = properties.GetPropertyValueOrDefault(Resources.AssemblyInfoVersionTypeVariable + configurationSuffix, VersionType.SettingsVersion);

            settings.InheritWinAppVersionFrom = properties.GetPropertyValueOrDefault(Resources.InheritWinAppVersionFromVariable + configurationSuffix, WindowsApplicationVersionType.None);
        }

        int IVsPersistSolutionProps.QuerySaveSolutionProps(IVsHierarchy pHierarchy, VSQUERYSAVESLNPROPS[] pqsspSave)
        {
            // Tells the shell whether this hierarchy's settings need saving; reporting
            // QSP_HasDirtyProps leads the shell to call SaveSolutionProps and then
            // WriteSolutionProps for it.
            if (SettingsManager.HasModifications(pHierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid)))
            {
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasDirtyProps;
            }
            else
            {
                pqsspSave[0] = VSQUERYSAVESLNPROPS.QSP_HasNoDirtyProps;
            }

            return VSConstants.S_OK;
        }

        int IVsPersistSolutionProps.SaveSolutionProps(IVsHierarchy pHierarchy, IVsSolutionPersistence pPersistence)
        {
            // Registers one section under SolutionPersistenceKey for this hierarchy; 0 for
            // fPreLoad marks it as a section not needed before projects load, and the shell then
            // calls WriteSolutionProps with a property bag for it.
            pPersistence.SavePackageSolutionProps(0, pHierarchy, this, Strings.SolutionPersistenceKey);
            return VSConstants.S_OK;
        }

        int IVsPersistSolutionProps.WriteSolutionProps(IVsHierarchy pHierarchy, string pszKey, IPropertyBag pPropBag)
        {
            // Writes only when SettingsManager reports changes for this hierarchy's project ID.
            // Each stored settings object, base and per configuration, goes into the same bag
            // under its own suffixed keys.
            if (Strings.SolutionPersistenceKey.CompareTo(pszKey) == 0)
            {
                Guid? projectID = pHierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid);

                if (SettingsManager.HasModifications(projectID))
                {
                    // Solution settings, and the project settings kept here for projects without
                    // build-property storage, are written into this section.
                    foreach (var saveProperty in SettingsManager.Get(projectID))
                    {
                        WritePropertyValues(pPropBag, saveProperty);

                        SettingsManager.Set(projectID, saveProperty, true); // Don't mark dirty since we already saved changes.
                        Logger.Log("Saved solution settings. Value '{0}'.", saveProperty.ToTraceString());
                    }
                }
            }

            return VSConstants.S_OK;
        }

        private void WritePropertyValues(IPropertyBag properties, IncrementSettings settings)
        {
            // Settings whose HasValue is false write nothing. Values are written as strings from
            // ToString; the boolean flags and enum kinds without a default shortcut are written
            // whenever HasValue holds, while PrimaryVersionType and AdvancedSettingsExpanded are
            // written only when they differ from the defaults ReadPropertyValues uses.
            if (settings.HasValue)
            {
                // Same suffix rule as ReadPropertyValues, so written keys match the ones read
                // back.
                string configuration = settings.Configuration.ResolveConfiguration(settings.Platform);
                string configurationSuffix = !string.IsNullOrWhiteSpace(configuration) ? "." + configuration : null;

                // A null, empty or whitespace path writes no key at all.
                if (!string.IsNullOrWhiteSpace(settings.AssemblyInfoFilePath))
                {
                    object saveValue = settings.AssemblyInfoFilePath;
                    properties.Write(Resources.AssemblyInfoFilePathVariable + configurationSuffix, ref saveValue);
                }

                // AssemblyVersion is the read default, so it is left out of the bag.
                if (settings.PrimaryVersionType != PrimaryVersionType.AssemblyVersion)
                {
                    object saveValue = settings.PrimaryVersionType.ToString();
                    properties.Write(Resources.PrimaryVersionTypeVariable + configurationSuffix, ref saveValue);
                }

                {
                    object saveValue = settings.UpdateAssemblyVersion.ToString();
                    properties.Write(Resources.UpdateAssemblyVersionVariable + configurationSuffix, ref saveValue);
                }

                {
                    object saveValue = settings.UpdateAssemblyFileVersion.ToString();
                    properties.Write(Resources.UpdateAssemblyFileVersionVariable + configurationSuffix, ref saveValue);
                }

                {
                    object saveValue = settings.UpdateAssemblyInfoVersion.ToString();
                    properties.Write(Resources.UpdateAssemblyInfoVersionVariable + configurationSuffix, ref saveValue);
                }

                {
                    object saveValue = settings.ShouldCreateLogs.ToString();
                    properties.Write(Resources.ShouldCreateLogs + configurationSuffix, ref saveValue);
                }

                // Only true is written; false is the default on read.
                if (settings.AdvancedSettingsExpanded)
                {
                    object saveValue = settings.AdvancedSettingsExpanded.ToString();
                    properties.Write(Resources.AdvancedSettingsExpanded + configurationSuffix, ref saveValue);
                }

                // Each version settings string is written only when its update flag is on.
                if (settings.UpdateAssemblyVersion)
                {
                    object saveValue = settings.AssemblyVersionSettings.ToString();
                    properties.Write(Resources.AssemblyVersionSettingsVariable + configurationSuffix, ref saveValue);
                }

                if (settings.UpdateAssemblyFileVersion)
                {
                    object saveValue = settings.AssemblyFileVersionSettings.ToString();
                    properties.Write(Resources.AssemblyFileVersionSettingsVariable + configurationSuffix, ref saveValue);
                }

                // The AssemblyInfo version settings depend on UpdateAssemblyinfoMSVersion() rather
                // than on UpdateAssemblyInfoVersion alone, and the SemVer settings further down on
                // UpdateAssemblyinfoSemVer().
                if (settings.UpdateAssemblyinfoMSVersion())
                {
                    object saveValue = settings.AssemblyInfoVersionSettings.ToString();
                    properties.Write(Resources.AssemblyInfoVersionSettingsVariable + configurationSuffix, ref saveValue);
                }

                {
                    object saveValue = settings.UpdatePackageVersion.ToString();
                    properties.Write(Resources.UpdatePackageVersion + configurationSuffix, ref saveValue);
                }

                // The package version settings are written only when package updating is turned
                // on.
                if (settings.UpdatePackageVersion)
                {
                    object saveValue = settings.PackageVersionSettings.ToString();
                    properties.Write(Resources.PackageVersionSettings + configurationSuffix, ref saveValue);
                }

                if (settings.UpdateAssemblyinfoSemVer())
                {
                    object saveValue = settings.AssemblyInfoVersionSemVerSettings.ToString();
                    properties.Write(Resources.AssemblyInfoVersionSemVerSettings + configurationSuffix, ref saveValue);
                }

                {
                    // Both enum kinds are written as their names from ToString.
                    object saveValue = settings.AssemblyInfoVersionType.ToString();
                    properties.Write(Resources.AssemblyInfoVersionTypeVariable + configurationSuffix, ref saveValue);
                }

                {
                    object saveValue = settings.InheritWinAppVersionFrom.ToString();
                    properties.Write(Resources.InheritWinAppVersionFromVariable + configurationSuffix, ref saveValue);
                }
            }
        }

        int IVsPersistSolutionProps.OnProjectLoadFailure(IVsHierarchy pStubHierarchy, string pszProjectName, string pszProjectMk, string pszKey)
        {
            // Nothing is recovered for a project that fails to load; S_OK lets loading proceed.
            return VSConstants.S_OK;
        }

        #endregion // IVsPersistSolutionProps
        #region IVsPersistSolutionOpts

        /// <summary>
        /// The per-user options stream is not used: loading, reading, saving and writing user
        /// options all return S_OK without touching it, so every setting lives in the solution file
        /// sections above.
        /// </summary>
        public int LoadUserOptions(IVsSolutionPersistence pPersistence, uint grfLoadOpts)
        {
            return VSConstants.S_OK;
        }

        public int ReadUserOptions(Microsoft.VisualStudio.OLE.Interop.IStream pOptionsStream, string pszKey)
        {
            return VSConstants.S_OK;
        }

        public int SaveUserOptions(IVsSolutionPersistence pPersistence)
        {
            return VSConstants.S_OK;
        }

        public int WriteUserOptions(Microsoft.VisualStudio.OLE.Interop.IStream pOptionsStream, string pszKey)
        {
            return VSConstants.S_OK;
        }

        #endregion // IVsPersistSolutionOpts
        #region IVsRunningDocTableEvents3

        public int OnBeforeSave(uint docCookie)
        {
            // Of the running-document-table callbacks only OnAfterAttributeChangeEx does any work;
            // the others return S_OK.
            return VSConstants.S_OK;
        }

        public int OnAfterSave(uint docCookie)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterAttributeChange(uint docCookie, uint grfAttribs)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterAttributeChangeEx(uint docCookie, uint grfAttribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            // Marks the project that owns a changed document so its next build increments it;
            // changes arriving while _IsBuilding is set are ignored.
            if (!_IsBuilding)
            {
                // Each checked flag is a single bit, so HasFlag is true when that bit appears
                // among the changed attributes: the dirty state changed, the document was renamed,
                // or it was reloaded.
                __VSRDTATTRIB flags = (__VSRDTATTRIB)grfAttribs;

                // Check if grfAttribs is one of the following change flags.
                if (flags.HasFlag(__VSRDTATTRIB.RDTA_DocDataIsDirty) ||
                    flags.HasFlag(__VSRDTATTRIB.RDTA_MkDocument) ||
                    flags.HasFlag(__VSRDTATTRIB.RDTA_DocDataReloaded)
                   )
                {
                    ProjectWrapper projWrapper;

                    // The new hierarchy is given when the document moved; otherwise the owning
                    // hierarchy is read from the table by cookie and all other outputs are
                    // discarded.
                    if (pHierNew != null)
                    {
                        projWrapper = _Projects.FindOrAddByHierarchy(pHierNew);
                    }
                    else
                    {
                        _DocumentTable.GetDocumentInfo(docCookie, out uint _, out uint _, out uint _, out string pszMkDocument, out IVsHierarchy ppHier, out uint _, out IntPtr _);
                        projWrapper = _Projects.FindOrAddByHierarchy(ppHier);
                    }

                    // FindOrAddByHierarchy can return null, and such documents are ignored.
                    // Example: editing a file in project A sets A.ShouldBuild, and A's next
                    // ordinary build then increments its version.
                    if (projWrapper != null)
                    {
                        projWrapper.ShouldBuild = true;
                        Logger.Log("Change detected in '{0}'.", projWrapper.DTEProject.UniqueName);
                    }
                }
            }

            return VSConstants.S_OK;
        }

        public int OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return VSConstants.S_OK;
        }

        #endregion // IVsRunningDocTableEvents3
        #region IVsSolutionEvents3

        public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterCloseSolution(object pUnkReserved)
        {
            // Forgets every project wrapper and all settings, so the next solution starts with
            // empty stores.
            _Projects.Clear();
            SettingsManager.Clear();
            return VSConstants.S_OK;
        }

        public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            // Registers the project as soon as it opens so later events find its wrapper.
            _Projects.FindOrAddByHierarchy(pHierarchy);
            return VSConstants.S_OK;
        }

        public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            // The real hierarchy that replaces the stub is the one registered.
            _Projects.FindOrAddByHierarchy(pRealHierarchy);
            return VSConstants.S_OK;
        }

        public int OnAfterOpeningChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnAfterClosingChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            // Drops the wrapper and the settings stored under its project ID. The lookup goes
            // through FindOrAddByHierarchy, so a project not yet tracked is added and then removed
            // at once.
            ProjectWrapper wrapper = _Projects.FindOrAddByHierarchy(pRealHierarchy);

            if (wrapper != null)
            {
                _Projects.Remove(wrapper);
                SettingsManager.Remove(wrapper.ProjectID);
            }

            return VSConstants.S_OK;
        }

        public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            // Same cleanup when a project closes or is removed from the solution.
            ProjectWrapper wrapper = _Projects.FindOrAddByHierarchy(pHierarchy);

            if (wrapper != null)
            {
                _Projects.Remove(wrapper);
                SettingsManager.Remove(wrapper.ProjectID);
            }

            return VSConstants.S_OK;
        }

        public int OnAfterMergeSolution(object pUnkReserved)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeCloseSolution(object pUnkReserved)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeClosingChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeOpeningChildren(IVsHierarchy pHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        #endregion // IVsSolutionEvents3
        #region IVsSolutionLoadEvents

        public int OnAfterBackgroundSolutionLoadComplete()
        {
            // Listeners are created once loading completes. Log output from then on reaches the
            // task list, the status bar and the output panes.
            InitializeTraceListeners();
            return VSConstants.S_OK;
        }

        public int OnAfterLoadProjectBatch(bool fIsBackgroundIdleBatch)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeBackgroundSolutionLoadBegins()
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeLoadProjectBatch(bool fIsBackgroundIdleBatch)
        {
            return VSConstants.S_OK;
        }

        public int OnBeforeOpenSolution(string pszSolutionFilename)
        {
            return VSConstants.S_OK;
        }

        public int OnQueryBackgroundLoadProjectBatch(out bool pfShouldDelayLoadToNextIdle)
        {
            // Background project batches are never postponed to a later idle period.
            pfShouldDelayLoadToNextIdle = false;
            return VSConstants.S_OK;
        }

        #endregion // IVsSolutionLoadEvents
        #region IVsUpdateSolutionEvents2

        public int UpdateProjectCfg_Begin(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, ref int pfCancel)
        {
            // Decides per project, as its configuration update begins, whether to increment its
            // version before it compiles. Example: a plain Build of an unchanged project with no
            // command active leaves its version alone, while the same project built through Build
            // New Solution Version is incremented.
            InitializeTraceListeners();

            ProjectWrapper projectWrapper = _Projects.FindOrAddByHierarchy(pHierProj);
            // A null wrapper means the project is not handled here; the build goes on without an
            // increment.
            if (projectWrapper == null)
            {
                Logger.Log("Project is not compatible with Automatic Versions, or does not exist");
                return VSConstants.S_OK;
            }

            Logger.Log("Project '{0}' Building...", projectWrapper.DTEProject.UniqueName);
            // Check for existence of rebuild all option
            VSSOLNBUILDUPDATEFLAGS flags = (VSSOLNBUILDUPDATEFLAGS)dwAction;
            if ((flags.HasFlag(VSSOLNBUILDUPDATEFLAGS.SBF_OPERATION_BUILD) && projectWrapper.ShouldBuild) || flags.HasFlag(VSSOLNBUILDUPDATEFLAGS.SBF_OPERATION_FORCE_UPDATE) || _IsNewVersionBuild)
            {
                try
                {
                    // Failures in the incrementor are logged and the build continues; pfCancel is
                    // left untouched, so this handler does not cancel the build.
                    _Incrementor.IncrementVersion(projectWrapper.DTEProject, _IsNewVersionBuild, _BuildCommandType);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }

            return VSConstants.S_OK;
        }

        public int UpdateProjectCfg_Done(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, int fSuccess, int fCancel)
        {
            // Runs after each project's update. Only on success without cancel is the change flag
            // consumed: a marked project passes the mark to every tracked project that
            // IsDependentOn it, then its own mark is cleared. Example: B depends on A and A was
            // edited; after A builds, B is marked and A is not, so a later build operation on B
            // increments it.
            ProjectWrapper projectWrapper = _Projects.FindOrAddByHierarchy(pHierProj);
            if (projectWrapper == null)
            {
                return VSConstants.S_OK;
            }

            // A failed or cancelled update keeps the mark, so the next build still increments the
            // project.
            if (fSuccess == 1 && fCancel == 0)
            {
                if (projectWrapper.ShouldBuild)
                {
                    foreach (ProjectWrapper wrapper in _Projects.Where(proj => proj.IsDependentOn(pHierProj)))
                    {
                        wrapper.ShouldBuild = true;
                    }
                }

                projectWrapper.ShouldBuild = false;
            }

            Logger.Log("Project '{0}' Build Finished.", projectWrapper.DTEProject.UniqueName);
            return VSConstants.S_OK;
        }

        public int UpdateSolution_Begin(ref int pfCancelUpdate)
        {
            // Opens a solution build: change tracking is paused, a fresh incrementor is created,
            // and the listeners are ensured before the task list listener is cleared, since Clear
            // needs that listener to exist.
            _IsBuilding = true;
            _Incrementor = new DTEIncrementor(_ApplicationObject);
            InitializeTraceListeners();
            _TaskListTraceListener.Clear();
            Logger.Log("Solution Building...");
            return VSConstants.S_OK;
        }

        public int UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand)
        {
            // Resets all per-build state whatever the outcome, so the next ordinary build is not
            // treated as a new-version build and carries no leftover command type.
            _IsBuilding = false;
            _IsNewVersionBuild = false;
            _NewVersionTarget = null;
            _BuildCommandType = null;
            Logger.Log("Solution Build Finished.");
            return VSConstants.S_OK;
        }
        /// <summary>
        /// The remaining build callbacks need no action.
        /// </summary>
        public int OnActiveProjectCfgChange(IVsHierarchy pIVsHierarchy)
        {
            return VSConstants.S_OK;
        }

        public int UpdateSolution_StartUpdate(ref int pfCancelUpdate)
        {
            return VSConstants.S_OK;
        }

        public int UpdateSolution_Cancel()
        {
            return VSConstants.S_OK;
        }
        #endregion // IVsUpdateSolutionEvents2

        /// <summary>
        /// Releases the project wrapper collection; Dispose(bool) calls this after unadvising the
        /// shell events.
        /// </summary>
        public void Dispose()
        {
            if (_Projects != null)
            {
                _Projects.Dispose();
            }
        }

        /// <summary>
        /// The shell closes the package through this override: the events advised in
        /// WireUpAllEventHandlers are unadvised, and the project wrappers released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional calls skip any service that was never obtained. Unadvising
                // first stops further callbacks before the wrappers they would look up are
                // disposed.
                _SolutionObject?.UnadviseSolutionEvents(_SolutionEventsCookie);
                _SolutionBuildManager?.UnadviseUpdateSolutionEvents(_BuildEventsCookie);
                _DocumentTable?.UnadviseRunningDocTableEvents(_DocumentEventsCookie);
                Dispose();
            }
            base.Dispose(disposing);
        }

        #region Private Methods

        /// <summary>
        /// The listeners are created lazily and only once, so calling this from every command and
        /// build event is harmless.
        /// </summary>
        private void InitializeTraceListeners()
        {
            if (_TaskListTraceListener == null)
            {
                // EventTypeFilter with SourceLevels.Information passes critical, error, warning
                // and information events.
                Logger.Listeners.Add(_TaskListTraceListener = new TaskListTraceListener(this)
                {
                    Filter = new EventTypeFilter(SourceLevels.Information) // Show everything but VisualStudio status bar action messages.
                });
            }

            if (_StatusBarTraceListener == null)
            {
                // SourceLevels.ActivityTracing passes only start, stop, suspend, resume and
                // transfer events, which keeps status bar actions apart from ordinary messages.
                Logger.Listeners.Add(_StatusBarTraceListener = new StatusBarTraceListener()
                {
                    Filter = new EventTypeFilter(SourceLevels.ActivityTracing) // Show VisualStudio status bar action messages only.
                });
            }

            if (_BuildOutputTraceListener == null)
            {
                // Build results go to the build pane, the full log to the general pane.
                Logger.Listeners.Add(_BuildOutputTraceListener = new BuildOutputTraceListener()
                {
                    Filter = new EventTypeFilter(SourceLevels.Information)
                });
                // The general output listener has no filter, so it receives every event the logger
                // writes.
                Logger.Listeners.Add(_GeneralOutputTraceListener = new GeneralOutputTraceListener());
            }
        }

        #endregion // Private Methods
    }
}
