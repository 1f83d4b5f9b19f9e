/*
 * Routes trace output into the IDE's error list and output panes. TaskListTraceListener turns each
 * trace call into an error-list entry. Items passed as trace data keep their document, line and
 * column. Plain messages become bare entries. All list edits go through one shared lock. TraceTask
 * carries a project name and opens its document at the stored position when the entry is
 * activated. The two OutputWindowTraceListener subclasses pick the build or general pane, and the
 * build one also writes each message as a prioritized task item.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using BrineRio.VisualStudio;

namespace BrineRio.AutomaticVersions.Diagnostics
    {
#pragma warning disable VSTHRD010
    /// <summary>
    /// Severity and priority of every entry come from the TraceEventType of the call, through
    /// GetCategory and GetPriority.
    /// </summary>
    public class TaskListTraceListener : TraceListener
        {
        // ReSharper disable once RedundantNameQualifier
        public TaskListTraceListener(IServiceProvider serviceProvider)
            {
            this.ServiceProvider = serviceProvider;
            this.Provider = new ErrorListProvider(serviceProvider);
            }

        /// <summary>
        /// Kept after construction so WriteData can look up the solution service when it resolves a
        /// project hierarchy.
        /// </summary>
        private readonly IServiceProvider ServiceProvider;
        /// <summary>
        /// Owns the tasks this listener adds. It is released in Dispose and redrawn in Flush.
        /// </summary>
        private readonly ErrorListProvider Provider;

        public override void TraceData(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, Object data)
            {
            // A configured filter that rejects the call drops it before any task is created. With
            // no filter, everything passes.
            if (null != this.Filter && !this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
                {
                return;
                }
            // The single object is wrapped in an array so both TraceData overloads share
            // WriteData.
            this.WriteData(eventCache, source, eventType, id, new Object[] {data});
            }
        public override void TraceData(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, params Object[] data)
            {
            if (null != this.Filter && !this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
                {
                return;
                }
            this.WriteData(eventCache, source, eventType, id, data);
            }
        public override void TraceEvent(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, String message)
            {
            if (null != this.Filter && !this.Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
                {
                return;
                }
            this.WriteEvent(eventCache, source, eventType, id, message);
            }
        public override void TraceEvent(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, String format, params Object[] args)
            {
            if (null != this.Filter && !this.Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
                {
                return;
                }
            String message;
            // The text is built three ways. With no args the format is used verbatim, so braces
            // stay literal. With an empty format the args are joined, e.g. {1, 2} gives "1, 2".
            // Otherwise it is formatted, e.g. "{0} of {1}" with {3, 5} gives "3 of 5".
            if (args == null)
                {
                message = format;
                }
            else if (String.IsNullOrEmpty(format))
                {
                message = String.Join(", ", args);
                }
            else
                {
                message = String.Format(format, args);
                }
            this.WriteEvent(eventCache, source, eventType, id, message);
            }
        public override void Write(String message)
            {
            // No line buffering: each Write or WriteLine call adds its own Verbose entry, which
            // maps to a low-priority message.
            this.WriteEvent(null, null, TraceEventType.Verbose, 0, message);
            }
        public override void WriteLine(String message)
            {
            this.WriteEvent(null, null, TraceEventType.Verbose, 0, message);
            }

        protected override void Dispose(Boolean disposing)
            {
            // The provider is released only on an explicit Dispose, not on the finalizer path.
            if (disposing)
                {
                this.Provider.Dispose();
                }
            base.Dispose(disposing);
            }
        public override void Flush()
            {
            // Flush only refreshes the provider and buffers nothing.
            this.Provider.Refresh();
            }

        public void Clear()
            {
            // Takes the same lock as the adds, so a clear never interleaves with an insert.
            lock (TaskListTraceListener._TaskLock)
                {
                this.Provider.Tasks.Clear();
                }
            }

        private void WriteData(TraceEventCache eventCache, String source, TraceEventType type, Int32 id, params Object[] data)
            {
            // A null data array adds nothing. Items that are not TaskListItem are skipped silently
            // by OfType.
            if (data != null)
                {
                foreach (TaskListItem event_ in data.OfType<TaskListItem>())
                    {
                    IVsHierarchy hierarchy = null;
                    // ReSharper disable once CanBeReplacedWithTryCastAndCheckForNull
                    if (event_ is TraceTask)
                        {
                        TraceTask task = event_ as TraceTask;
                        (this.ServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution).GetProjectOfUniqueName(task.ProjectUniqueName, out hierarchy);
                        }
                    lock (TaskListTraceListener._TaskLock)
                        {
                        // A new TraceTask is built instead of adding the passed item, so its
                        // category and priority always come from the event type, not from the
                        // item.
                        this.Provider.Tasks.Add(new TraceTask()
                            {
                            Category = TaskCategory.BuildCompile,
                            ErrorCategory = this.GetCategory(type),
                            Priority = this.GetPriority(type),
                            HierarchyItem = hierarchy,
                            ProjectUniqueName = (event_ as TraceTask)?.ProjectUniqueName,
                            Document = event_.Document,
                            Line = event_.Line,
                            Column = event_.Column,
                            Text = event_.Text
                            });
                        }
                    }
                }
            }
        /// <summary>
        /// The cache, source and id are not used here. Only the type and the message reach the
        /// entry.
        /// </summary>
        private void WriteEvent(TraceEventCache eventCache, String source, TraceEventType type, Int32 id, String message)
            {
            lock (TaskListTraceListener._TaskLock)
                {
                this.Provider.Tasks.Add(new ErrorTask()
                    {
                    Category = TaskCategory.BuildCompile,
                    ErrorCategory = this.GetCategory(type),
                    Priority = this.GetPriority(type),
                    Text = message
                    });
                }
            }
        /// <summary>
        /// Critical and Error become errors, Warning becomes a warning, and every other type,
        /// including unknown values, becomes a message.
        /// </summary>
        private TaskErrorCategory GetCategory(TraceEventType type)
            {
            switch (type)
                {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    return TaskErrorCategory.Error;
                case TraceEventType.Warning:
                    return TaskErrorCategory.Warning;
                case TraceEventType.Information:
                case TraceEventType.Verbose:
                case TraceEventType.Start:
                case TraceEventType.Stop:
                case TraceEventType.Suspend:
                case TraceEventType.Resume:
                case TraceEventType.Transfer:
                default:
                    return TaskErrorCategory.Message;
                }
            }
        /// <summary>
        /// Warnings get High priority here, like errors. The build-pane listener gives them Normal
        /// instead.
        /// </summary>
        private TaskPriority GetPriority(TraceEventType type)
            {
            switch (type)
                {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    return TaskPriority.High;
                case TraceEventType.Warning:
                    return TaskPriority.High;
                case TraceEventType.Information:
                case TraceEventType.Start:
                case TraceEventType.Stop:
                case TraceEventType.Suspend:
                case TraceEventType.Resume:
                case TraceEventType.Transfer:
                    return TaskPriority.Normal;
                case TraceEventType.Verbose:
                default:
                    return TaskPriority.Low;
                }
            }
        /// <summary>
        /// Static, so one lock covers the task edits of every instance of this listener.
        /// </summary>
        private static readonly Object _TaskLock = new Object();
        }

    /// <summary>
    /// An error-list entry that also records which project it belongs to and can open its document
    /// when navigated.
    /// </summary>
    public class TraceTask : ErrorTask
        {
        public String ProjectUniqueName { get; set; }

        // ReSharper disable once RedundantOverriddenMember
        protected override void OnNavigate(EventArgs e)
            {
            try
                {
                // An entry with no document does nothing when navigated.
                if (!String.IsNullOrWhiteSpace(this.Document))
                    {
                    // The item is opened only if its primary view is not already open, then its
                    // document is activated.
                    var projectItem = IdeContext.DTE.Solution.FindProjectItem(this.Document);
                    if (!projectItem.IsOpen[EnvDTE.Constants.vsViewKindPrimary])
                        {
                        projectItem.Open();
                        }
                    projectItem.Document.Activate();
                    (projectItem.Document.Object("TextDocument") as EnvDTE.TextDocument).Selection.MoveToLineAndOffset(this.Line + 1, this.Column + 1);
                    }
                }
            catch (Exception ex)
                {
                // Any failure while navigating is logged and not rethrown.
                Logger.Error(ex);
                }
            }
        /// <summary>
        /// Produces, for example, "App.csproj - Missing file". A null project name leaves the text
        /// starting with " - ".
        /// </summary>
        public override String ToString()
            {
            return $"{this.ProjectUniqueName} - {this.Text}";
            }
        }

    /// <summary>
    /// Sends trace output to the build output pane, each message also being posted as a build task
    /// item.
    /// </summary>
    public class BuildOutputTraceListener : OutputWindowTraceListener
        {
        public BuildOutputTraceListener() : base(Microsoft.VisualStudio.VSConstants.OutputWindowPaneGuid.BuildOutputPane_guid)
            {
            }

        protected override void WriteEvent(TraceEventCache eventCache, String source, TraceEventType type, Int32 id, String message)
            {
            // The source prefixes the message and a newline ends it, so a null source yields ":
            // message".
            var str = $"{source}: {message}{Environment.NewLine}";
            // The event type name, e.g. "Warning", is passed as the item's subcategory, and no
            // file or line is attached.
            OutputPane.OutputTaskItemString(str, this.GetPriority(eventCache, source, type, id), VSTASKCATEGORY.CAT_BUILDCOMPILE, type.ToString(), -1, null, 0, null);
            }
        /// <summary>
        /// Unlike the error-list mapping, Warning joins Information at Normal and only Critical and
        /// Error are High.
        /// </summary>
        private VSTASKPRIORITY GetPriority(TraceEventCache eventCache, String source, TraceEventType type, Int32 id)
            {
            switch (type)
                {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    return VSTASKPRIORITY.TP_HIGH;

                case TraceEventType.Warning:
                case TraceEventType.Information:
                    return VSTASKPRIORITY.TP_NORMAL;

                case TraceEventType.Verbose:
                case TraceEventType.Start:
                case TraceEventType.Stop:
                case TraceEventType.Suspend:
                case TraceEventType.Resume:
                case TraceEventType.Transfer:
                default:
                    return VSTASKPRIORITY.TP_LOW;
                }
            }
        }
    /// <summary>
    /// Targets the general output pane and keeps the base class's writing behavior unchanged.
    /// </summary>
    public class GeneralOutputTraceListener : OutputWindowTraceListener
        {
        public GeneralOutputTraceListener() : base(Microsoft.VisualStudio.VSConstants.OutputWindowPaneGuid.GeneralPane_guid)
            {
            }
        }
#pragma warning restore VSTHRD010
    }
