using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Utility
{
    /// <summary>
    /// Starts registered loads from the next frame on: of each kind, the nearest waiting load while
    /// fewer than GameConfig.AsyncTaskQueueCount of that kind are building. A load counts as built
    /// when its OnCompele is called, when it is unregistered, or when it has not reported for
    /// StallSeconds (so one broken load cannot hold back its kind). Preloaders are recycled.
    /// </summary>
    public class WorldPreLoader : IWorldPreLoader
    {
        /// <summary>
        /// How long a started load may go without OnCompele before the next one of its kind starts.
        /// </summary>
        private const float StallSeconds = 10f;

        private static WorldPreLoader current;

        private readonly UpdaterManager updater;
        private readonly Dictionary<PreLoaderType, List<Preloader>> waiting = new Dictionary<PreLoaderType, List<Preloader>>();
        private readonly Dictionary<PreLoaderType, List<Preloader>> building = new Dictionary<PreLoaderType, List<Preloader>>();
        private readonly HashSet<Preloader> used = new HashSet<Preloader>();
        private readonly Stack<Preloader> unused = new Stack<Preloader>();
        private bool pumpPending;
        private bool stallCheckPending;

        public WorldPreLoader(UpdaterManager updater)
        {
            this.updater = updater;
            current = this;
        }

        /// <summary>
        /// Preloaders of the kind in use (used), or recycled ones waiting for reuse (not used;
        /// the kind is not told apart then).
        /// </summary>
        public static int GetPoolCount(PreLoaderType type, bool used)
        {
            if (current == null)
            {
                return 0;
            }
            if (!used)
            {
                return current.unused.Count;
            }
            int count = 0;
            foreach (Preloader loader in current.used)
            {
                if (type == PreLoaderType.All || loader.Type == type)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Loads of the kind still waiting to start.
        /// </summary>
        public static int GetPreloadCount(PreLoaderType type)
        {
            if (current == null)
            {
                return 0;
            }
            List<Preloader> list;
            return current.waiting.TryGetValue(type, out list) ? list.Count : 0;
        }

        public Preloader Registered(PreLoaderType type, float distance, Action load)
        {
            Preloader loader = unused.Count > 0 ? unused.Pop() : new Preloader();
            loader.Type = type;
            loader.Distance = distance;
            loader.Load = load;
            loader.StartTime = -1f;
            loader.Done = false;
            loader.OnCompele = () => Complete(loader);
            used.Add(loader);
            List(waiting, type).Add(loader);
            SchedulePump();
            return loader;
        }

        public void UnRegistered(Preloader loader)
        {
            if (loader == null || !used.Remove(loader))
            {
                return;
            }
            List(waiting, loader.Type).Remove(loader);
            if (List(building, loader.Type).Remove(loader))
            {
                SchedulePump();
            }
            loader.OnCompele = null;
            loader.Load = null;
            loader.Done = true;
            unused.Push(loader);
        }

        private void Complete(Preloader loader)
        {
            if (loader.Done)
            {
                return;
            }
            loader.Done = true;
            if (List(building, loader.Type).Remove(loader))
            {
                SchedulePump();
            }
        }

        private void SchedulePump()
        {
            if (pumpPending)
            {
                return;
            }
            pumpPending = true;
            // Started in a later frame, after the caller has kept the returned Preloader.
            updater.Frame.RunOnce(Pump);
        }

        private void Pump()
        {
            pumpPending = false;
            int limit = Math.Max(1, GameConfig.AsyncTaskQueueCount);
            bool stalled = false;
            // A load may register another kind, so the kinds are read from a copy.
            foreach (PreLoaderType type in new List<PreLoaderType>(waiting.Keys))
            {
                List<Preloader> queue = waiting[type];
                List<Preloader> running = List(building, type);
                running.RemoveAll(loader => loader.StartTime >= 0f && Time.time - loader.StartTime > StallSeconds);
                while (running.Count < limit && queue.Count > 0)
                {
                    Preloader next = TakeNearest(queue);
                    next.StartTime = Time.time;
                    running.Add(next);
                    try
                    {
                        next.Load?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Preload " + next.Type + " failed: " + e);
                        Complete(next);
                    }
                }
                stalled |= queue.Count > 0;
            }
            // Loads still waiting behind full kinds are looked at again once a slot may have
            // stalled out.
            if (stalled && !stallCheckPending)
            {
                stallCheckPending = true;
                updater.DelayInvoke(() =>
                {
                    stallCheckPending = false;
                    SchedulePump();
                }, StallSeconds);
            }
        }

        private static Preloader TakeNearest(List<Preloader> queue)
        {
            int nearest = 0;
            for (int i = 1; i < queue.Count; i++)
            {
                if (queue[i].Distance < queue[nearest].Distance)
                {
                    nearest = i;
                }
            }
            Preloader loader = queue[nearest];
            queue.RemoveAt(nearest);
            return loader;
        }

        private static List<Preloader> List(Dictionary<PreLoaderType, List<Preloader>> table, PreLoaderType type)
        {
            List<Preloader> list;
            if (!table.TryGetValue(type, out list))
            {
                list = new List<Preloader>();
                table.Add(type, list);
            }
            return list;
        }
    }
}
