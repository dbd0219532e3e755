/*
 * State that sends FINISHED as soon as it is enabled, passing straight through.
 */
namespace Fenratro.FSM.Main
{
    public class NewGame : MainState
    {
        protected override void OnEnable()
        {
            SendEvent("FINISHED");
        }

        protected override void OnDisable()
        {
        }

        private void OnDestroy()
        {
        }
    }
}
