using Artemis;
using Fenratro.Events;
using Fenratro.Features;

namespace Fenratro.Flow
{
    /// <summary>
    /// Starts the talk of the graph's NPC (the "Entity" variable): its current talk item, with
    /// the player turning to it.
    /// </summary>
    [Description("動作/對話/與 NPC 對話")]
    public class TalkAction : GameAction
    {
        public override bool GetValue()
        {
            var entity = Graph?.GetVariable<Entity>();
            var talk = entity?.GetComponent<NpcObjectComponent>()?.Npc?.TalkItem;
            if (talk == null)
            {
                return false;
            }
            Game.Event.Send(new TalkEventArgs
            {
                TalkItem = talk,
                TargetEntity = entity
            });
            return true;
        }
    }
}
