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

            // Logger's EventLogTraceListener writes to the Application log. Its entries are read
            // there by source, with no SourceExists call, which needs rights a user may not have.
            using (var log = new EventLog("Application"))
            {
                LogEntries.ItemsSource = log.Entries.Cast<EventLogEntry>()
                    .Where(entry => entry.Source == Logger.EventLogSource)
                    .OrderByDescending(entry => entry.TimeGenerated)
                    .ToList();
            }
        }
    }
}
