using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Animation;
using Fenratro.Resource;
using Fenratro.Utility;
using Fenratro.Utility.Pool;
using DG.Tweening;
using UnityEngine;

namespace Fenratro.Events
{
    /// <summary>
    /// The game's event hub. Send hands an event to the global handler of its type and to every
    /// listener added for its type (or a base type of it). A queued send is delivered on the next
    /// frame, after the current work (an open talk, a running trigger) has finished. The router
    /// owns the global handlers of talks, sounds, inventory changes, hints, effects and object
    /// creation.
    /// </summary>
    public class EventRouter : IEventRouter
    {
        private readonly Dictionary<Type, IEventListener> globals = new Dictionary<Type, IEventListener>();
        private readonly Dictionary<Type, List<IEventListener>> listeners = new Dictionary<Type, List<IEventListener>>();
        private readonly List<EventArgs> queue = new List<EventArgs>();
        private readonly UpdaterManager updater;

        /// <summary>
        /// Spawns the effects of EffectEventArgs.
        /// </summary>
        public EffectEventHandler EffectHandler { get; }

        /// <summary>
        /// Loads the objects of CreateObjectEventArgs, in order of priority.
        /// </summary>
        public ObjectEventHandler ObjectHandler { get; }

        public EventRouter(IResourceProvider resource, UpdaterManager updater)
        {
            this.updater = updater;
            EffectHandler = new EffectEventHandler(this, resource);
            ObjectHandler = new ObjectEventHandler(this);
            new TalkEventHandler(this);
            new SoundEventHandler(this, resource);
            new InventoryItemEventHandler(this);
            new HintEventHandler(this);
        }

        public void Send<T>(T e, bool queued = false) where T : EventArgs
        {
            if (e == null)
            {
                return;
            }

            if (queued)
            {
                queue.Add(e);
                // One flush per frame delivers everything queued in it, in order.
                if (queue.Count == 1)
                {
                    updater.Frame.RunOnce(Flush);
                }
                return;
            }

            Dispatch(e);
        }

        public void AddListener(IEventListener listener)
        {
            foreach (var type in ListenedTypes(listener))
            {
                if (!listeners.TryGetValue(type, out var list))
                {
                    list = new List<IEventListener>();
                    listeners.Add(type, list);
                }
                if (!list.Contains(listener))
                {
                    list.Add(listener);
                }
            }
        }

        public void RemoveListener(IEventListener listener)
        {
            foreach (var type in ListenedTypes(listener))
            {
                if (listeners.TryGetValue(type, out var list))
                {
                    list.Remove(listener);
                }
            }
        }

        internal void SetGlobalHandler(Type type, IEventListener handler)
        {
            globals[type] = handler;
        }

        private static IEnumerable<Type> ListenedTypes(IEventListener listener)
        {
            return listener.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEventListener<>))
                .Select(i => i.GetGenericArguments()[0]);
        }

        private void Flush()
        {
            var events = queue.ToArray();
            queue.Clear();
            foreach (var e in events)
            {
                Dispatch(e);
            }
        }

        private void Dispatch(EventArgs e)
        {
            for (var type = e.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (globals.TryGetValue(type, out var handler))
                {
                    Call(handler, e);
                }
                if (listeners.TryGetValue(type, out var list))
                {
                    // A copy, so a listener may remove itself while it is called.
                    foreach (var listener in list.ToArray())
                    {
                        Call(listener, e);
                    }
                }
            }
        }

        /// <summary>
        /// A listener that throws is logged; the others still get the event.
        /// </summary>
        private static void Call(IEventListener listener, EventArgs e)
        {
            try
            {
                listener.OnEvent(e);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Spawns an effect prefab (GameConfig.EffectPrefabPathFormat) on the source, or on each
        /// target, or flying between them, and destroys it after its duration (0 keeps it).
        /// </summary>
        public class EffectEventHandler : GlobalEventHandler<EffectEventArgs>
        {
            /// <summary>
            /// Called with each effect before it is placed, so the running state can fill in what
            /// the sender cannot know, such as the battle's targets.
            /// </summary>
            public event Action<EffectEventArgs> EffectPostProcess;

            private readonly IResourceProvider resource;

            public EffectEventHandler(EventRouter router, IResourceProvider resource) : base(router)
            {
                this.resource = resource;
            }

            public override void OnEvent(EffectEventArgs e)
            {
                if (e == null || e.PrefabPath.IsNullOrEmpty())
                {
                    return;
                }

                EffectPostProcess?.Invoke(e);

                var prefab = resource.Load<GameObject>(string.Format(GameConfig.EffectPrefabPathFormat, e.PrefabPath));
                if (prefab == null)
                {
                    Logger.LogError("找不到特效 " + e.PrefabPath);
                    return;
                }

                var source = e.Source != null ? AttachPoint(e.Source, e.ParentPath, e.ParentAttachPoint) : null;
                if ((e.IsOnTarget || e.IsEmitter) && e.Target.HasData())
                {
                    foreach (var target in e.Target.Where(t => t != null))
                    {
                        var point = AttachPoint(target, e.AttachPointPath, e.TargetAttachPoint);
                        if (e.IsEmitter)
                        {
                            Emit(prefab, e, source ?? point, point);
                        }
                        else
                        {
                            Place(prefab, e, point);
                        }
                    }
                }
                else
                {
                    Place(prefab, e, source);
                }
            }

            /// <summary>
            /// An animal's named attach point, else the child at the path, else the object itself.
            /// </summary>
            private static Transform AttachPoint(GameObject obj, string path, AnimalAttachPoint point)
            {
                var animal = obj.GetComponent<AnimalEffectPoint>();
                if (animal != null)
                {
                    return animal.GetAttachPointTransform(point);
                }
                if (!path.IsNullOrEmpty())
                {
                    var child = obj.transform.Find(path);
                    if (child != null)
                    {
                        return child;
                    }
                }
                return obj.transform;
            }

            private static void Place(GameObject prefab, EffectEventArgs e, Transform parent)
            {
                var effect = prefab.Instantiate();
                var t = effect.transform;
                var rotation = Quaternion.Euler(e.Rotation);
                if (parent == null)
                {
                    t.position = e.Position;
                    t.rotation = rotation;
                }
                else if (e.IgnoreParent)
                {
                    t.position = parent.TransformPoint(e.Position);
                    t.rotation = e.IgnoreParentRotation ? rotation : parent.rotation * rotation;
                }
                else
                {
                    t.SetParent(parent, false);
                    t.localPosition = e.Position;
                    t.localRotation = rotation;
                    if (e.IgnoreParentRotation)
                    {
                        t.rotation = rotation;
                    }
                }
                t.localScale = e.Scale;
                Expire(effect, e.Duration);
            }

            /// <summary>
            /// Flies the effect from one point to the other over its duration (reversed by
            /// IsEmitReverse), facing where it goes when IsEmitForward, and removes it on arrival.
            /// </summary>
            private static void Emit(GameObject prefab, EffectEventArgs e, Transform from, Transform to)
            {
                if (e.IsEmitReverse)
                {
                    var swap = from;
                    from = to;
                    to = swap;
                }
                var effect = prefab.Instantiate();
                var t = effect.transform;
                var start = from.TransformPoint(e.Position);
                t.position = start;
                t.rotation = Quaternion.Euler(e.Rotation);
                t.localScale = e.Scale;
                if (e.IsEmitForward && to.position != start)
                {
                    t.rotation = Quaternion.LookRotation(to.position - start);
                }
                DOTween.To(() => 0f, x =>
                {
                    if (effect != null && to != null)
                    {
                        t.position = Vector3.Lerp(start, to.position, x);
                    }
                }, 1f, e.Duration).OnComplete(() =>
                {
                    if (effect != null)
                    {
                        effect.Destroy();
                    }
                });
            }

            private static void Expire(GameObject effect, float duration)
            {
                if (duration > 0f)
                {
                    UnityEngine.Object.Destroy(effect, duration);
                }
            }
        }

        /// <summary>
        /// Takes the objects asked for by CreateObjectEventArgs from the object pool one at a time,
        /// the highest priority (LevelOne) first, and hands each to its Completed callback (null
        /// when the load failed). AllObjectCompleted fires each time the queue runs empty.
        /// </summary>
        public class ObjectEventHandler : GlobalEventHandler<CreateObjectEventArgs>
        {
            public event Action AllObjectCompleted;

            private readonly List<CreateObjectEventArgs> pending = new List<CreateObjectEventArgs>();
            private bool loading;

            public bool IsLoading => loading || pending.Count > 0;

            public ObjectEventHandler(EventRouter router) : base(router)
            {
            }

            public override void OnEvent(CreateObjectEventArgs e)
            {
                if (e == null)
                {
                    return;
                }
                pending.Add(e);
                if (!loading)
                {
                    LoadAll();
                }
            }

            private async void LoadAll()
            {
                loading = true;
                while (pending.Count > 0)
                {
                    // OrderBy is stable, so requests of one priority keep their order.
                    var next = pending.OrderBy(p => p.Priority).First();
                    pending.Remove(next);

                    GameObject obj = null;
                    if (!next.Path.IsNullOrEmpty())
                    {
                        try
                        {
                            obj = await ObjectPoolManager.Instance.GetObjectFromPoolAsync(next.Path);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                    }

                    try
                    {
                        next.Completed?.Invoke(obj);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                loading = false;
                AllObjectCompleted?.Invoke();
            }
        }
    }
}
