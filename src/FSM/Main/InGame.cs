using Fenratro.Features;

namespace Fenratro.FSM.Main
{
    /// <summary>
    /// Exploring the world after loading: the state in which event cubes trigger, NPC schedules run
    /// and companions talk. Battles, cutscenes, open talk or rest forms and teleports leave it and
    /// come back to it.
    /// </summary>
    public class InGame : MainState
    {
        /// <summary>
        /// An NPC model made outside InGame (while loading, in a battle or a performance) starts
        /// with its schedule paused; coming into InGame resumes the shown ones.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            // A companion's talk queued while the world was left (joining in a talk, resting)
            // plays once the world goes on, as ShowInteractDialog plays the ones queued in it.
            if (Game.PlayData != null && Game.PlayData.PendingTalkItemId.Count > 0 && Game.Teammates is Data.Teammate teammate)
            {
                new Timer(0.2f, teammate.StartInteractTalk).Start();
            }
            var npcs = Game.EntityManager?.GetComponents<NpcObjectComponent>(EntityType.NPC);
            if (npcs == null)
            {
                return;
            }
            foreach (var npc in npcs)
            {
                npc.ResumeScheduler();
            }
        }
    }
}
