/*
 * Holds the project wrappers belonging to one containing wrapper. FindOrAddByHierarchy matches an
 * existing wrapper by project UniqueName, and creates one when none matches. Dispose disposes each
 * wrapper but leaves them in the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using BrineRio.VisualStudio;
using IVsHierarchy = Microsoft.VisualStudio.Shell.Interop.IVsHierarchy;

namespace BrineRio.AutomaticVersions.Integration
{
    internal class ProjectWrapperCollection : Collection<ProjectWrapper>, IDisposable
    {
        private readonly ProjectWrapper _ContainingProject;

        public ProjectWrapperCollection(ProjectWrapper container)
        {
            _ContainingProject = container;
        }

        public ProjectWrapper ContainingProject
        {
            get { return _ContainingProject; }
        }

        /// <summary>
        /// A wrapper for an unsupported project is still returned, but it is not added. Such a
        /// wrapper is disposed at once, so it keeps no event subscription.
        /// </summary>
        private ProjectWrapper AddProjectWrapper(IVsHierarchy pHierarchy)
        {
            var item = new ProjectWrapper(pHierarchy) { ShouldBuild = true };
            if (item.IsSupported) this.Add(item); else item.Dispose();
            
            return item;
        }

        public ProjectWrapper FindOrAddByHierarchy(IVsHierarchy pHierarchy)
        {
            // Matches by UniqueName, not by hierarchy reference. SingleOrDefault throws if two
            // wrappers share a name.
            var item = this.Items.SingleOrDefault(q =>  q.Hierarchy.GetProject().UniqueName == pHierarchy.GetProject().UniqueName);
            if (item == null)
            {
                item = AddProjectWrapper(pHierarchy);
            }

            return item;
        }

        public void Dispose()
        {
            // Iterates over a snapshot copy of the items.
            foreach (var item in this.Items.ToArray())
            {
                item.Dispose();
            }
        }
    }
}
