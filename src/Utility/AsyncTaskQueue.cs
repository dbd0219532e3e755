/*
 * Keeps one shared queue of loading jobs in two lists: Add puts a job in waiting, and Pump moves
 * the best waiting job into loading and starts it until the running limit is reached. Run awaits
 * each job, drops it from loading, pumps again and calls CheckIdle. CheckIdle is reached from Run
 * and Remove, and it resolves the LoadingTask source and calls the Completed handlers once both
 * lists are empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Utility
{
    /// <summary>
    /// Runs loading jobs a few at a time (GameConfig.AsyncTaskQueueCount). A waiting job of higher
    /// Priority goes first, then the one nearest the player; a job out of the camera's view counts
    /// GameConfig.InvisibleObjectTaskWeight times as far. Completed is heard once, as soon as no
    /// job waits or runs (at once when the queue is idle already); LoadingTask finishes then too.
    /// </summary>
    public class AsyncTaskQueue
    {
        /// <summary>
        /// Created on first access of Instance.
        /// </summary>
        private static AsyncTaskQueue instance;

        private readonly List<IAsyncQueueItem> waiting = new List<IAsyncQueueItem>();
        private readonly List<IAsyncQueueItem> loading = new List<IAsyncQueueItem>();
        /// <summary>
        /// Handlers added while the queue is busy; each is called once at the next idle and then
        /// dropped.
        /// </summary>
        private readonly List<Action> completed = new List<Action>();
        /// <summary>
        /// Made only when LoadingTask is asked for while jobs remain. CheckIdle resolves it and
        /// sets it back to null, so each busy spell gets a fresh source.
        /// </summary>
        private TaskCompletionSource<bool> idle;
        private bool pumping;

        public static AsyncTaskQueue Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AsyncTaskQueue();
                }
                return instance;
            }
        }

        /// <summary>
        /// Jobs waiting and running.
        /// </summary>
        public int Count
        {
            get { return waiting.Count + loading.Count; }
        }

        /// <summary>
        /// Finishes when the queue has run dry.
        /// </summary>
        public Task LoadingTask
        {
            get
            {
                if (Count == 0)
                {
                    return Task.CompletedTask;
                }
                if (idle == null)
                {
                    idle = new TaskCompletionSource<bool>();
                }
                return idle.Task;
            }
        }

        public event Action Completed
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                if (Count == 0)
                {
                    // With nothing queued, the handler runs at once and is not kept, so it will
                    // not fire at a later idle.
                    value();
                }
                else
                {
                    completed.Add(value);
                }
            }
            remove
            {
                completed.Remove(value);
            }
        }

        public void Add(IAsyncQueueItem item)
        {
            if (item == null)
            {
                return;
            }
            // Equal items are not merged, so adding the same work twice queues it twice.
            waiting.Add(item);
            Pump();
        }

        public bool IsWaiting(IAsyncQueueItem item)
        {
            return item != null && waiting.Contains(item);
        }

        public bool IsLoading(IAsyncQueueItem item)
        {
            return item != null && loading.Contains(item);
        }

        /// <summary>
        /// Takes a waiting job off the queue; a running job cannot be stopped.
        /// </summary>
        public void Remove(IAsyncQueueItem item)
        {
            if (item != null && waiting.Remove(item))
            {
                // Removing the last waiting job while none runs makes the queue idle, so
                // completion fires here.
                CheckIdle();
            }
        }

        private void Pump()
        {
            // A job that finishes at once would otherwise start the next one from inside this
            // loop, one level deeper each time.
            if (pumping)
            {
                return;
            }
            pumping = true;
            try
            {
                // A zero or negative setting still allows one job. With a setting of 3 and five
                // jobs waiting, three start and two wait.
                int limit = Math.Max(1, GameConfig.AsyncTaskQueueCount);
                while (loading.Count < limit && waiting.Count > 0)
                {
                    IAsyncQueueItem item = TakeNext();
                    loading.Add(item);
                    Run(item);
                }
            }
            finally
            {
                pumping = false;
            }
        }

        private IAsyncQueueItem TakeNext()
        {
            // Distances are measured from the live player, else from the saved player position,
            // else from the origin.
            Vector3 reference = Game.PlayerFSM != null && Game.PlayerFSM.Player != null
                ? Game.PlayerFSM.Player.transform.position
                : Game.PlayData != null ? Game.PlayData.PlayerPostioion : Vector3.zero;
            Camera camera = Camera.main;

            int best = -1;
            int bestPriority = int.MinValue;
            float bestCost = float.MaxValue;
            for (int i = 0; i < waiting.Count; i++)
            {
                IAsyncQueueItem item = waiting[i];
                int priority = (int)item.Priority;
                float cost = Vector3.Distance(item.Position, reference);
                // A negative dot product puts the job behind the camera. With equal priority and a
                // weight of 3, a job 10 ahead costs 10 and a job 4 behind costs 12, so the one
                // ahead goes first.
                if (camera != null && Vector3.Dot(camera.transform.forward, item.Position - camera.transform.position) < 0f)
                {
                    cost *= GameConfig.InvisibleObjectTaskWeight;
                }
                // Strict comparisons keep the earliest of equally ranked jobs. Pump calls this
                // only while waiting is non-empty, so best is always set.
                if (best < 0 || priority > bestPriority || (priority == bestPriority && cost < bestCost))
                {
                    best = i;
                    bestPriority = priority;
                    bestCost = cost;
                }
            }
            IAsyncQueueItem next = waiting[best];
            waiting.RemoveAt(best);
            return next;
        }

        private async void Run(IAsyncQueueItem item)
        {
            try
            {
                // A throw from Execute or a faulted task is logged, and the job still leaves
                // loading so its slot is freed.
                Task task = item.Execute();
                if (task != null)
                {
                    await task;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(item + " failed: " + e);
            }
            loading.Remove(item);
            // The freed slot is refilled before the idle check, so CheckIdle sees an empty queue
            // only when nothing waits either.
            Pump();
            CheckIdle();
        }

        private void CheckIdle()
        {
            if (Count > 0)
            {
                return;
            }
            var source = idle;
            // Cleared before resolving, so code resumed by the task that adds jobs and asks
            // LoadingTask again gets a new source, not the finished one.
            idle = null;
            source?.TrySetResult(true);

            // Copied and cleared first so a handler can subscribe or unsubscribe while the list is
            // walked. A handler's exception is logged and the rest still run.
            var handlers = completed.ToArray();
            completed.Clear();
            foreach (Action handler in handlers)
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
            }
        }
    }
}
