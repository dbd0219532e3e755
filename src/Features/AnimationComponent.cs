/*
 * Wraps a Unity Animator in components that swap clips through an AnimatorOverrideController and
 * set animator parameters by cached hash. The base constructor copies the animator's existing
 * override controller, records its clip pairs, applies any extra clips and installs the copy.
 * Subclasses that reapply those recorded pairs lay each new batch of overrides over the recorded
 * mapping. NPC, player and battle variants expose typed parameter properties. The NPC and talk
 * components play clip sequences by chaining timers or completion callbacks. Billboard components
 * show a UI prefab for an entity and can remove themselves after a set duration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Fenratro.UI;
using Fenratro.FSM;
using Fenratro.FSM.Main;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;
using Fenratro.Animation;
using Fenratro.Resource;
using Fenratro.Platform;
using BehaviourMachine;

namespace Fenratro.Features
{
    /// <summary>
    /// The constructor reads overrides from the animator's current runtimeAnimatorController cast
    /// to AnimatorOverrideController, so it expects an override controller to be installed there
    /// already.
    /// </summary>
    public abstract class AnimationComponent : IGameComponent
    {
        public Animator Animator { get; protected set; }

        /// <summary>
        /// The copy installed on the animator; every clip swap goes through it rather than through
        /// the source controller.
        /// </summary>
        protected AnimatorOverrideController controller;

        /// <summary>
        /// Pairs of (original clip, override clip) read from the source controller at construction;
        /// a null Value means that slot had no override there.
        /// </summary>
        protected List<KeyValuePair<AnimationClip, AnimationClip>> originalClips
            = new List<KeyValuePair<AnimationClip, AnimationClip>>();

        /// <summary>
        /// Reads or replaces the override for the clip with that original name; for example,
        /// this["Custom"] = clip changes what plays wherever the clip named Custom is used.
        /// </summary>
        public AnimationClip this[string index]
        {
            get => controller[index];
            set => controller[index] = value;
        }

        public AnimationComponent(Animator animator, params (string, AnimationClip)[] overrideClips)
        {
            this.Animator = animator;
            var original = animator.runtimeAnimatorController as AnimatorOverrideController;
            // Filled before any override is applied, so a subclass Override can already restore
            // these pairs.
            original.GetOverrides(originalClips);
            controller = new AnimatorOverrideController(original);
            // This is a virtual call, so a subclass Override runs here; fields assigned in a
            // subclass constructor body are not yet set at this point.
            Override(overrideClips);
            // The copy is installed only after the overrides are written, so the animator starts
            // with the final clip set.
            animator.runtimeAnimatorController = controller;
        }

        /// <summary>
        /// Applies the pairs in order, so when a name repeats the last pair wins; null or empty
        /// input changes nothing.
        /// </summary>
        protected virtual void Override(params (string, AnimationClip)[] overrideClips)
        {
            if (overrideClips == null || overrideClips.Length == 0)
            {
                return;
            }
            for (int i = 0; i < overrideClips.Length; i++)
            {
                controller[overrideClips[i].Item1] = overrideClips[i].Item2;
            }
        }

        #region IGameComponent

        public virtual void OnEnabled(Artemis.Entity e) { }
        public virtual void OnDisabled(Artemis.Entity e) { }

        #endregion
    }

    /// <summary>
    /// Reapplies the recorded original overrides before each new batch and rebinds the animator
    /// once construction is done.
    /// </summary>
    public abstract class OverrideOrignalAnimationComponent : AnimationComponent
    {
        public OverrideOrignalAnimationComponent(Animator animator, params (string, AnimationClip)[] overrideClips)
            : base(animator, overrideClips)
        {
            // Runs after the base constructor has installed the overridden controller, so the
            // bindings match the final clip set.
            animator.Rebind();
        }

        protected override void Override(params (string, AnimationClip)[] overrideClips)
        {
            if (originalClips.HasData())
            {
                for (int i = 0; i < originalClips.Count; i++)
                {
                    // Slots without an original override are skipped, so a clip set on such a slot
                    // by an earlier call stays in place.
                    if (originalClips[i].Value == null) continue;
                    controller[originalClips[i].Key] = originalClips[i].Value;
                }
            }
            // The originals go first so that the new clips replace them wherever names overlap.
            base.Override(overrideClips);
        }
    }

    public partial class NpcAnimationComponent : OverrideOrignalAnimationComponent
    
    {
        private bool secondCustom = false;
        private Timer timer;
        private Action callback = null;
        /// <summary>
        /// Plays clips on a layer; its EndAnimation event is forwarded to callback through
        /// OnEndAnimation.
        /// </summary>
        private readonly LayerControl control;
        /// <summary>
        /// Names queued by SetTalkAnimation, read in order by PlayTalkAnimation.
        /// </summary>
        private List<string> animationNames;
        /// <summary>
        /// Position of the talk clip last attempted; it is -1 before the first.
        /// </summary>
        private int index;
        /// <summary>
        /// Pending timer that advances the talk sequence; separate from timer, which Stop halts.
        /// </summary>
        private Timer _timer;

        public enum State
        {
            Idle,
            Walk,
            Custom,
            CustomSecond,
            BeginWalk,
            EndWalk,
            TurnRight,
            TurnLeft,
            UITeam,
        }

        /// <summary>
        /// Parameter IDs are hashed once, so each property call skips the string lookup.
        /// </summary>
        public static class Params
        {
            public static readonly int Speed = Animator.StringToHash("Speed");
            public static readonly int CustomTrigger = Animator.StringToHash("CustomTrigger");
            public static readonly int CustomWeight = Animator.StringToHash("CustomWeight");
            [Obsolete("目前 Animator 中此參數是無用的")]
            public static readonly int CustomState = Animator.StringToHash("CustomState");
            public static readonly int LeaveCustom = Animator.StringToHash("LeaveCustom");
            public static readonly int UseAdvanceWalk = Animator.StringToHash("UseAdvanceWalk");
            public static readonly int Weapon = Animator.StringToHash("Weapon");
            public static readonly int TurnLeft = Animator.StringToHash("TurnLeft");
            public static readonly int LeaveTurn = Animator.StringToHash("LeaveTurn");
            public static readonly int UITeam = Animator.StringToHash("UITeam");
        }

        /// <summary>
        /// Any assigned value fires the LeaveTurn trigger and zeroes TurnLeft; the bool itself is
        /// ignored.
        /// </summary>
        public bool LeaveTrun
        {
            set
            {
                Animator.SetTrigger(Params.LeaveTurn);
                TurnLeft = 0;
            }
        }
        public float TurnLeft
        {
            get => Animator.GetFloat(Params.TurnLeft);
            set => Animator.SetFloat(Params.TurnLeft, value);
        }
        public float CustomWeight
        {
            get => Animator.GetFloat(Params.CustomWeight);
            set => Animator.SetFloat(Params.CustomWeight, value);
        }

        public bool UITeam
        {
            set => Animator.SetBool(Params.UITeam, value);
        }

        public NpcAnimationComponent(
            Animator animator,
            params (string, AnimationClip)[] overrideClips)
            : base(
                  animator,
                  overrideClips
                  )
        {
            // Subscribed here and released when control is disposed in OnDisabled.
            control = new LayerControl(animator);
            control.EndAnimation += OnEndAnimation;
        }

        /// <summary>
        /// Unlike a direct Override call, empty input returns before Override, so the original
        /// pairs are not reapplied.
        /// </summary>
        public void OverrideAnimaiton(params (string, AnimationClip)[] overrideClips)
        {
            if (overrideClips == null || overrideClips.Length == 0)
                return;
            Override(overrideClips);
        }

        public override void OnDisabled(Artemis.Entity e)
        {
            control.Dispose();
        }

        /// <summary>
        /// Passes true for the same flag that StopTalkAnimation exposes as useTween.
        /// </summary>
        public void StopCustom()
        {
            control.Stop(true);
        }

        private void OnEndAnimation()
        {
            callback?.Invoke();
        }

        /// <summary>
        /// Halts timer, then fires LeaveCustom only while the Animator has not been destroyed,
        /// using Unity's object bool check.
        /// </summary>
        private void Stop()
        {
            if (timer != null)
                timer.Stop();
            if (Animator)
                Animator.SetTrigger(Params.LeaveCustom);
        }

        /// <summary>
        /// Copies the names into a new list, resets index to -1 and cancels any pending advance
        /// timer; playback starts only when PlayTalkAnimation is called. When HasData is false the
        /// earlier sequence and index are kept.
        /// </summary>
        public void SetTalkAnimation(List<string> animationList)
        {
            if (!animationList.HasData())
            {
                return;
            }

            index = -1;
            animationNames = new List<string>();
            animationList.ForEach(clip =>
            {
                // 不检查是否存在 因为可能是 facelist 
                animationNames.Add(clip);
            });
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// Advances index and plays that clip. With three names, call one loops name 0 and sets a
        /// timer of its length that calls back, call two does the same for name 1, and call three
        /// loops name 2 with no timer until StopTalkAnimation. A single name plays once. Calls past
        /// the end do nothing.
        /// </summary>
        public void PlayTalkAnimation()
        {
            index++;
            if (index > animationNames.Count - 1)
            {
                return;
            }
            // While the main FSM is in InGame, index still advances but nothing plays and no timer
            // is set, so the chain ends here.
            if (Game.FSM.enabledState is InGame)
            {
                return;
            }

            string name = animationNames[index];
            AnimationClip clip = Game.Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + name + ".anim");
            // A missing clip also ends the chain, since the next timer is never created.
            if (clip == null)
            {
                return;
            }
            // Checked first so that a single clip plays once instead of taking the last-clip
            // branch, which would loop it.
            if (animationNames.Count == 1)
            {
                control.Play(clip, AnimationControl.Mode.Once);
                // 播放结束后 不做动作 回到之前的状态
            }
            else if (index < animationNames.Count - 1)
            {
                control.Play(clip, AnimationControl.Mode.Forever);
                // Fires after one pass of the clip, so each middle clip loops only until the next
                // one replaces it.
                _timer = new Timer(clip.length, PlayTalkAnimation);
                _timer.Start();
            }
            else if (index == animationNames.Count - 1)
            {
                control.Play(clip, AnimationControl.Mode.Forever);
            }
        }

        /// <summary>
        /// Cancels the pending advance before stopping the layer, so no timer restarts the
        /// sequence.
        /// </summary>
        public void StopTalkAnimation(bool useTween = true)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            control.Stop(useTween);
        }
    }

    /// <summary>
    /// Picks clips by weapon type, appearance roll and mapping for a character, and reapplies them
    /// when the equipment changes.
    /// </summary>
    public class BattleAnimationComponent : OverrideOrignalAnimationComponent
    {
        public static class Params
        {
            public static readonly int Hurt = Animator.StringToHash("Hurt");
            public static readonly int CritHurt = Animator.StringToHash("CritHurt");
            public static readonly int Die = Animator.StringToHash("Die");
            public static readonly int Skill = Animator.StringToHash("Skill");
            public static readonly int Cast = Animator.StringToHash("Cast");
            public static readonly int Walk = Animator.StringToHash("Walk");
            public static readonly int Dodge = Animator.StringToHash("Dodge");
            public static readonly int Reset = Animator.StringToHash("Reset");
            public static readonly int Item = Animator.StringToHash("Item");
            public static readonly int Custom = Animator.StringToHash("Custom");
        }

        public enum State
        {
            Appear,
            BattleIdle,
            BattleWalk,
            Hurt,
            CritHurt,
            Dodge,
            Die,
            Skill,
            SkillContinue,
            SkillFinal,
            BeginCast,
            Cast,
            EndCast,
            UseItem,
            Custom
        }

        /// <summary>
        /// Trigger setters like this one ignore the value, so assigning false still fires the
        /// trigger.
        /// </summary>
        public bool Hurt
        {
            set => Animator.SetTrigger(Params.Hurt);
        }

        public bool CritHurt
        {
            set => Animator.SetTrigger(Params.CritHurt);
        }

        public bool Skill
        {
            set => Animator.SetTrigger(Params.Skill);
        }

        public bool Dodge
        {
            set => Animator.SetTrigger(Params.Dodge);
        }

        public bool Die
        {
            set => Animator.SetTrigger(Params.Die);
        }

        public bool UseItem
        {
            set => Animator.SetTrigger(Params.Item);
        }

        public bool Cast
        {
            get => Animator.GetBool(Params.Cast);
            set => Animator.SetBool(Params.Cast, value);
        }

        public bool Walk
        {
            get => Animator.GetBool(Params.Walk);
            set => Animator.SetBool(Params.Walk, value);
        }

        public bool Custom
        {
            get => Animator.GetBool(Params.Custom);
            set => Animator.SetBool(Params.Custom, value);
        }

        private AnimatorEventPlayer eventPlayer;

        private AnimationMappingItem mapping;

        private Character character;

        private IResourceProvider resource;

        /// <summary>
        /// Uses the enum name as the original clip name, so each State member must match a clip
        /// name in the controller; State.BattleIdle, for example, targets "BattleIdle".
        /// </summary>
        public AnimationClip this[State index]
        {
            get => this[index.ToString()];
            set => this[index.ToString()] = value;

        }

        /// <summary>
        /// base(animator) passes no clips; the real set is built only after character, mapping and
        /// resource are assigned, because GetOverideClip reads them.
        /// </summary>
        public BattleAnimationComponent(Animator animator, Character character, IResourceProvider resource, AnimationMappingItem mapping)
            : base(animator)
        {
            this.character = character;
            this.mapping = mapping;
            this.resource = resource;
            eventPlayer = animator.GetComponent<AnimatorEventPlayer>();
            // AlwaysAnimate keeps the animator updating while it is offscreen.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            var clips = GetOverideClip();
            Override(clips);
        }

        public override void OnEnabled(Artemis.Entity e)
        {
            eventPlayer = Animator.GetComponent<AnimatorEventPlayer>();
        }

        /// <summary>
        /// Rebuilds the clips with init false, so the weapon clips are applied even when the weapon
        /// value is 0, then rebinds. The event player stays disabled across the swap and rebind.
        /// </summary>
        public void OnEquipChange()
        {
            if (eventPlayer == null)
            {
                eventPlayer = Animator.GetComponent<AnimatorEventPlayer>();
            }
            eventPlayer.enabled = false;
            var clips = GetOverideClip(false);
            Override(clips);
            Animator.Rebind();   // 不 Rebind 會出錯
            eventPlayer.enabled = true;
        }

        /// <summary>
        /// Loads name plus ".anim" into the Custom slot, raises Custom and clears it after one clip
        /// length; a missing clip changes nothing.
        /// </summary>
        public void PlayCustom(string animationName)
        {
            var clip = resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + animationName + ".anim");
            if (clip)
            {
                this[State.Custom] = clip;
                Custom = true;
                new Timer(clip.length, () => Custom = false).Start();
            }
        }

        /// <summary>
        /// Builds the (state name, clip) list. With init true and weapon 0 the weapon clips are
        /// skipped and the controller's own clips stay. Override applies pairs in order, so mapping
        /// entries and the per-pose BattleIdle, added later, win over earlier entries with the same
        /// name.
        /// </summary>
        public (string, AnimationClip)[] GetOverideClip(bool init = true)
        {
            var overrideClip = new List<(string, AnimationClip)>();

            // Formats the weapon into the file name; weapon 2 with "ml_idle{0}01.anim" gives
            // "ml_idle201.anim". A missing clip is logged and not added.
            void OverrideAnimation(string stateName, int type, string format)
            {
                var newClipName = String.Format(format, type);
                var clip = resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + newClipName);
                if (clip)
                {
                    overrideClip.Add((stateName, clip));
                }
                else
                {
                    Logger.LogError("找不到動畫 " + newClipName + " !!");
                }
            }

            int weapon = (int)Weapon.CheckWeapon(character);

            if (weapon > 0 || !init)
            {
                OverrideAnimation("BattleIdle", weapon, "ml_idle{0}01.anim");
                OverrideAnimation("BattleWalk", weapon, "ml_run{0}01.anim");
                // The dodge name has no placeholder, so the weapon does not change it.
                OverrideAnimation("Dodge", weapon, "ml_dodge000.anim");
                OverrideAnimation("Hurt", weapon, "ml_hurt{0}00.anim");
                OverrideAnimation("CritHurt", weapon, "ml_hurt{0}01.anim");
            }

            // 登場
            string appear = "ml_playA{0}01.anim";
            // Range(0, 100) returns 0 to 99, so 91 to 99 gives a 9-in-100 chance of an alternate
            // appearance. In the second roll, 51 to 99 (49 in 100) picks ml_playA002, else
            // ml_playA003; both names ignore the weapon.
            if (UnityEngine.Random.Range(0, 100) > 90)
            {
                appear = UnityEngine.Random.Range(0, 100) > 50 ? "ml_playA002.anim" : "ml_playA003.anim";
            }
            OverrideAnimation("Appear", weapon, appear);

            if (mapping != null)
            {
                foreach (var item in mapping)
                {
                    // Each item is used as (state name, clip name); items with an empty clip name
                    // are skipped.
                    if (!item.Item2.IsNullOrEmpty())
                    {
                        AnimationClip clip = resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + item.Item2 + ".anim");
                        overrideClip.Add((item.Item1, clip));
                    }
                }

                // The same weapon value selects a per-pose idle clip, added last so it replaces
                // any BattleIdle entry from above.
                var type = (TakeWeaponPose)weapon;
                if (mapping.BattleIdle != null && mapping.BattleIdle.ContainsKey(type) &&
                    !mapping.BattleIdle[type].IsNullOrEmpty())
                {
                    var battleIdleClip = resource.Load<AnimationClip>(
                        GameConfig.NpcAnimationPath + mapping.BattleIdle[type] + ".anim");
                    overrideClip.Add((State.BattleIdle.ToString(), battleIdleClip));
                }
            }


            return overrideClip.ToArray();
        }
    }

    /// <summary>
    /// 透過 StoryFlow 在 inspector 控制動畫播放
    /// Run Runnable -> Play Animation
    /// </summary>
    /// https://docs.unity3d.com/Manual/AnimationEventsOnImportedClips.html or https://docs.unity3d.com/ScriptReference/AnimationClip.AddEvent.html
    public class TalkAnimationComponent : IGameComponent
    {
        private Artemis.Entity owner;

        private List<string> animationNames;

        private int index;

        /// <summary>
        /// Flow graph created in OnEnabled and cleared in OnDisabled; it holds the owner entity as
        /// a variable and takes each runnable as its Output.
        /// </summary>
        private BaseFlowGraph current;

        public TalkAnimationComponent() { }

        /// <summary>
        /// Stores the list by reference, resets index and calls OnComplete to play the first name.
        /// Without a prior OnEnabled, IniAciton returns and nothing plays.
        /// </summary>
        public void Ini(List<string> list)
        {
            animationNames = list;
            index = -1;
            OnComplete();
        }

        /// <summary>
        /// The runnable's Completed points back at OnComplete, so each finished clip starts the
        /// next once it is set as Output and GetValue is called.
        /// </summary>
        private void IniAciton(string animationName, PlayAnimationAction.PlayType type)
        {
            if (current == null)
                return;
            var runnable = new PlayAnimationRunnable
            {
                clipName = animationName,
                times = 1,
                type = type,
                Completed = OnComplete
            };
            current.Output = runnable;
            current.GetValue();
        }

        /// <summary>
        /// With three names, names 0 and 1 play once each and name 2 loops; with one name it plays
        /// once and the chain ends.
        /// </summary>
        private void OnComplete()
        {
            index++;
            if (index > animationNames.Count - 1)
            {
                return;
            }
            // Count == 1 makes the only clip play once rather than loop.
            if (animationNames.Count == 1 || index < animationNames.Count - 1)
            {
                IniAciton(animationNames[index], PlayAnimationAction.PlayType.Times);
            }
            else if (index == animationNames.Count - 1)
            {
                IniAciton(animationNames[index], PlayAnimationAction.PlayType.Loop);
            }
        }

        /// <summary>
        /// Completed is cleared before stopping so the stopped runnable cannot advance to the next
        /// name; current must still be set.
        /// </summary>
        public void Stop()
        {
            if (current.Output is PlayAnimationRunnable runnable)
            {
                runnable.Completed = null;
                runnable.Stop();
            }
        }

        public void OnDisabled(Artemis.Entity e)
        {
            // Runs while current is still set, since Stop reads current.Output.
            Stop();
            // Also stops any layer clip on the entity's NpcAnimationComponent, when one is
            // present.
            e.GetBaseComponent<NpcAnimationComponent>()?.StopCustom();
            current = null;
        }

        public void OnEnabled(Artemis.Entity e)
        {
            owner = e;
            current = new BaseFlowGraph();
            // Registers an Entity variable on the new graph and sets it to the owner.
            current.AddVariableIfNotFound<Artemis.Entity>().SetValue(owner);
        }
    }

    /// <summary>
    /// The nested State and Params hide the NPC ones, so Params inside this class means the player
    /// list while NpcAnimationComponent's own members keep using theirs; no override clips are
    /// passed.
    /// </summary>
    public class PlayerAnimationComponent : NpcAnimationComponent
    {
        public enum State
        {
            Ground,
            Steal,
            RunStop,
            JumpStop,
            AirLoop,
            Jump2Up,
            Jump1Up,
            Custom,
            CustomSecond,
            RandomIdle,
            Swim,
            ml_run002,
            ml_run002TurnLeft001,
            ml_run002TurnRight001
        }

        public static class Params
        {
            public static readonly int Forward = Animator.StringToHash("Forward");
            public static readonly int Turn = Animator.StringToHash("Turn");
            public static readonly int StartJump = Animator.StringToHash("StartJump");
            public static readonly int AirHeight = Animator.StringToHash("AirHeight");
            public static readonly int AirSpeed = Animator.StringToHash("AirSpeed");
            public static readonly int RunStop = Animator.StringToHash("RunStop");
            public static readonly int Jump = Animator.StringToHash("Jump");
            public static readonly int JumpStop = Animator.StringToHash("JumpStop");
            public static readonly int Steal = Animator.StringToHash("Steal");
            public static readonly int LeaveCustom = Animator.StringToHash("LeaveCustom");
            public static readonly int Fall = Animator.StringToHash("Fall");
            public static readonly int Grounded = Animator.StringToHash("Grounded");
            public static readonly int Upside = Animator.StringToHash("Upside");
            public static readonly int RandomIdle = Animator.StringToHash("RandomIdle");
            public static readonly int Swim = Animator.StringToHash("Swim");
        }

        /// <summary>
        /// 正反向移动
        /// </summary>
        public float Forward
        {
            get => Animator.GetFloat(Params.Forward);
            set => Animator.SetFloat(Params.Forward, value);
        }

        /// <summary>
        /// 侧面移动
        /// </summary>
        public float Turn
        {
            get => Animator.GetFloat(Params.Turn);
            set => Animator.SetFloat(Params.Turn, value);
        }

        public bool StartJump
        {
            get => Animator.GetBool(Params.StartJump);
            set => Animator.SetBool(Params.StartJump, value);
        }

        public float AirHeight
        {
            get => Animator.GetFloat(Params.AirHeight);
            set => Animator.SetFloat(Params.AirHeight, value);
        }

        public float AirSpeed
        {
            get => Animator.GetFloat(Params.AirSpeed);
            set => Animator.SetFloat(Params.AirSpeed, value);
        }

        public bool RunStop { set => Animator.SetTrigger(Params.RunStop); }

        public bool Jump { set => Animator.SetTrigger(Params.Jump); }

        public bool JumpStop { set => Animator.SetTrigger(Params.JumpStop); }

        public bool Steal
        {
            get => Animator.GetBool(Params.Steal);
            set => Animator.SetBool(Params.Steal, value);
        }

        public bool LeaveCustom { set => Animator.SetTrigger(Params.LeaveCustom); }

        public bool Fall { set => Animator.SetTrigger(Params.Fall); }

        public bool Grounded
        {
            get => Animator.GetBool(Params.Grounded);
            set => Animator.SetBool(Params.Grounded, value);
        }

        public float Upside
        {
            get => Animator.GetFloat(Params.Upside);
            set => Animator.SetFloat(Params.Upside, value);
        }

        public bool RandomIdle
        {
            set => Animator.SetTrigger(Params.RandomIdle);
        }

        public bool Swim
        {
            get => Animator.GetBool(Params.Swim);
            set => Animator.SetBool(Params.Swim, value);
        }

        public PlayerAnimationComponent(Animator animator)
            : base(
                  animator
                  )
        {
        }
    }

    /// <summary>
    /// 显示UI名称
    /// </summary>
    public class BillboardComponent : IGameComponent
    {
        private const string prefabPath = "UI/Widget/UIBillboardText.prefab";
        public float height;
        protected WgBillboard wgBillboard;
        private Artemis.Entity owner;
        private Timer timer;

        public Vector3 Correction { get; set; }
        public GameObject Object { get; protected set; }

        /// <summary>
        /// False after OnTimer hides the widget; ReStart sets it back to true.
        /// </summary>
        internal bool IsEnable { get; private set; } = true;

        /// <summary>
        /// These setters need wgBillboard, which ReStart assigns.
        /// </summary>
        public string Text { set => wgBillboard.Text(value); }
        public bool ImageEneable { set => wgBillboard.ImageEnable(value); }
        public bool TextEneable { set => wgBillboard.TextEnable(value); }

        /// <summary>
        /// 文字呈现(0代表不启用)
        /// </summary>
        /// <param name="duration"></param>
        public BillboardComponent(float duration = 0)
        {
            ReStart(duration);
        }

        /// <summary>
        /// Reuses the existing object or instantiates the prefab the first time, and stops any
        /// earlier timer. A duration above 0 schedules OnTimer; 0 keeps the widget shown until the
        /// component is disabled.
        /// </summary>
        public void ReStart(float duration)
        {
            IsEnable = true;
            if (Object == null)
            {
                var prefab = Game.Resource.Load<GameObject>(prefabPath);
                Object = prefab.Instantiate();
            }
            else
            {
                Object.SetActive(IsEnable);
            }
            wgBillboard = Object.GetComponent<WgBillboard>();

            if (timer != null)
            {
                timer.Stop();
            }
            if (duration > 0f)
            {
                timer = new Timer(duration, OnTimer);
                timer.Start();
            }
        }

        /// <summary>
        /// Hides the object, then after 0.1 s removes the component type matching this instance's
        /// runtime type from owner, so a subclass removes itself rather than the base type. owner
        /// comes from OnEnabled.
        /// </summary>
        private void OnTimer()
        {
            IsEnable = false;
            if (Object != null)
            {
                Object.SetActive(IsEnable);
            }
            timer = new Timer(0.1f, () =>
             {
                 var typeID = Artemis.Manager.ComponentTypeManager.GetTypeFor(GetType());
                 owner.RemoveComponent(typeID);
             });
            timer.Start();
        }

        #region IGameComponent Support

        public void OnEnabled(Artemis.Entity e)
        {
            owner = e;
        }

        /// <summary>
        /// Stops the timer, destroys the widget and then unloads the prefab path.
        /// </summary>
        public void OnDisabled(Artemis.Entity e)
        {
            if (timer != null)
                timer.Stop();
            if (Object != null)
            {
                Object.Destroy();
                Game.Resource.Unload(prefabPath);
            }
        }

        #endregion
    }

    /// <summary>
    /// 與非流動 NPC 對話的說明用 BillBoard
    /// </summary>
    public class DialogBillBoardComponent : BillboardComponent
    {
        public DialogBillBoardComponent(float duration = 0) : base(duration)
        {
            // Sets Correction 1.9 units up and shows text without the image.
            Correction = Vector3.up * 1.9f;
            ImageEneable = false;
            TextEneable = true;
        }
    }

    public class StealNoticeBillboardComponent : BillboardComponent
    {
        public StealNoticeBillboardComponent(float duration = 0) : base(duration)
        {
            // Sets Correction 2 units up and shows the image without text.
            Correction = Vector3.up * 2.0f;
            ImageEneable = true;
            TextEneable = false;
        }
    }
}
