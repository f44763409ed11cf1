/*
 * Tests Worker and ThreadManager against a MainLoop that plays the main thread. Each test queues
 * its setup onto that thread with Run, which blocks until the action has run. Results come back
 * through BlockingCollections, and Take reads them with a time limit. StepsTask blocks on its
 * Gate, so the test decides when the background work starts and can stop a worker before any step
 * has run. xUnit makes a new instance for each test, so each test gets a fresh MainLoop, which
 * Dispose shuts down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using GARTATRO.Tasks;
using Xunit;

namespace Tests.Tasks
{
    public class WorkerTests : IDisposable
    {
        /// <summary>
        /// Plays the application's main thread: the workers are made there and report back to it.
        /// </summary>
        readonly MainLoop _main = new MainLoop();

        public void Dispose()
        {
            // CompleteAdding ends the consuming foreach, so the loop's thread runs out; adding to
            // the queue after this throws.
            _main.Dispose();
        }

        [Fact]
        public void WorkerRunsItsTaskInTheBackgroundAndReportsToTheMainThread()
        {
            // With four steps the task reports 100f * i / 4 for i = 1..4, which gives 25, 50, 75
            // and 100.
            var task = new StepsTask(4);
            var progress = new List<float>();
            var threads = new List<int>();
            var done = new BlockingCollection<TaskState>();
            Worker worker = null;
            // The worker is built and started on the loop thread, so the handlers below are
            // expected to run there.
            _main.Run(() =>
            {
                worker = new Worker(task);
                worker.TaskProgressChanged += (s, e) => { progress.Add(e.Progress); threads.Add(Thread.CurrentThread.ManagedThreadId); };
                worker.TaskCompleted += (s, e) => { threads.Add(Thread.CurrentThread.ManagedThreadId); done.Add(e.Status); };
                worker.Execute(TaskCancellation.Empty);
            });
            // The gate opens only after Run has returned, so the handlers are attached before the
            // task takes its first step.
            task.Gate.Set();

            Assert.Equal(TaskState.COMPLETED, Take(done));
            Assert.Equal(WorkerState.COMPLETED, worker.State);
            Assert.Equal(new[] { 25f, 50f, 75f, 100f }, progress);
            // Every progress and completion handler ran on the loop thread.
            Assert.All(threads, t => Assert.Equal(_main.ThreadId, t));
            Assert.NotEqual(_main.ThreadId, task.ThreadId);
        }

        [Fact]
        public void StoppedWorkerIsCanceledAndFailingWorkerReportsItsError()
        {
            var task = new StepsTask(4);
            var done = new BlockingCollection<TaskState>();
            Worker stopped = null, failing = null;
            _main.Run(() =>
            {
                stopped = new Worker(task);
                stopped.TaskCompleted += (s, e) => done.Add(e.Status);
                stopped.Execute(TaskCancellation.Empty);
                // Stop comes while the task still waits on its gate, so the test expects the task
                // to see the cancellation at its first loop check, leaving Steps at 0.
                stopped.Stop();
            });
            task.Gate.Set();
            Assert.Equal(TaskState.CANCELED, Take(done));
            Assert.Equal(0, task.Steps);

            _main.Run(() =>
            {
                // The thrown exception is expected to turn into a FAILED status, with its message
                // behind the "Worker error : " prefix.
                failing = new Worker(new SimpleActionTask(() => { throw new InvalidOperationException("no tool"); }));
                failing.TaskCompleted += (s, e) => done.Add(e.Status);
                failing.Execute(TaskCancellation.Empty);
            });
            Assert.Equal(TaskState.FAILED, Take(done));
            Assert.Equal("Worker error : no tool", failing.ErrorMessage);
        }

        [Fact]
        public void ThreadManagerRunsQueuedActionsWithinItsLimit()
        {
            var gate = new ManualResetEventSlim();
            var ran = new BlockingCollection<string>();
            // A limit of one: only one queued action runs at a time.
            var manager = new ThreadManager(1);
            _main.Run(() =>
            {
                // The first action blocks on the gate and holds the only slot, so the others wait
                // in the queue.
                manager.QueueAction(() => { gate.Wait(); ran.Add("first"); }, () => ran.Add("first done"));
                manager.QueueAction(() => ran.Add("second"), () => ran.Add("second done"));
                // Only three items are taken before CancelAllPendingThreads runs, so this action's
                // entries are never checked.
                manager.QueueAction(() => ran.Add("dropped"), () => ran.Add("dropped done"));
            });
            // The wait gives a started action time to run; nothing may be added while the first
            // action is still blocked.
            Thread.Sleep(200);
            Assert.Equal(0, ran.Count);
            gate.Set();
            // The first action's completion comes before the second action starts, which keeps the
            // limit of one.
            Assert.Equal(new[] { "first", "first done", "second" }, new[] { Take(ran), Take(ran), Take(ran) });
            _main.Run(() => manager.CancelAllPendingThreads());

            // Raising the limit starts queued workers at once.
            var both = new CountdownEvent(2);
            _main.Run(() =>
            {
                manager.MaxThreads = 0;
                manager.QueueAction(() => both.Signal(), () => { });
                manager.QueueAction(() => both.Signal(), () => { });
            });
            // With the limit at 0, neither action may start within the wait.
            Assert.False(both.Wait(200));
            _main.Run(() => manager.MaxThreads = 2);
            Assert.True(both.Wait(5000));
        }

        /// <summary>
        /// This waits up to five seconds and then fails the assertion, so a missing item does not
        /// hang the test.
        /// </summary>
        static T Take<T>(BlockingCollection<T> items)
        {
            T item;
            Assert.True(items.TryTake(out item, 5000));
            return item;
        }

        /// <summary>
        /// Waits for its gate, then reports progress in steps unless cancelled.
        /// </summary>
        class StepsTask : WorkerTask
        {
            readonly int _count;
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim();
            /// <summary>
            /// Counts the steps taken. The for loop bumps it after each progress report, so a
            /// cancel before the first check leaves it at 0.
            /// </summary>
            public int Steps;
            public int ThreadId;

            public StepsTask(int count)
            {
                _count = count;
            }

            public override void Execute(ITaskCancellation p_cancel)
            {
                // Recorded before waiting on the gate, so the test can compare it with the loop
                // thread once the task has completed.
                ThreadId = Thread.CurrentThread.ManagedThreadId;
                Gate.Wait();
                for (int i = 1; i <= _count && !p_cancel.IsCancellationRequested; i++, Steps++)
                    OnTaskProgressChanged(100f * i / _count);
            }
        }

        /// <summary>
        /// A thread with a synchronization context that runs what is posted to it in order.
        /// </summary>
        sealed class MainLoop : SynchronizationContext, IDisposable
        {
            /// <summary>
            /// Holds actions from Post and Run; the single loop thread runs them in the order they
            /// were added.
            /// </summary>
            readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
            public readonly int ThreadId;

            public MainLoop()
            {
                var thread = new Thread(() =>
                {
                    // Makes this object the current context on the loop thread, so code there that
                    // posts back to its context lands in this queue.
                    SetSynchronizationContext(this);
                    foreach (var action in _queue.GetConsumingEnumerable())
                        action();
                }) { IsBackground = true };
                thread.Start();
                ThreadId = thread.ManagedThreadId;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Add(() => d(state));
            }

            /// <summary>
            /// Blocks the calling thread until the action has run on the loop thread, failing after
            /// five seconds.
            /// </summary>
            public void Run(Action action)
            {
                var done = new ManualResetEventSlim();
                _queue.Add(() => { action(); done.Set(); });
                Assert.True(done.Wait(5000));
            }

            public void Dispose()
            {
                _queue.CompleteAdding();
            }
        }
    }
}
