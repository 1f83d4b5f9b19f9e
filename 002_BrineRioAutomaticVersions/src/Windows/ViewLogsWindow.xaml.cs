using System.Diagnostics;
using System.Linq;

namespace BrineRio.AutomaticVersions.Windows
{
    /// <summary>
    /// Lists the entries that Logger wrote to the Windows event log, newest first.
    /// </summary>
    public partial class ViewLogsWindow
    {
        public ViewLogsWindow()
        {
            InitializeComponent();

            // The source is registered only once Logger has written its first entry.
            if (EventLog.SourceExists(Logger.EventLogSource))
            {
                using (var log = new EventLog(EventLog.LogNameFromSourceName(Logger.EventLogSource, ".")))
                {
                    LogEntries.ItemsSource = log.Entries.Cast<EventLogEntry>()
                        .Where(entry => entry.Source == Logger.EventLogSource)
                        .OrderByDescending(entry => entry.TimeGenerated)
                        .ToList();
                }
            }
        }
    }
}
