using UnityEngine;

namespace Fenratro.FSM.Main
{
    /// <summary>
    /// Moves the player to the TelporterEventArgs position of the TELEPORTER event, fading out and
    /// loading the scenes around it, then sends TELEPORTER_END. The body is held still meanwhile so
    /// that it cannot fall through ground that is not loaded yet.
    /// </summary>
    public class Teleporter : MainState
    {
        protected override async void OnEnable()
        {
            var args = fsm.eventArgs as TelporterEventArgs;
            var body = Game.PlayerFSM.Player.GetComponent<Rigidbody>();
            if (body)
            {
                body.constraints = RigidbodyConstraints.FreezeAll;
            }

            if (args != null)
            {
                await Game.Map.TransitionsPlayer(args.Position, true, null);
            }

            if (enabled)
            {
                SendEvent(MainStateMachine.TELEPORTER_END);
            }
        }

        protected override void OnDisable()
        {
            var body = Game.PlayerFSM.Player.GetComponent<Rigidbody>();
            if (body)
            {
                body.constraints = RigidbodyConstraints.FreezeRotation;
            }
        }
    }
}
