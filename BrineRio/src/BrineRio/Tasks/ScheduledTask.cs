/*
 * Wraps a delegate as a named job that runs at a fixed interval in milliseconds, logging its
 * start, finish and any error through Scheduler.WriteToLog. RunTask invokes the delegate and
 * stamps LastRunTime, and NextRunTime is derived from that stamp plus the interval. KeepAliveTask
 * builds its delegate to fetch a list of URLs. ScheduledTask<T> takes a one-argument action that
 * receives the context passed to RunTask.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrineRio.Tasks
{
    public class ScheduledTask
    {
        protected DateTime DateCreated { get; private set; }
        protected Delegate Task { get; set; }
        public string Name { get; private set; }
        public int Interval { get; private set; }
        public DateTime? LastRunTime { get; private set; }
        /// <summary>
        /// Before the first run LastRunTime is null, so with an interval of 60000 this gives
        /// DateTime.MinValue plus one minute, a time long past, which makes a new task due at once.
        /// </summary>
        public DateTime NextRunTime { get { return (this.LastRunTime ?? DateTime.MinValue).AddMilliseconds(this.Interval); } }

        protected ScheduledTask(string name, int interval)
        {
            this.Name = name;
            this.Interval = interval;
            this.DateCreated = DateTime.UtcNow;
        }

        protected ScheduledTask(string name, int interval, Delegate task)
            : this(name, interval)
        {
            this.Task = task;
        }

        public ScheduledTask(string name, int interval, Action task)
            : this(name, interval, Delegate.CreateDelegate(typeof(Action), task.Target, task.Method))
        {
        }

        /// <summary>
        /// The TimeSpan is truncated to whole milliseconds and must fit an int, which allows about
        /// 24.8 days at most.
        /// </summary>
        public ScheduledTask(string name, TimeSpan interval, Action task)
            : this(name, (int)interval.TotalMilliseconds, Delegate.CreateDelegate(typeof(Action), task.Target, task.Method))
        {
        }

        public virtual void RunTask( object context)
        {
            try
            {
                try
                {
                    Scheduler.WriteToLog("Starting " + this.Name);
                    // A delegate taking one parameter receives the context; any other delegate is
                    // called with no arguments. DynamicInvoke wraps a thrown exception, so
                    // GetBaseException below recovers the innermost one for the log.
                    if (this.Task.Method.GetParameters().Count() == 1)
                        this.Task.DynamicInvoke(context);
                    else
                        this.Task.DynamicInvoke();
                    Scheduler.WriteToLog("Finished " + this.Name);
                }
                catch (Exception ex)
                {
                    Exception e = ex.GetBaseException();
                    Scheduler.WriteToLog(string.Format("Error in {0}: {1}", this.Name, e.Message), e.StackTrace);
                }
            }
            finally
            {
                // This runs in finally, so a failed run still counts as a run and NextRunTime
                // moves forward.
                this.LastRunTime = DateTime.UtcNow;
            }
        }
    }

    public sealed class KeepAliveTask : ScheduledTask
    {
        List<Uri> UriList = new List<Uri>();

        public KeepAliveTask(string name, int interval, params string[] urls)
            : base(name, interval)
        {
            // Each string is parsed here, so a malformed URL throws from the constructor rather
            // than at run time.
            foreach (string url in urls)
                this.UriList.Add(new Uri(url));

            this.GenerateTask();
        }

        public KeepAliveTask(string name, TimeSpan interval, params string[] urls)
            : this(name, (int)interval.TotalMilliseconds, urls) { }

        public KeepAliveTask(string name, int interval, params Uri[] uris)
            : base(name, interval)
        {
            this.UriList.AddRange(uris);
            this.GenerateTask();
        }

        public KeepAliveTask(string name, TimeSpan interval, params Uri[] uris)
            : this(name, (int)interval.TotalMilliseconds, uris) { }

        private void GenerateTask()
        {
            this.Task = new Action(() =>
                {
                    // Errors are caught per URL, so a failing request is logged and the remaining
                    // URLs are still tried; the downloaded text is discarded.
                    foreach (Uri uri in UriList)
                    {
                        try
                        {
                            Scheduler.WriteToLog("Requesting " + uri.ToString());
                            using (var req = new System.Net.WebClient())
                                req.DownloadString(uri);
                            Scheduler.WriteToLog("Return Successful.");
                        }
                        catch (Exception ex)
                        {
                            Exception e = ex.GetBaseException();
                            Scheduler.WriteToLog(string.Format("\r\nError in {0}: {1}", this.Name, e.Message), e.StackTrace);
                        }
                    }
                }
            );
        }
    }

    public class ScheduledTask<T> : ScheduledTask
    {
        public ScheduledTask(string name, int interval, Action<T> task)
            : base(name, interval, Delegate.CreateDelegate(typeof(Action<T>), task.Target, task.Method))
        {
        }

        public ScheduledTask(string name, TimeSpan interval, Action<T> task)
            : base(name, (int)interval.TotalMilliseconds, Delegate.CreateDelegate(typeof(Action<T>), task.Target, task.Method))
        {
        }
    }
}
