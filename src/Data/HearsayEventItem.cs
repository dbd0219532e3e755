using FileHelpers;
using Fenratro.Flow;

namespace Fenratro.Data
{
    /// <summary>
    /// A kind of rumour: when it may start (Condition), what happens when it starts (Action, whose
    /// HearsayAction nodes get the rumour's NPCs, places and items), the talk an NPC tells about it
    /// (its Target, Location and Inventory words are filled in from the rumour) and what happens
    /// once it is over.
    /// </summary>
    [DelimitedRecord("\t")]
    public class HearsayEventItem : Item
    {
        [FieldOrder(5), DisplayName("名稱")]
        public string Name;

        [FieldOrder(10), DisplayName("對話")]
        [LinkTo(nameof(TalkItem))]
        public string TalkId;

        [FieldHidden]
        public NpcTalkItem TalkItem;

        [FieldOrder(1000), DisplayName("發生條件")]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph Condition;

        [FieldOrder(1010), DisplayName("發生動作")]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph Action;

        [FieldOrder(1020), DisplayName("結束動作")]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph FinishedAction;
    }
}
