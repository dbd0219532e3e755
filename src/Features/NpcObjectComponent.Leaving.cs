using Fenratro.Features.Wearing;

namespace Fenratro.Features
{
    /// <summary>
    /// The leaving side of the NPC's culling, the mirror of OnCullingLevelIncrease.
    /// </summary>
    public partial class NpcObjectComponent
    {
        /// <summary>
        /// Past Mid the dynamic bones stop; past Near the player trigger goes and PlayerLeave is
        /// raised; past NpcVisible a held-back timetable move is made (nobody watches any more),
        /// the schedule pauses and the model hides; past NpcPool the model goes back to the pool,
        /// or a model still waiting in the preloader is given up.
        /// </summary>
        public override void OnCullingLevelDecrease(float prevDistance, float currDistance)
        {
            bool Crossed(CullingLevel level)
            {
                float value = CullValue(level);
                return prevDistance <= value && value < currDistance;
            }

            if (Crossed(CullingLevel.Mid) && Object != null && Npc.Appearance?.ModelName.StartsWith("al") != true)
            {
                Owner.GetComponent<AvatarComponent>()?.SetDynaminBone(false);
            }

            if (Crossed(CullingLevel.Near) && Object != null)
            {
                // Removing the trigger sends the NPC's PlayerLeave to its interactive component.
                Owner.RemoveComponent<TriggerEventCompoonent>();
                PlayerLeave?.Invoke(Owner);
            }

            if (Crossed(CullingLevel.NpcVisible))
            {
                InCulling = false;
                timeDelayEvnet?.Invoke();
                if (Object != null)
                {
                    PauseScheduler();
                    Object.SetActive(false);
                }
            }

            if (Crossed(CullingLevel.NpcPool))
            {
                if (Object != null)
                {
                    ObjectDestroy();
                }
                else if (loader != null && !objLoading)
                {
                    isVisible = false;
                    if (GameConfig.PreLoadNPC)
                    {
                        Game.WorldPreLoader.UnRegistered(loader);
                    }
                    loader = null;
                }
            }
        }
    }
}
