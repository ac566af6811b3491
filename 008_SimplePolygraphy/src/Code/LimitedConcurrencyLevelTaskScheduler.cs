/*
 * Runs tasks on thread pool workers, at most the given number at once. QueueTask appends each task
 * to a shared list and starts a new worker only while fewer than the limit are running. Each
 * worker takes tasks from the front of the list until the list is empty, then gives back its slot.
 * The list and the worker count share one lock, so a task added just as a worker finds the list
 * empty still gets a worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace SimplePolygraphy.Code
{
    /// <summary>
    /// Runs the queued tasks on the thread pool, at most maxDegreeOfParallelism of them at once.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> _queue = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;
        /// <summary>
        /// Counts the workers started and not yet finished. It only grows in QueueTask, under the
        /// lock and after the limit check, so it never exceeds _maxDegreeOfParallelism.
        /// </summary>
        private int _running;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

        protected override void QueueTask(Task task)
        {
            lock (_queue)
            {
                _queue.AddLast(task);
                // At the limit the task just waits in the list, and a running worker will take it
                // in order.
                if (_running >= _maxDegreeOfParallelism)
                    return;
                _running++;
            }
            ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueued(), null);
        }

        private void RunQueued()
        {
            while (true)
            {
                Task next;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        // The count drops in the same lock that saw the list empty, so a task
                        // queued afterwards makes QueueTask start a fresh worker.
                        _running--;
                        return;
                    }
                    next = _queue.First.Value;
                    _queue.RemoveFirst();
                }
                // Runs outside the lock, so other threads can queue or dequeue while the task
                // runs.
                TryExecuteTask(next);
            }
        }

        // Inlining would let a caller's thread exceed the limit.
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override bool TryDequeue(Task task)
        {
            lock (_queue)
                return _queue.Remove(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_queue)
                return _queue.ToArray();
        }
    }
}
