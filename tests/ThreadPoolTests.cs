/*
 * Exercises the two worker pools and the alive monitor against the test data.
 * NotesThreadPoolManager runs NotesThreadPoolTask delegates, and NotesThreadpoolController routes
 * NotesSearchJob instances by job type. Both are checked for work added before start and after
 * stop, for failing work, and for recovery when they start without a data file. Every test class
 * calls TestData.Reset in its constructor, because the watchdog tests clear NOTES_DATA_FILE.
 * NotesAliveMonitor is started once for each database file, and its first state-change event is
 * inspected.
 */
using System;
using System.Threading;
using CALBEREL.Atlas.VDir.Adapter.Notes.AliveMonitor;
using CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool;
using Xunit;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Tests
{
    public class TaskPoolTests
    {
        public TaskPoolTests()
        {
            TestData.Reset();
        }

        [Fact]
        public void Tasks_RunOnTheWorkersSessions_OnlyBetweenInitAndDeInit()
        {
            var pool = new NotesThreadPoolManager(1, null);
            int runs = 0;
            var early = new NotesThreadPoolTask((a_session, a_param) => runs++, null);
            // Before Init the task is not queued: its CompletedEvent is already set and the
            // delegate never runs, as the final runs == 0 check confirms.
            pool.AddTask(early);
            Assert.True(early.CompletedEvent.WaitOne(0));

            pool.Init(TestData.Config(), "test");
            try
            {
                VDNotesSession seen = null;
                var started = new ManualResetEvent(false);
                var release = new ManualResetEvent(false);
                // Holds the only worker until release is set, so the next task has to wait in the
                // queue.
                var blocking = new NotesThreadPoolTask((a_session, a_param) => { seen = a_session; started.Set(); release.WaitOne(10000); }, null);
                var failing = new NotesThreadPoolTask((a_session, a_param) => { throw new InvalidOperationException("boom"); }, null);
                pool.AddTask(blocking);
                // Waiting for started makes sure the worker has taken blocking off the queue, so
                // QueueCount counts only failing.
                Assert.True(started.WaitOne(10000));
                pool.AddTask(failing);
                Assert.Equal(1, pool.QueueCount);
                release.Set();

                // With one worker, failing can only run after blocking returns, so its completion
                // means both tasks have finished.
                Assert.True(failing.CompletedEvent.WaitOne(10000));
                Assert.NotNull(seen.Session);
                Assert.Null(blocking.LastException);
                // The delegate's exception is stored on the task as LastException and does not
                // stop the pool from completing it.
                Assert.Equal("boom", failing.LastException.Message);
            }
            finally
            {
                pool.DeInit();
            }
            // After DeInit, as before Init, AddTask completes the task at once without running it,
            // so runs stays 0 across early and late.
            var late = new NotesThreadPoolTask((a_session, a_param) => runs++, null);
            pool.AddTask(late);
            Assert.True(late.CompletedEvent.WaitOne(0));
            Assert.Equal(0, runs);
        }

        [Fact]
        public void Watchdog_ReplacesWorkersThatDied()
        {
            // The pool starts its worker with no data file; the variable is restored only after a
            // one-second sleep, before the task is added.
            Environment.SetEnvironmentVariable("NOTES_DATA_FILE", null);
            var pool = new NotesThreadPoolManager(1, null);
            pool.Init(TestData.Config(), "test");
            try
            {
                var task = new NotesThreadPoolTask((a_session, a_param) => { }, null);
                Thread.Sleep(1000);
                TestData.Reset();
                pool.AddTask(task);

                // The task must not complete within 2 s but must within 20 s, so the pool has to
                // get a working worker again without a new Init.
                Assert.False(task.CompletedEvent.WaitOne(2000));
                Assert.True(task.CompletedEvent.WaitOne(TimeSpan.FromSeconds(20)));
            }
            finally
            {
                pool.DeInit();
            }
        }
    }

    public class SearchJobPoolTests
    {
        /// <summary>
        /// Records the session and request passed to ExecuteSearch; Completed is set in
        /// CompleteOperation, which the tests also expect on jobs that never run.
        /// </summary>
        private class Worker : INotesSearchWorkerProcess
        {
            public readonly ManualResetEvent Completed = new ManualResetEvent(false);
            public VDNotesSession Session;
            public object Request;

            public bool ExecuteSearch(VDNotesSession a_notesSession, object objRequest)
            {
                Session = a_notesSession;
                Request = objRequest;
                return true;
            }

            public void CompleteOperation()
            {
                Completed.Set();
            }
        }

        public SearchJobPoolTests()
        {
            TestData.Reset();
        }

        /// <summary>
        /// The worker serves as both the job's worker and, through ExecuteSearch, its search
        /// delegate, with the fixed request "request".
        /// </summary>
        private static NotesSearchJob job(NotesJobType a_type, Worker a_worker)
        {
            return new NotesSearchJob(a_type, a_worker, a_worker.ExecuteSearch, "request");
        }

        [Theory]
        [InlineData(1, 1, 0)]
        [InlineData(0, 0, 1)]
        public void SearchAndIndexJobs_RunOnTheirWorkers(int a_indexWorkers, int a_searchWorkers, int a_bothWorkers)
        {
            // The cases are one index worker plus one search worker, or a single worker that takes
            // both kinds; each job type must reach a worker in either layout.
            var pool = new NotesThreadpoolController(a_indexWorkers, a_searchWorkers, a_bothWorkers, null);
            pool.Startup(TestData.Config(), "test");
            try
            {
                foreach (NotesJobType type in new[] { NotesJobType.Search, NotesJobType.IndexSearch })
                {
                    var worker = new Worker();
                    NotesSearchJob searchJob = job(type, worker);
                    pool.AddJob(searchJob);

                    Assert.True(worker.Completed.WaitOne(10000), type.ToString());
                    // A non-null inner Session shows the job ran on a worker that holds a session.
                    Assert.NotNull(worker.Session.Session);
                    Assert.Equal("request", worker.Request);
                    Assert.Null(searchJob.LastException);
                }
            }
            finally
            {
                pool.Shutdown();
            }
        }

        [Fact]
        public void Shutdown_FinishesPendingJobsWithTheClosingException_AndRefusesLaterOnes()
        {
            // With zero workers of any kind, the job can only wait in the queue, giving QueueCount
            // 1 until Shutdown.
            var pool = new NotesThreadpoolController(0, 0, 0, null);
            pool.Startup(TestData.Config(), "test");
            var pending = new Worker();
            NotesSearchJob pendingJob = job(NotesJobType.Search, pending);
            pool.AddJob(pendingJob);
            Assert.Equal(1, pool.QueueCount);

            // Shutdown completes the queued job without running it (Request stays null) and stores
            // an exception with the ResXNotesCommon.Ids_Exception_ThreadPoolClosingObj message;
            // AddJob after that completes the job at once, also unrun.
            pool.Shutdown();
            var late = new Worker();
            pool.AddJob(job(NotesJobType.Search, late));

            Assert.True(pending.Completed.WaitOne(0));
            Assert.Null(pending.Request);
            Assert.Equal(ResXNotesCommon.Ids_Exception_ThreadPoolClosingObj, pendingJob.LastException.Message);
            Assert.Equal(0, pool.QueueCount);
            Assert.True(late.Completed.WaitOne(0));
            Assert.Null(late.Request);
        }

        [Fact]
        public void ShutdownJob_ClosesTheQueue_AJobBeforeStartupWaitsForIt()
        {
            var pool = new NotesThreadpoolController(0, 1, 0, null);
            var early = new Worker();
            // Unlike the task pool, a job added before Startup stays queued and runs once the
            // search worker has started.
            pool.AddJob(job(NotesJobType.Search, early));
            pool.Startup(TestData.Config(), "test");
            Assert.True(early.Completed.WaitOne(10000));
            Assert.Equal("request", early.Request);

            var stop = new Worker();
            var late = new Worker();
            // A Shutdown-type job closes the queue: it is completed at once, and the search job
            // added after it is completed at once without running.
            pool.AddJob(job(NotesJobType.Shutdown, stop));
            pool.AddJob(job(NotesJobType.Search, late));

            Assert.True(stop.Completed.WaitOne(0));
            Assert.True(late.Completed.WaitOne(0));
            Assert.Null(late.Request);
            pool.Shutdown();
        }

        [Fact]
        public void Watchdog_ReplacesWorkersThatDied()
        {
            Environment.SetEnvironmentVariable("NOTES_DATA_FILE", null);
            var pool = new NotesThreadpoolController(0, 1, 0, null);
            pool.Startup(TestData.Config(), "test");
            try
            {
                var worker = new Worker();
                Thread.Sleep(1000);
                TestData.Reset();
                pool.AddJob(job(NotesJobType.Search, worker));

                Assert.False(worker.Completed.WaitOne(2000));
                // Same scheme as the task pool watchdog test, but with a 35 s limit for this
                // controller.
                Assert.True(worker.Completed.WaitOne(TimeSpan.FromSeconds(35)));
            }
            finally
            {
                pool.Shutdown();
            }
        }
    }

    public class AliveMonitorTests
    {
        public AliveMonitorTests()
        {
            TestData.Reset();
        }

        [Theory]
        [InlineData("names.nsf", eNotesAliveState.Alive, null)]
        [InlineData("empty.nsf", eNotesAliveState.Error, "The Notes database contains no documents.")]
        [InlineData("gone.nsf", eNotesAliveState.Error, "The Notes database contains no documents.")]
        public void FirstCheck_ReportsTheState(string a_database, eNotesAliveState a_state, string a_error)
        {
            // Cases: names.nsf reports Alive, while empty.nsf and gone.nsf both report Error with
            // the same no-documents message.
            using (var monitor = new NotesAliveMonitor())
            {
                var changed = new ManualResetEvent(false);
                NotesAliveStateChangedEventArgs args = null;
                monitor.NotesAliveStateChanged += (a_sender, a_args) => { args = a_args; changed.Set(); };
                // Before Start the state is NotChecked, and the first event reports NotChecked as
                // its OldState.
                Assert.Equal(eNotesAliveState.NotChecked, monitor.State);

                monitor.Start(TestData.Config(null, null, a_database));
                Assert.True(changed.WaitOne(5000));
                // Stop is called before the asserts so that no later check can change State,
                // LastException or LastCheckTime.
                monitor.Stop();

                Assert.Equal(eNotesAliveState.NotChecked, args.OldState);
                Assert.Equal(a_state, args.NewState);
                Assert.Equal(a_state, monitor.State);
                Assert.Equal(a_error, monitor.LastException?.Message);
                Assert.True(DateTime.Now - monitor.LastCheckTime < TimeSpan.FromSeconds(5));
            }
        }
    }
}
