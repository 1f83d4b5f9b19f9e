using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using BrineRio;
using System.Web.Hosting;
using System.Web;

namespace BrineRio.Tasks
{
	/// <summary>
	/// Class representing a scheduler that creates a thread and performs any tasks that are schedule within it.
	/// </summary>
	public static class Scheduler
	{
		#region Static Fields

		/// <summary>
		/// a lock object for access to the class state
		/// </summary>
		private static Object StateLock = new Object();

		/// <summary>
		/// lock object for access to the task list
		/// </summary>
		private static Object TaskLock = new Object();

		/// <summary>
		/// lock object for writes of messages to the log file
		/// </summary>
		private static Object LoggerLock = new Object();

		/// <summary>
		/// collection of tasks to run
		/// </summary>
		private static List<ScheduledTask> Tasks = new List<ScheduledTask>();

		/// <summary>
		/// Background thread that runs due tasks; created by StartWorker and stopped by aborting
		/// it.
		/// </summary>
		private static Thread Worker;

		private static string DefaultLoggingFolder;

		#endregion

		#region Methods

		/// <summary>
		/// A worker that is already alive is left running, but the logging folder is still
		/// replaced.
		/// </summary>
		public static void Start(object context = null, string loggingFolder = null)
		{
			StartInternal(context, loggingFolder);
		}

		private static void StartInternal(object context, string loggingFolder)
		{
			DefaultLoggingFolder = loggingFolder;
			StartWorker(context);
		}

		public static void Stop(int millisecondMaxWait = -1, string stopReason = null)
		{
			StopInternal(millisecondMaxWait, stopReason);
		}

		private static void StopInternal(int millisecondMaxWait, string stopReason)
		{
			lock (StateLock)
			{
				if (Worker == null ||
					!Worker.IsAlive)
				{
					return;
				}

				// The abort reason reaches BackgroundTask as ExceptionState and is logged;
				// "Unknown" is logged when it is null.
				Worker.Abort(stopReason);
				// The default of -1 waits indefinitely for the worker to end; the wait happens
				// while StateLock is held.
				Worker.Join(millisecondMaxWait);
			}
		}

		public static void AddTask(ScheduledTask task)
		{
			lock (TaskLock)
			{
				Tasks.Add(task);
			}
		}

		public static void RemoveTask(Func<ScheduledTask, bool> predicate)
		{
			lock (TaskLock)
			{
				Tasks.Remove(predicate);
			}
		}

		public static DateTime GetNextRunTime()
		{
			// The list is read under TaskLock, so AddTask and RemoveTask cannot change it meanwhile.
			lock (TaskLock)
			{
				// With no tasks this returns the current time.
				if (Tasks.Count == 0)
				{
					return DateTime.UtcNow;
				}

				// select the nearest run time
				return Tasks.Min(m => m.NextRunTime);
			}
		}

		public static void WriteToLog(params string[] messages)
		{
			lock (LoggerLock)
			{
				var folder = DefaultLoggingFolder;
				// Logging is off when no folder is set, so every message is dropped silently.
				if (Compatibility.IsNullOrWhiteSpace(folder))
				{
					return;
				}

				if (!Path.IsPathRooted(folder))
				{
					// A relative folder is resolved against the application root, so this path
					// needs a hosting environment.
					folder = Path.GetFullPath(Path.Combine(HostingEnvironment.MapPath("~"), folder));
				}

				// some redundancy, but for logging...
				Directory.CreateDirectory(folder);

				// The same timestamp prefixes every message, so a multi-message call is written as
				// one block under one time.
				var fullMessage = $"[{DateTime.Now.ToString("hh:mm:ss tt")}] ";
				// One file per local day, e.g. 2024.03.05.txt, named after the local date rather
				// than UTC.
				var fileName = folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar +
					DateTime.Now.ToString("yyyy.MM.dd") + ".txt";

				File.AppendAllText(fileName, fullMessage +
					messages.ToConcatenatedString(q => q,
					Environment.NewLine + fullMessage) +
					Environment.NewLine);
			}
		}

		#endregion

		#region Methods

		private static void StartWorker(object context)
		{
			lock (StateLock)
			{
				if (Worker == null ||
					!Worker.IsAlive)
				{
					Worker = new Thread(BackgroundTask);
					Worker.IsBackground = true;
					Worker.Start(context);
				}
			}
		}

		private static TimeSpan GetWaitTime()
		{
			if (Tasks.Count > 0)
			{
				var sleepTime = GetNextRunTime() - DateTime.UtcNow;
				return sleepTime.TotalMilliseconds > 0 ? sleepTime : TimeSpan.Zero;
			}

			// With no tasks the worker polls once a second so newly added tasks are picked up.
			return TimeSpan.FromSeconds(1);
		}

		private static void BackgroundTask(object context)
		{
			try
			{
                // Makes the caller's HttpContext visible to tasks that read HttpContext.Current on
                // this thread.
                if (context is HttpContext)
                    HttpContext.Current = (context as HttpContext);

				WriteToLog("Scheduler Started...");

				while ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != ThreadState.AbortRequested)
                {
					lock (TaskLock)
					{
						// Tasks run while TaskLock is held, so AddTask and RemoveTask block until
						// the pass finishes; the most overdue task runs first.
						foreach (var task in Tasks.Where(q => q.NextRunTime <= DateTime.UtcNow)
							.OrderBy(o => o.NextRunTime))
						{
							task.RunTask(context);
						}
					}

					Thread.Sleep(GetWaitTime());
				}
			}
			catch (ThreadAbortException ex)
			{
				var reason = ex.ExceptionState != null ? ex.ExceptionState.ToString() : "Unknown";
				WriteToLog("Aborted! Reason: " + reason);
			}
			catch (Exception ex)
			{
				// Only the innermost exception is logged, and the loop has already ended by then.
				ex = ex.GetBaseException();
				WriteToLog("Error: " + ex.Message, ex.StackTrace);
			}
		}
		#endregion
	}
}
