/*
 * Runs an NPC's schedule by walking a sequence of OutputNode values one node at a time. Execute
 * advances the enumerator and evaluates non-runnable nodes right away with GetValue. It stops at
 * the first IRunnable node and starts it with OnRunnableComplete as its callback. That callback
 * queues the next Execute on the updater, so the schedule proceeds one runnable at a time. When
 * the sequence ends or throws, OnComplete detaches from the enumerator, clears state and raises
 * Completed. Pause, Resume, Reset and Stop act on the current runnable, and a ScheduleEnumerator
 * reports its progress into NodeGUID and NextIndex.
 */
using Artemis;
using Artemis.Interface;
using FileHelpers.Engines;
using Fenratro.Flow;
using System.Collections.Generic;

namespace Fenratro.Features
{
    public class SchedulerComponent : IGameComponent, IComponent
    {
        private UpdaterManager.Updater updater;
        /// <summary>
        /// Null means no schedule is running; OnComplete and Stop both set it back to null.
        /// </summary>
        private IEnumerator<OutputNode> enumerator = null;
        public ActionNode Current { get; set; } = null;
        public event System.Action Completed;
        private Entity owner;
        private string npcId;
        private bool isReset;
        public string SchedulerId { get; set; }

        public int NextIndex { get; set; }

        public string NodeGUID { get; set; }

        /// <summary>
        /// When true, Execute(enumerable) only prepares the enumerator, and the first Resume starts
        /// it.
        /// </summary>
        private bool isIni = false;

        public SchedulerComponent(UpdaterManager.Updater updater)
        {
            this.updater = updater;
        }

        /// <summary>
        /// Rewinds to the first runnable node without starting it. isReset makes the next Resume
        /// call Start instead of Resume. Does nothing until some node has been reached.
        /// </summary>
        public void Reset()
        {
            if (enumerator == null)
                return;

            if (enumerator.Current != null)
            {
                enumerator.Reset();

                if (enumerator.MoveNext())
                {
                    Current = enumerator.Current as ActionNode;

                    // This loop updates Current after each MoveNext. It ends either when
                    // Current is runnable or when the sequence runs out.
                    while (!(Current is IRunnable))
                    {
                        if (!enumerator.MoveNext())
                            break;

                        Current = enumerator.Current as ActionNode;
                    }
                }

                isReset = true;
            }
        }

        /// <summary>
        /// Records the graph's start index, GUID and file name before running. With isIni true, the
        /// run waits for Resume.
        /// </summary>
        public void ExecuteByGraph(ScheduleGraph graph, bool isIni = false)
        {
            this.isIni = isIni;

            NextIndex = graph.StartIndex;

            NodeGUID = graph.StartGUID;

            SchedulerId = graph.FileName;

            Execute(graph);
        }

        private void UpdateIndex(string GUID, int index)
        {
            NodeGUID = GUID;

            NextIndex = index;
        }

        /// <summary>
        /// Unhooks the previous enumerator and stops its runnable before replacing it. Completed is
        /// cleared first, so the stopped node cannot drive the old sequence forward.
        /// </summary>
        public void Execute(IEnumerable<OutputNode> enumerable)
        {
            if (enumerator != null)
            {
                if (enumerator is ScheduleEnumerator s)
                {
                    s.UpdateNext -= UpdateIndex;
                }

                if (enumerator.Current is IRunnable runnable)
                {
                    runnable.Completed = null;
                    runnable.Stop();
                }
            }

            enumerator = enumerable.GetEnumerator();

            if (enumerator is ScheduleEnumerator s1)
            {
                // Keeps NodeGUID and NextIndex in step with the enumerator's position.
                s1.UpdateNext = UpdateIndex;
            }

            if (!isIni)
                Execute();
        }

        /// <summary>
        /// If the current node is not runnable, this retries every 0.5 seconds until Current is
        /// runnable (then pauses it) or becomes null. As an async void method, callers cannot await
        /// it.
        /// </summary>
        public async void Pause()
        {
            if (Current != null && Current is IRunnable runnable)
            {
                // Clearing Completed stops a paused node from advancing the schedule; Resume
                // attaches it again.
                runnable.Completed = null;
                runnable.Pause();
            }
            else if (Current != null)
            {
                await UniRx.Async.UniTask.Delay(System.TimeSpan.FromSeconds(0.5f));

                Pause();
            }
        }

        public void Resume()
        {
            if (enumerator == null)
                return;

            // The first Resume after a deferred ExecuteByGraph starts the sequence instead of
            // resuming a node.
            if (isIni)
            {
                Execute();
                isIni = false;
                return;
            }

            if (Current != null && Current is IRunnable runnable)
            {
                runnable.Completed = OnRunnableComplete;

                // After Reset, the rewound node has not started yet, so it gets Start rather than
                // Resume.
                if (isReset)
                {
                    runnable.Start();
                    isReset = false;
                }
                else
                    runnable.Resume();
            }
            else if (Current != null)
            {
                Logger.LogError(npcId + "的排程 Current = " + Current + "\n是否為 Runable = " + (Current is IRunnable));
            }
        }

        /// <summary>
        /// Evaluates leading non-runnable nodes synchronously and rechecks enumerator after each
        /// GetValue, ending the schedule if it has been cleared. Any exception from a node ends the
        /// schedule through OnComplete.
        /// </summary>
        private void Execute()
        {
            if (enumerator == null)
            {
                Logger.Log(npcId + "  已經停止排成 out " + SchedulerId);
                OnComplete();
                return;
            }

            if (enumerator.MoveNext())
            {
                Current = enumerator.Current as ActionNode;

                while (!(Current is IRunnable))
                {
                    try
                    {
                        Current.GetValue();

                        if (enumerator == null)
                        {
                            OnComplete();
                            break;
                        }
                        enumerator.MoveNext();
                    }
                    catch (System.Exception e)
                    {
                        Logger.LogError("排成中 壞了  問題 :  " + e);
                        OnComplete();
                        break;
                    }

                    if (enumerator == null)
                    {
                        Logger.LogError(npcId + "   為何你壞了 in");
                        OnComplete();
                        return;
                    }

                    Current = enumerator.Current as ActionNode;

                    if (Current == null)
                    {
                        OnComplete();
                        return;
                    }
                }

                if (Current != null)
                {
                    var runnable = Current as IRunnable;

                    runnable.Completed = OnRunnableComplete;
                    runnable.Start();
                }
            }
            else
            {
                OnComplete();
            }
        }

        /// <summary>
        /// Stops the current runnable and clears progress: NextIndex becomes -1, and the id and
        /// GUID become empty. Completed is not raised.
        /// </summary>
        public void Stop()
        {
            if (Current is IRunnable runnable)
            {
                runnable.Stop();

                updater.Remove(Execute);
            }

            enumerator = null;
            Current = null;
            SchedulerId = string.Empty;
            NodeGUID = string.Empty;
            NextIndex = -1;
        }

        /// <summary>
        /// Ignored once Stop or OnComplete has cleared Current. The next Execute is handed to the
        /// updater's RunOnce instead of being called directly.
        /// </summary>
        private void OnRunnableComplete()
        {
            if (Current == null)
                return;

            var runnable = Current as IRunnable;
            runnable.Completed = null;

            updater.RunOnce(Execute);

            if (enumerator == null)
            {
                var id = owner?.GetComponent<NpcObjectComponent>().Npc.Id;
                Logger.LogError(npcId + "  為何你壞了 complete");
                OnComplete();
            }
        }

        /// <summary>
        /// Detaches progress reporting and clears state before raising Completed. Exceptions thrown
        /// by handlers are logged and not rethrown.
        /// </summary>
        private void OnComplete()
        {
            if (enumerator is ScheduleEnumerator s)
            {
                s.UpdateNext -= UpdateIndex;
            }

            enumerator = null;
            Current = null;
            try
            {
                Completed?.Invoke();
            }
            catch (System.Exception e)
            {
                Logger.LogError(npcId + "Completed 壞了? " + e);
            }
        }

        /// <summary>
        /// Caches the NPC id for log messages. It stays null when the entity has no
        /// NpcObjectComponent or NPC.
        /// </summary>
        public void OnEnabled(Entity e)
        {
            owner = e;
            var component = owner.GetComponent<NpcObjectComponent>();
            if (component != null)
                if (component.Npc != null)
                    npcId = component.Npc.Id;
        }

        public void OnDisabled(Entity e)
        {

        }
    }
}
