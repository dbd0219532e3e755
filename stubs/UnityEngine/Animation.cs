// Stand-in for the Unity engine: animation keeps the parameters, states and clips the code sets; nothing moves.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class ScriptableObject : Object { }

    /// <summary>A clip asset: its name and length (the curves are art that is not part of this build).</summary>
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
    }

    /// <summary>A curve that interpolates linearly between its keys; a serialized curve starts blank (no keys, value 0).</summary>
    public class AnimationCurve : IBlankAsset
    {
        public AnimationCurve() : this(new Keyframe[0]) { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public Keyframe[] keys { get; set; }

        public float Evaluate(float time)
        {
            var k = keys.OrderBy(x => x.time).ToArray();
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].time)
                    return Mathf.Lerp(k[i - 1].value, k[i].value, Mathf.InverseLerp(k[i - 1].time, k[i].time, time));
            return k[k.Length - 1].value;
        }
    }

    /// <summary>An animator controller asset; a blank one has no clips.</summary>
    public class RuntimeAnimatorController : Object
    {
        /// <summary>The clip that the state of this name plays, or null.</summary>
        internal virtual AnimationClip ClipFor(string stateName) => null;

        internal virtual IEnumerable<AnimationClip> Clips() => Enumerable.Empty<AnimationClip>();
    }

    /// <summary>Replaces the clips of a controller by name; it remembers every override set, also for names the controller lacks.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }

        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        private IEnumerable<AnimationClip> Originals() => runtimeAnimatorController?.Clips() ?? Enumerable.Empty<AnimationClip>();

        public AnimationClip this[string name]
        {
            get => overrides.TryGetValue(name, out var clip) && clip != null ? clip : Originals().FirstOrDefault(c => c.name == name);
            set => overrides[name] = value;
        }

        public AnimationClip this[AnimationClip clip]
        {
            get => this[clip.name];
            set => this[clip.name] = value;
        }

        /// <summary>Each original clip with the clip that overrides it, or null where none does.</summary>
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (var original in Originals())
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(original,
                    this.overrides.TryGetValue(original.name, out var clip) ? clip : null));
        }

        internal override AnimationClip ClipFor(string stateName) => this[stateName];

        internal override IEnumerable<AnimationClip> Clips() =>
            Originals().Select(c => this[c.name]).Concat(overrides.Where(p => p.Value != null && Originals().All(c => c.name != p.Key)).Select(p => p.Value));
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    /// <summary>
    /// Remembers its parameters (a trigger is a bool that stays set until ResetTrigger or Rebind) and
    /// the state last played. A state's time runs with Time.time times speed; its length is that of the
    /// clip the controller gives the state's name, or 1 s where there is none.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private string state;
        private float stateTime, syncedAt;
        private float _speed = 1f;

        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed
        {
            get => _speed;
            set
            {
                Sync();
                _speed = value;
            }
        }

        /// <summary>FNV-1a of the name: the same id for the same name in every run.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (var ch in name) h = (h ^ ch) * 16777619;
                return (int)h;
            }
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => bools[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => bools[id] = false;

        /// <summary>Enters the named state from its start.</summary>
        public void Play(string stateName)
        {
            state = stateName;
            stateTime = 0f;
            syncedAt = Time.time;
        }

        /// <summary>Back to the start: no state and every parameter at its default.</summary>
        public void Rebind()
        {
            floats.Clear();
            bools.Clear();
            state = null;
            stateTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (state == null) return default;
            Sync();
            var clip = runtimeAnimatorController?.ClipFor(state);
            float length = clip != null && clip.length > 0f ? clip.length : 1f;
            return new AnimatorStateInfo { shortNameHash = StringToHash(state), normalizedTime = stateTime / length };
        }

        /// <summary>The clip of the current state, if the controller has one for it.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = state == null ? null : runtimeAnimatorController?.ClipFor(state);
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = clip, weight = 1f } };
        }

        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips)
        {
            clips.Clear();
            clips.AddRange(GetCurrentAnimatorClipInfo(layerIndex));
        }

        /// <summary>The behaviours on the controller's states: state machines are editor data, so there are none here.</summary>
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];

        private void Sync()
        {
            stateTime += (Time.time - syncedAt) * _speed;
            syncedAt = Time.time;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class AnimationState { }

    /// <summary>The legacy animation component: its clips are set in the editor, so a blank one has none.</summary>
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : null;

        /// <summary>False where the component has no clip of that name.</summary>
        public bool Play(string animation) => this[animation] != null;
    }
}
