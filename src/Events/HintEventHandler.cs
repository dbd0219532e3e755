using Fenratro.UI;

namespace Fenratro.Events
{
    /// <summary>
    /// Shows a hint to the player by its type: the string-table text "Hint" + the type
    /// (HintLevelUp, HintTeammmateJoin, ...), where {0} is the name it carries, {1} the text of its
    /// state name (an inventory change's "Method0" is Add) and {2} its value.
    /// </summary>
    public class HintEventHandler : GlobalEventHandler<HintEventArgs>
    {
        private readonly StringTableController stringTable = new StringTableController();

        public HintEventHandler(EventRouter router) : base(router)
        {
        }

        public override void OnEvent(HintEventArgs e)
        {
            if (e == null || Game.UI == null)
            {
                return;
            }
            var text = string.Format(stringTable["Hint" + e.Type], e.StringName, stringTable[e.StateName], e.Value);
            Logger.Log("Hint : " + text);
            Game.UI.ShowHint(text);
        }
    }
}
