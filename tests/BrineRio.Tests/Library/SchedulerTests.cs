/*
 * Tests the static task scheduler: ordering and logging of due tasks, next-run-time computation
 * while another thread changes the task list, and a keep-alive task that requests URLs. The
 * scheduler is global state, so each test instance writes logs to its own temporary folder and
 * Dispose stops the scheduler, removes every task and deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using BrineRio.Tasks;
using Xunit;

namespace BrineRio.Tests.Library
{
    public class SchedulerTests : IDisposable
    {
        private readonly string logFolder = Path.Combine(Path.GetTempPath(), "scheduler-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Scheduler.Stop(5000, "test done");
            Scheduler.RemoveTask(t => true);
            if (Directory.Exists(logFolder))
                Directory.Delete(logFolder, true);
        }

        /// <summary>
        /// Polls up to 100 times at 50 ms, about 5 s, and returns quietly on timeout; the
        /// assertions that follow report any failure.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void DueTasksRunMostOverdueFirstAndAreLogged()
        {
            var order = new List<string>();
            object seenContext = null;
            Scheduler.AddTask(new ScheduledTask("later", 60000, () => order.Add("later")));
            Scheduler.AddTask(new ScheduledTask<string>("sooner", TimeSpan.FromSeconds(30), c => { seenContext = c; order.Add("sooner"); }));
            Scheduler.AddTask(new ScheduledTask("failing", 90000, () => { throw new InvalidOperationException("boom"); }));
            // The context object is passed to the typed task, and log files go to the given
            // folder.
            Scheduler.Start("context", logFolder);
            // Waits only for the two tasks that succeed; the third one throws.
            WaitFor(() => order.Count == 2);
            Scheduler.Stop(5000, "done");

            Assert.Equal(new[] { "sooner", "later" }, order);
            Assert.Equal("context", seenContext);
            var log = File.ReadAllText(Directory.GetFiles(logFolder).Single());
            Assert.Contains("Scheduler Started...", log);
            Assert.Contains("Error in failing: boom", log);
            // One log file per day, named by the local date.
            Assert.Equal(DateTime.Now.ToString("yyyy.MM.dd") + ".txt", Path.GetFileName(Directory.GetFiles(logFolder).Single()));
        }

        [Fact]
        public void NextRunTimeIsTheEarliestTaskAndRemovedTasksAreGone()
        {
            var task = new ScheduledTask("once", 1000, () => { });
            Scheduler.AddTask(task);
            Assert.Equal(DateTime.MinValue.AddMilliseconds(1000), Scheduler.GetNextRunTime());
            // Running the task moves its next run time into the future.
            task.RunTask(null);
            Assert.True(task.NextRunTime > DateTime.UtcNow);
            Scheduler.RemoveTask(t => t.Name == "once");
            // With no tasks left, the next run time is not in the future.
            Assert.True(Scheduler.GetNextRunTime() <= DateTime.UtcNow);

            // Another thread adding and removing tasks meanwhile does not break the computation.
            for (int i = 0; i < 200; i++)
                Scheduler.AddTask(new ScheduledTask("bulk", 1000 + i, () => { }));
            // The churned task has already run, so its run time is in the future; the earliest
            // stays the "bulk" task with interval 1000 whether or not the churned task is present.
            var churn = new Thread(() => { for (int i = 0; i < 2000; i++) { Scheduler.AddTask(task); Scheduler.RemoveTask(t => t == task); } });
            churn.Start();
            while (churn.IsAlive)
                Assert.Equal(DateTime.MinValue.AddMilliseconds(1000), Scheduler.GetNextRunTime());
        }

        [Fact]
        public void KeepAliveRequestsEachAddressOnLoopback()
        {
            var listener = new HttpListener();
            // A random port from 8000 to 8999 makes a clash with a port already in use less
            // likely.
            int port = 8000 + new Random().Next(1000);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var requested = new List<string>();
            var server = new Thread(() =>
            {
                try
                {
                    // Serves exactly two requests, answering 404 for "/missing" and 200 otherwise.
                    for (int i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        requested.Add(context.Request.Url.AbsolutePath);
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
            });
            server.Start();
            try
            {
                // Started so that the task's log lines go to this test's folder.
                Scheduler.Start(null, logFolder);
                // The 404 on the first URL is logged as an error and the second URL is still
                // requested.
                new KeepAliveTask("ping", 1000, "http://127.0.0.1:" + port + "/missing", "http://127.0.0.1:" + port + "/alive").RunTask(null);
                server.Join(5000);
                Assert.Equal(new[] { "/missing", "/alive" }, requested);
                var log = File.ReadAllText(Directory.GetFiles(logFolder).Single());
                Assert.Contains("Error in ping", log);
                Assert.Contains("Return Successful.", log);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
