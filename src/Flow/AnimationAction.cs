/*
 * Plays animation clips on NPCs and prefabs as flow-graph actions. PlayAnimationAction loads a
 * clip by name and hands it to the NPC's animation component, with a length set by the play type.
 * PlayAnimationRunnable adds Start, Pause, Resume and Stop on top of it and raises Completed when
 * a timed play ends. PlayPrefabAnimation first plays a named state on the prefab's own Animation
 * or Animator, then runs the NPC path, and plays its default clip again when disposed.
 */
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Flow
{
    [Description("排程/播放 NPC 動畫(可排程Times&Duration)")]
    public class PlayAnimationRunnable : PlayAnimationAction, IRunnable
    {
        /// <summary>
        /// Starts true, so the first completion raises Completed. StopCustom clears it, so the next
        /// OnComplete after a pause only re-arms the flag and does not raise Completed.
        /// </summary>
        private bool animationCompleted = true;

        public System.Action Completed { get; set; }

        public override void OnComplete()
        {
            if (animationCompleted)
            {
                Completed?.Invoke();
            }
            else
            {
                animationCompleted = true;
            }
        }

        protected override void StopCustom()
        {
            GetEntity(npcId)?.GetBaseComponent<NpcAnimationComponent>()?.StopCustom();
            animationCompleted = false;
        }

        public override string ToString()
        {
            string baseString = base.ToString();
            return "可排程  " + baseString;
        }

        #region 介面方法

        public void Pause() => StopCustom();

        /// <summary>
        /// Resume calls GetValue, which loads the clip and calls PlayCustom again with the full
        /// length, not the time left.
        /// </summary>
        public void Resume() => GetValue();

        /// <summary>
        /// Loop passes no completion callback, so Start turns it into a single timed play that can
        /// finish. This rewrites type and times on the node itself, so later runs stay in Times
        /// mode.
        /// </summary>
        public void Start()
        {
            if (type == PlayType.Loop)
            {
                type = PlayType.Times;
                times = 1;
            }
            GetValue();
        }

        public void Stop() => OnComplete();

        #endregion 介面方法
    }

    [Description("動作/播放 NPC 動畫")]
    public class PlayAnimationAction : GameAction, INpcUsableNode
    {
        public enum PlayType
        {
            [DisplayName("一直撥放")]
            Loop,
            [DisplayName("次數")]
            Times,
            [DisplayName("時間")]
            Duration
        }

        [InputField("動畫名稱")]
        public string clipName;

        [InputField("播放類型 (Loop = 一直撥放, Times = 次數, Duration = 時間)")]
        public PlayType type;

        [InputField("播放時間")]
        public float duration;

        [InputField("播放次數")]
        public int times;

        [InputField("NpcId")]
        public string npcId;

        public override bool GetValue()
        {
            var entity = GetEntity(npcId);
            var animation = entity?.GetBaseComponent<NpcAnimationComponent>();
            var avatar = entity?.GetComponent<AvatarComponent>();
            string animationPath = GameConfig.NpcAnimationPath + clipName + ".anim";
            var clipAsset = Game.Resource.Load<AnimationClip>(animationPath);
            avatar?.ResetEyelids();
            // The clip and the animation component must both exist, or nothing plays and the
            // result is false. The eyelids are reset either way when an avatar is present.
            if (clipAsset && animation != null)
            {
                switch (type)
                {
                    case PlayType.Loop:
                        // Loop passes a length of 0 and no callback, so this case never reaches
                        // OnComplete.
                        animation.PlayCustom(clipAsset, 0f);
                        break;

                    case PlayType.Times:
                        // The total length is the clip length times the count. For example, a 2 s
                        // clip with times 3 plays for 6 s before OnComplete.
                        animation.PlayCustom(clipAsset, clipAsset.length * times, OnComplete);
                        break;

                    case PlayType.Duration:
                        animation.PlayCustom(clipAsset, duration, OnComplete);
                        break;
                }
                return true;
            }
            return false;
        }

        public virtual void OnComplete() => StopCustom();

        protected virtual void StopCustom()
        {

        }

        public string GetNpcId() => npcId;

        public override string ToString()
        {
            return string.Format("Npcid {0} 播放動畫 {1} 播放類型 {2}  次數 {3} 時間 {4}", npcId, clipName, type, times, duration);
        }
    }

    [Description("動作/播放 Prefab 動畫")]
    public class PlayPrefabAnimation : PlayAnimationAction, System.IDisposable
    {
        [InputField("預設動畫名稱")]
        public string defaultClipName;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            PlayClip(clipName);
            // The NPC path also runs and its result is returned. A prefab without an
            // NpcAnimationComponent or a matching clip asset therefore reports false even when the
            // prefab clip played.
            return base.GetValue();
        }

        private bool PlayClip(string clipName)
        {
            var entity = GetEntity(npcId);
            if (entity == null)
            {
                Logger.LogError("找不到 ID 為 " + npcId + " 的 Prefab !!");
                return false;
            }
            var component = entity.GetComponent<GameObjectComponent>();
            if (component == null)
            {
                Logger.LogError(npcId + " 身上沒有 GameObjectComponent");
                return false;
            }

            if (component.Object == null)
            {
                Logger.LogError(npcId + " GameObjectComponent 的 Object 為 null !!");
                return false;
            }

            UnityEngine.Animation animation = component.Object.GetComponent<UnityEngine.Animation>();
            Animator animator = component.Object.GetComponent<Animator>();
            if (animation == null && animator == null)
            {
                Logger.LogError(npcId + " 身上沒有掛動畫 !!");
                return false;
            }

            // A legacy Animation takes precedence over an Animator and must contain a state with
            // the given name. An Animator is told to play the name with no check.
            if (animation != null)
            {
                if (animation[clipName] == null)
                {
                    Logger.LogError(npcId + " 的 UnityAnimation 沒有 " + clipName + " 動畫 !!");
                    return false;
                }
                animation.Play(clipName);
                return true;
            }
            else if (animator != null)
            {
                animator.Play(clipName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// BaseFlowGraph.Dispose disposes every IDisposable node, so disposing the graph puts the
        /// prefab back on defaultClipName.
        /// </summary>
        public void Dispose()
        {
            PlayClip(defaultClipName);
        }
    }
}
