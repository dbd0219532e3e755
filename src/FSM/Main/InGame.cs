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
        /// with its schedule paused; coming into InGame resumes the shown ones. A companion's talk
        /// queued outside InGame (at the end of a rest, in a form) plays on coming back; the party
        /// that a load brings back joins without its joining talks. A save asked for outside
        /// InGame (SaveGameAfterOtherStateAction) is written on coming back.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (fsm.lastEnabledState is Loading)
            {
                Game.PlayData.PendingTalkItemId.Clear();
            }
            if (Game.PlayData.IsPendingSaveGame)
            {
                Game.PlayData.IsPendingSaveGame = false;
                Game.AutoSave(SaveType.Auto, true, true);
            }
            if (Game.Teammates != null)
            {
                new Timer(0.2f, Game.Teammates.StartInteractTalk).Start();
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
