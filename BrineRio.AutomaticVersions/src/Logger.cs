/*
 * Routes the extension's diagnostics into one static TraceSource that writes to the Windows event
 * log under the "Automatic Versions" source. Callers log through the level-named methods; text
 * messages go through WriteEvent, and objects such as task records go through WriteData. Every
 * exception raised while tracing is swallowed, so logging never interrupts the caller.
 */
namespace BrineRio.AutomaticVersions
{
    using System;
    using System.Diagnostics;

    public static class Logger
    {
        /// <summary>
        /// Created once by the static constructor and shared by every call.
        /// </summary>
        private static TraceSource TraceSource;
        public const string EventLogSource = "Automatic Versions";

        static Logger()
        {
            // The switch passes all levels; the event log listener's own Verbose filter does the
            // filtering per listener.
            TraceSource = new TraceSource(EventLogSource);
            TraceSource.Switch = new SourceSwitch("DefaultSwitch")
            {
                Level = SourceLevels.All
            };
            // Writing to an event log source may need the source to be registered on the machine;
            // any failure surfaces only inside the try blocks below and is ignored there.
            TraceSource.Listeners.Add(
                new EventLogTraceListener(EventLogSource)
                { Filter = new EventTypeFilter(SourceLevels.Verbose) });
        }

        /// <summary>
        /// Exposes the listener collection so other code can add or remove listeners on the shared
        /// source.
        /// </summary>
        public static TraceListenerCollection Listeners
        {
            get { return TraceSource.Listeners; }
        }

        /// <summary>
        /// On a failed condition, the message is logged as an error with its arguments, then thrown
        /// unformatted as an ApplicationException.
        /// </summary>
        public static void Assert(bool condition, string message, params object[] args)
        {
            if (!condition)
            {
                Error(message, args);
                throw new ApplicationException(message);
            }
        }

        /// <summary>
        /// ex.ToString() includes the stack trace and inner exceptions, not just the message.
        /// </summary>
        public static void Error(Exception ex)
        {
            WriteEvent(TraceEventType.Error, ex.ToString());
        }

        public static void Error(string message, params object[] args)
        {
            WriteEvent(TraceEventType.Error, message, args);
        }

        public static void Warning(string message, params object[] args)
        {
            WriteEvent(TraceEventType.Warning, message, args);
        }

        public static void Info(string message, params object[] args)
        {
            WriteEvent(TraceEventType.Information, message, args);
        }

        public static void Log(string message, params object[] args)
        {
            WriteEvent(TraceEventType.Verbose, message, args);
        }

        public static void Log(TraceEventType type, string message, params object[] args)
        {
            WriteEvent(type, message, args);
        }

        /// <summary>
        /// Object data goes through WriteData, which has no verbose gate, unlike Log(string).
        /// </summary>
        public static void Log(object data)
        {
            WriteData(TraceEventType.Verbose, new object[] { data });
        }

        public static void Log(TraceEventType type, object data)
        {
            WriteData(type, new object[] { data });
        }

        /// <summary>
        /// The condition is tested before formatting, so a false condition costs nothing more.
        /// </summary>
        public static void LogIf(bool condition, string message, params object[] args)
        {
            if (condition)
            {
                WriteEvent(TraceEventType.Verbose, message, args);
            }
        }

        public static void LogIf(bool condition, TraceEventType type, string message, params object[] args)
        {
            if (condition)
            {
                WriteEvent(type, message, args);
            }
        }

        /// <summary>
        /// Flush after each write, so entries reach the listeners right away.
        /// </summary>
        private static void WriteData(TraceEventType type, params object[] data)
        {
            try
            {
                TraceSource.TraceData(type, 0, data);
                TraceSource.Flush();
            }
            catch
            { }
        }

        private static void WriteEvent(TraceEventType type, string message, params object[] args)
        {
            try
            {
                // Only verbose events are gated by ShouldLogVerbose; errors, warnings and other
                // events are always written.
                if (type != TraceEventType.Verbose || ShouldLogVerbose())
                {
                    TraceSource.TraceEvent(type, 0, message, args);
                    TraceSource.Flush();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// With false, WriteEvent drops every Verbose text event.
        /// </summary>
        private static bool ShouldLogVerbose()
        {
            return false;
        }
    }
}
