using System;
using System.Diagnostics;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace BrineRio.AutomaticVersions.Diagnostics
    {
#pragma warning disable VSTHRD010
    /// <summary>
    /// Shows each traced message as the text of the IDE status bar.
    /// </summary>
    public class StatusBarTraceListener : MessageTraceListener
        {
        protected override void WriteEvent(TraceEventCache eventCache, String source, TraceEventType type, Int32 id, String message)
            {
            IVsStatusbar statusBar = Package.GetGlobalService(typeof(SVsStatusbar)) as IVsStatusbar;
            if (statusBar == null)
                {
                return;
                }
            // A frozen status bar ignores new text, so it is thawed first.
            statusBar.IsFrozen(out int frozen);
            if (frozen != 0)
                {
                statusBar.FreezeOutput(0);
                }
            statusBar.SetText(message);
            }
        }
#pragma warning restore VSTHRD010
    }
