/*
 * Wraps a project and its hierarchy, and stays subscribed to that hierarchy's events until
 * disposed. It tracks whether the project should be built: adding or deleting an item sets
 * ShouldBuild back to true and logs the event, and the other events are ignored. Sub-projects are
 * wrapped lazily into a collection owned by this wrapper and disposed with it. IsDependentOn
 * checks the solution's build dependencies to see whether this project requires another one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using BrineRio.VisualStudio;
using IVsHierarchy = Microsoft.VisualStudio.Shell.Interop.IVsHierarchy;

namespace BrineRio.AutomaticVersions.Integration
{
    internal class ProjectWrapper : IVsHierarchyEvents, IDisposable
    {

        /// <summary>
        /// Returned by AdviseHierarchyEvents in the constructor and needed by
        /// UnadviseHierarchyEvents in Dispose.
        /// </summary>
        private readonly uint EventsCookie;

        public readonly EnvDTE.Project DTEProject;
        public readonly IVsHierarchy Hierarchy;

        private ProjectWrapperCollection _SubProjects;

        private bool _shouldBuild = true;
        /// <summary>
        /// The getter ANDs the stored flag with IsSupported, so an unsupported project reads false
        /// even after being set to true.
        /// </summary>
        public bool ShouldBuild
        {
            get { return this._shouldBuild && this.IsSupported; }
            set { this._shouldBuild = value; }
        }

        public bool IsSupported
        {
            get
            {
                return this.DTEProject.IsSupportedProject();
            }
        }

        /// <summary>
        /// Subscribes at construction, so every wrapper must be disposed to end its event
        /// subscription.
        /// </summary>
        private ProjectWrapper(EnvDTE.Project proj, IVsHierarchy pHierarchy)
        {
            DTEProject = proj;
            Hierarchy = pHierarchy;
            Hierarchy.AdviseHierarchyEvents(this, out EventsCookie);
        }

        public ProjectWrapper(EnvDTE.Project proj)
            : this(proj, proj.GetHierarchy())
        {
        }

        public ProjectWrapper(IVsHierarchy pHierarchy)
            : this(pHierarchy.GetProject(), pHierarchy)
        {
        }

        /// <summary>
        /// Read from the hierarchy root on each access, not cached.
        /// </summary>
        public Guid? ProjectID
        {
            get
            {
                return Hierarchy.GetGuidProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid);
            }
        }

        public bool IsLoaded
        {
            get
            {
                return this.DTEProject.IsLoaded();
            }
        }

        public ProjectWrapperCollection SubProjects
        {
            get
            {
                // Built once on first access, so sub-projects added later are not picked up by
                // this collection.
                if (_SubProjects == null)
                {
                    _SubProjects = new ProjectWrapperCollection(this);

                    if(this.DTEProject.ProjectItems != null)
                    {
                        foreach (EnvDTE.ProjectItem item in this.DTEProject.ProjectItems)
                        {
                            if (item.SubProject != null)
                            {
                                // A NotImplementedException raised while wrapping a sub-project
                                // skips that item, and the scan continues.
                                try
                                {
                                    _SubProjects.Add(new ProjectWrapper(item.SubProject));
                                }
                                catch (NotImplementedException)
                                {
                                }
                            }
                        }
                    }
                }

                return _SubProjects;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        public bool IsDependentOn(IVsHierarchy pHierarchy)
        {
            // A null hierarchy always gives false.
            if (pHierarchy != null)
            {
                var solution = (EnvDTE80.Solution2)IdeContext.DTE.Solution;
                // Gets the projects this project requires in the solution build order, looked up
                // by its UniqueName. A match means the required project's hierarchy is the same
                // reference as pHierarchy.
                var deps = solution.SolutionBuild.BuildDependencies.Item(DTEProject.UniqueName);
                if (deps != null)
                {
                    var requiredProjects = deps.RequiredProjects as System.Array;
                    if (requiredProjects != null && requiredProjects.Length > 0)
                    {
                        for (int i = 0; i < requiredProjects.Length; i++)
                        {
                            EnvDTE.Project requiredProject = requiredProjects.GetValue(i) as EnvDTE.Project;
                            if (requiredProject != null && requiredProject.GetHierarchy() == pHierarchy)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public void Dispose()
        {
            // Sub-project wrappers are disposed before this wrapper ends its own subscription.
            if (_SubProjects != null)
            {
                _SubProjects.Dispose();
            }

            Hierarchy.UnadviseHierarchyEvents(EventsCookie);
        }

        #region IVsHierarchyEvents

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        int IVsHierarchyEvents.OnItemAdded(uint itemidParent, uint itemidSiblingPrev, uint itemidAdded)
        {
            // Only sets the stored flag; the getter still gates it by IsSupported.
            this.ShouldBuild = true;

            Logger.Log("Project '{0}': Item Added.", DTEProject != null ? DTEProject.UniqueName : "N/A");
            
            return VSConstants.S_OK;
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        int IVsHierarchyEvents.OnItemDeleted(uint itemid)
        {
            this.ShouldBuild = true;

            Logger.Log("Project '{0}': Item Deleted.", DTEProject != null ? DTEProject.UniqueName : "N/A");

            return VSConstants.S_OK;
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        int IVsHierarchyEvents.OnInvalidateIcon(IntPtr hicon)
        {
            return VSConstants.S_OK;
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        int IVsHierarchyEvents.OnInvalidateItems(uint itemidParent)
        {
            return VSConstants.S_OK;
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        int IVsHierarchyEvents.OnItemsAppended(uint itemidParent)
        {
            return VSConstants.S_OK;
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:Provide correct arguments to formatting methods", Justification = "This is a valid error, Consider fixing in a future release.")]
        int IVsHierarchyEvents.OnPropertyChanged(uint itemid, int propid, uint flags)
        {
            return VSConstants.S_OK;
        }

        #endregion
    }
}
