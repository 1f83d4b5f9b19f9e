/*
 * Sends .NET trace output to the IDE. MessageTraceListener checks the listener's Filter on each
 * TraceData and TraceEvent overload, turns the entry into one string, and passes it to WriteEvent.
 * Write and WriteLine go straight to WriteEvent as Verbose entries with id 0.
 * OutputWindowTraceListener implements WriteEvent by finding its pane by Guid on first use,
 * creating the pane when it is missing, caching it, and appending each message as a line.
 */
using System;
using System.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace BrineRio.AutomaticVersions.Diagnostics
    {
#pragma warning disable VSTHRD010
    /// <summary>
    /// Base of the listeners that show each trace entry as one message: every trace entry point
    /// passes the Filter and ends up in WriteEvent.
    /// </summary>
    public abstract class MessageTraceListener : TraceListener
        {
        /// <summary>
        /// A single object becomes text through Convert.ToString, so a null object reaches
        /// WriteEvent as an empty string.
        /// </summary>
        public override void TraceData(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, Object data)
            {
            if (null != this.Filter && !this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
                {
                return;
                }
            this.WriteEvent(eventCache, source, eventType, id, Convert.ToString(data));
            }
        /// <summary>
        /// The array is joined with a comma and a space, so {3, "x"} gives "3, x"; a null array
        /// passes null on to WriteEvent.
        /// </summary>
        public override void TraceData(TraceEventCache eventCache, String source, TraceEventType eventType, Int32 id, params Object[] data)
            {
            if (null != this.Filter && !this.Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
                {
                return;
                }
            this.WriteEvent(eventCache, source, eventType, id, data == null ? null : String.Join(", ", data));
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
            // The Filter is checked against the raw format and args, so String.Format runs only
            // for entries the Filter lets through.
            if (null != this.Filter && !this.Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
                {
                return;
                }
            // Same message rules as the error list: no args keeps format whole, args without a
            // format are listed with commas.
            String message = args == null ? format : String.IsNullOrEmpty(format) ? String.Join(", ", args) : String.Format(format, args);
            // For example, format "{0} of {1}" with args {3, 5} gives "3 of 5", and a null format
            // with the same args gives "3, 5".
            this.WriteEvent(eventCache, source, eventType, id, message);
            }
        /// <summary>
        /// Write and WriteLine skip the Filter and pass no cache or source; both send the text
        /// unchanged, so WriteLine adds no line break at this level.
        /// </summary>
        public override void Write(String message)
            {
            this.WriteEvent(null, null, TraceEventType.Verbose, 0, message);
            }
        public override void WriteLine(String message)
            {
            this.WriteEvent(null, null, TraceEventType.Verbose, 0, message);
            }

        /// <summary>
        /// Implementations get one finished message per call; message may be null or empty, and
        /// eventCache and source are null for Write and WriteLine.
        /// </summary>
        protected abstract void WriteEvent(TraceEventCache eventCache, String source, TraceEventType type, Int32 id, String message);
        }

    /// <summary>
    /// Sends trace output to one pane of the IDE output window, created when it is missing.
    /// </summary>
    public abstract class OutputWindowTraceListener : MessageTraceListener
        {
        protected OutputWindowTraceListener(Guid pane)
            {
            this.PaneGuid = pane;
            }

        private readonly Guid PaneGuid;
        /// <summary>
        /// Null until OutputPane is first read; once found, the pane is reused for every later
        /// message.
        /// </summary>
        private IVsOutputWindowPane _OutputPane;

        protected IVsOutputWindowPane OutputPane
            {
            get
                {
                if (this._OutputPane == null)
                    {
                    IVsOutputWindow outputWindow = Package.GetGlobalService(typeof(SVsOutputWindow)) as IVsOutputWindow;
                    // The readonly field cannot be passed by ref, so GetPane and CreatePane get
                    // this local copy.
                    Guid pane = this.PaneGuid;
                    // The build pane always exists; the general pane is made on first use.
                    if (outputWindow.GetPane(ref pane, out this._OutputPane) != VSConstants.S_OK || this._OutputPane == null)
                        {
                        // The new pane is titled "General", made visible and cleared with the
                        // solution; it is then fetched again because CreatePane does not return
                        // it.
                        outputWindow.CreatePane(ref pane, "General", 1, 1);
                        outputWindow.GetPane(ref pane, out this._OutputPane);
                        }
                    }
                return this._OutputPane;
                }
            }

        protected override void WriteEvent(TraceEventCache eventCache, String source, TraceEventType type, Int32 id, String message)
            {
            // A line break is added to every message so each entry gets its own line; type, id and
            // source are not shown.
            this.OutputPane.OutputStringThreadSafe(message + Environment.NewLine);
            }
        }
#pragma warning restore VSTHRD010
    }
