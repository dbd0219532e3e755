// Stand-in for the Unity engine: the registry of live objects, the messages, the frame loop,
// coroutines, Invoke, destruction and the main-thread SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class Engine
    {
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int PlaceholderDepth = 3;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<float, Object>> destroyQueue = new List<KeyValuePair<float, Object>>();
        private static readonly List<Action> endOfFrame = new List<Action>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<Func<bool>> waits = new List<Func<bool>>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static int placeholderDepth;

        internal static readonly MainThreadContext Context = new MainThreadContext();

        private class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
            public float repeat;
        }

        internal static IEnumerable<GameObject> AllObjects() => objects.Where(o => !o.destroyed).ToArray();

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void Reset()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            endOfFrame.Clear();
            invokes.Clear();
            waits.Clear();
            Context.Clear();
        }

        // ---- messages -------------------------------------------------------------------------

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = type.FullName + "::" + name;
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(AllInstance).Where(x => x.Name == name && !x.IsAbstract)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            methods[key] = m;
            return m;
        }

        internal static object Call(Component target, string message, params object[] args)
        {
            var m = FindMethod(target.GetType(), message);
            if (m == null) return null;
            var ps = m.GetParameters();
            if (ps.Length > args.Length) return null;
            try
            {
                var result = m.Invoke(target, ps.Length == 0 ? null : args.Take(ps.Length).ToArray());
                if (result is IEnumerator routine && target is MonoBehaviour mb && message == "Start") StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void SendMessage(GameObject go, string message, object value)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour) Call(c, message, value);
        }

        private static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            behaviours.Add(mb);
            Call(mb, "Awake");
        }

        private static void Enable(MonoBehaviour mb)
        {
            if (mb.enableCalled || mb.destroyed) return;
            mb.enableCalled = true;
            Call(mb, "OnEnable");
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            Call(mb, "OnDisable");
        }

        // ---- components and activation --------------------------------------------------------

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null) go.AddComponent(t);
            if (type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("Cannot add component of abstract type " + type.Name);
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = go;
            go.components.Add(c);
            FillSerializedFields(c);
            if (c is MonoBehaviour mb && go.activeInHierarchy && !c.destroyed)
            {
                Awake(mb);
                if (mb.isActiveAndEnabled) Enable(mb);
            }
            return c;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(AllInstance))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        yield return f;
        }

        /// <summary>
        /// As the engine does for serialized fields: strings, arrays, lists and UnityEvents start empty; a null
        /// Component or GameObject reference gets a blank placeholder child named after the field (a UI
        /// object under a UI object), and a null reference to an asset that can be blank (IBlankAsset) a blank asset.
        /// </summary>
        private static void FillSerializedFields(Component c)
        {
            foreach (var f in SerializedFields(c.GetType()))
            {
                var type = f.FieldType;
                if (f.GetValue(c) != null && !(f.GetValue(c) is Object o && !o)) continue;
                if (type == typeof(string)) f.SetValue(c, "");
                else if (type.IsArray) f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(type));
                else if (typeof(IBlankAsset).IsAssignableFrom(type) || typeof(Events.UnityEventBase).IsAssignableFrom(type) && !type.IsAbstract)
                    f.SetValue(c, Activator.CreateInstance(type));
                else if (placeholderDepth < PlaceholderDepth && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && !type.IsAbstract)
                {
                    // Unity leaves an unassigned reference field null and builds no object for it.
                    // Here a child object named after the field stands in for it. Adding that
                    // child's component fills its own fields in turn, so placeholderDepth caps the
                    // nesting at three levels; below that, a reference field stays null.
                    placeholderDepth++;
                    try
                    {
                        // Under a UI object, the placeholder is a UI object too.
                        var child = c.transform is RectTransform ? new GameObject(f.Name, typeof(RectTransform)) : new GameObject(f.Name);
                        child.transform.SetParent(c.transform, false);
                        f.SetValue(c, type == typeof(GameObject) ? (object)child : child.AddComponent(type));
                    }
                    finally
                    {
                        placeholderDepth--;
                    }
                }
            }
        }

        internal static HashSet<GameObject> ActiveSnapshot(GameObject go)
        {
            var set = new HashSet<GameObject>();
            Walk(go, g => { if (g.activeInHierarchy) set.Add(g); });
            return set;
        }

        private static void Walk(GameObject go, Action<GameObject> action)
        {
            action(go);
            foreach (var child in go.transform.children.ToArray()) Walk(child.gameObject, action);
        }

        internal static void ActivationChanged(GameObject go, HashSet<GameObject> before)
        {
            Walk(go, g =>
            {
                bool now = g.activeInHierarchy;
                if (now && !before.Contains(g))
                {
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                    {
                        if (!g.activeInHierarchy || mb.destroyed) continue;
                        if (!mb.awoken) Awake(mb);
                        if (mb.isActiveAndEnabled) Enable(mb);
                    }
                }
                else if (!now && before.Contains(g))
                {
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                    {
                        Disable(mb);
                        StopAllCoroutines(mb);
                    }
                }
            });
        }

        internal static void EnabledChanged(Behaviour b, bool wasLive)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (!wasLive && mb.isActiveAndEnabled)
            {
                if (!mb.awoken) Awake(mb);
                Enable(mb);
            }
            else if (wasLive && !mb.isActiveAndEnabled) Disable(mb);
        }

        // ---- destruction ----------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float at) => destroyQueue.Add(new KeyValuePair<float, Object>(at, obj));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.owner.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
                if (mb.awoken) Call(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        // ---- instantiation --------------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneAsset();

            var map = new Dictionary<Object, Object>();
            var root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            root.SetActive(source.activeSelf);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.SetActive(false);
            map[source] = go;
            map[source.transform] = go.transform;
            go.tag = source.tag;
            go.layer = source.layer;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
                childCopy.SetActive(child.gameObject.activeSelf);
            }
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledRaw = b.enabled;
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, Remap(f.GetValue(from), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }

        // ---- coroutines -----------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Finish(co);
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waiting = current;
                co.waitFrame = Time.frameCount;
                if (current is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        private static bool Ready(Coroutine co, bool endOfFramePhase)
        {
            var w = co.waiting;
            if (w is WaitForEndOfFrame) return endOfFramePhase;
            if (endOfFramePhase) return false;
            if (w is CustomYieldInstruction custom) return !custom.keepWaiting;
            if (w is Coroutine other) return other.done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is WaitForSeconds) return Time.time >= co.resumeAt - 1e-5f;
            return Time.frameCount > co.waitFrame;
        }

        private static void RunCoroutines(bool endOfFramePhase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    Finish(co);
                    continue;
                }
                if (!Ready(co, endOfFramePhase)) continue;
                co.waiting = null;
                Advance(co);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, object routine)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == owner && (co == routine || co.root == routine || (routine is string s && co.method == s))) Finish(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.ToArray())
                if (ReferenceEquals(co.owner, owner)) Finish(co);
        }

        // ---- Invoke ---------------------------------------------------------------------------

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method) => invokes.Any(i => i.owner == owner && i.method == method);

        private static void RunInvokes()
        {
            foreach (var entry in invokes.ToArray())
            {
                if (Time.time < entry.at - 1e-5f) continue;
                if (!entry.owner)
                {
                    invokes.Remove(entry);
                    continue;
                }
                if (entry.repeat > 0) entry.at += entry.repeat;
                else invokes.Remove(entry);
                if (entry.owner.gameObject.activeInHierarchy) Call(entry.owner, entry.method);
            }
        }

        // ---- the frame ------------------------------------------------------------------------

        internal static void AtEndOfFrame(Action action) => endOfFrame.Add(action);

        /// <summary>Asked once a frame, before the posted continuations run, until it answers true.</summary>
        internal static void EachFrameUntil(Func<bool> done) => waits.Add(done);

        internal static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            Time.Advance();
            Input.BeginFrame();

            foreach (var mb in behaviours.ToArray())
            {
                if (mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Call(mb, "Start");
            }
            // FixedUpdate is sent exactly once a frame here, followed by one physics step. Unity
            // instead runs it zero or more times a frame, as many as whole fixed timesteps fit
            // into the time that has passed.
            Each("FixedUpdate");
            Physics.Simulate();
            Physics.SendTriggerMessages();
            Each("Update");
            RunInvokes();
            RunCoroutines(false);
            foreach (var wait in waits.ToArray()) if (wait()) waits.Remove(wait);
            Context.Drain();
            Each("LateUpdate");
            GUI.Pass(() => Each("OnGUI"));

            RunCoroutines(true);
            var actions = endOfFrame.ToArray();
            endOfFrame.Clear();
            foreach (var action in actions) action();
            foreach (var pair in destroyQueue.ToArray())
            {
                if (Time.time < pair.Key - 1e-5f) continue;
                destroyQueue.Remove(pair);
                DestroyNow(pair.Value);
            }
            Input.EndFrame();
        }

        internal static void Each(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled && FindMethod(mb.GetType(), message) != null) Call(mb, message);
        }
    }

    /// <summary>An engine asset whose missing data is replaced by a blank one in serialized fields.</summary>
    internal interface IBlankAsset { }

    /// <summary>The main thread's SynchronizationContext: what is posted runs in the frame loop, as in the engine.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> queue = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));

        /// <summary>
        /// Send always runs the callback at once on the calling thread. Unity's main-thread context
        /// does this only on the main thread; from another thread it queues the call for the main
        /// thread and waits for it to finish.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        internal void Clear()
        {
            while (queue.TryDequeue(out _)) { }
        }

        /// <summary>Runs what was posted before this frame's drain; what those post in turn waits for the next frame.</summary>
        internal void Drain()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
            {
                try
                {
                    item.Key(item.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
