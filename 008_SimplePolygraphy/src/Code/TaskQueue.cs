using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SimplePolygraphy.Code
{
    /// <summary>
    /// Background tasks keyed by id: one task per id at a time; a new task of an id runs after the one before it.
    /// </summary>
    public class TaskQueue
    {
        private class Entry
        {
            public Task Task;
            public CancellationTokenSource Cancellation;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, Entry> _tasks = new Dictionary<string, Entry>();

        public Task AddTask(string id, Action action)
        {
            lock (_lock)
            {
                var cancellation = new CancellationTokenSource();
                var token = cancellation.Token;
                Action run = () =>
                {
                    if (!token.IsCancellationRequested)
                        action();
                };

                var task = _tasks.TryGetValue(id, out var previous)
                    ? previous.Task.ContinueWith(_ => run(), TaskScheduler.Default)
                    : Task.Factory.StartNew(run);

                var entry = new Entry {Task = task, Cancellation = cancellation};
                _tasks[id] = entry;
                task.ContinueWith(_ => Remove(id, entry), TaskScheduler.Default);
                return task;
            }
        }

        /// <summary>Cancels the task of the id if it has not started yet and waits until it ends.</summary>
        public void CancelAndWait(string id)
        {
            Entry entry;
            lock (_lock)
            {
                if (!_tasks.TryGetValue(id, out entry))
                    return;
                entry.Cancellation.Cancel();
            }
            Wait(entry.Task);
        }

        public void WaitAll()
        {
            WaitAll(id => true);
        }

        public void WaitAll(Func<string, bool> idFilter)
        {
            Task[] tasks;
            lock (_lock)
                tasks = _tasks.Where(p => idFilter(p.Key)).Select(p => p.Value.Task).ToArray();
            foreach (var task in tasks)
                Wait(task);
        }

        private void Remove(string id, Entry entry)
        {
            lock (_lock)
            {
                if (_tasks.TryGetValue(id, out var current) && current == entry)
                    _tasks.Remove(id);
            }
        }

        private static void Wait(Task task)
        {
            try
            {
                task.Wait();
            }
            catch (AggregateException)
            {
                // The task's own code reports its errors.
            }
        }
    }
}
