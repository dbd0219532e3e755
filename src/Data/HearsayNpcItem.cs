using FileHelpers;

namespace Fenratro.Data
{
    /// <summary>
    /// An NPC a rumour can be about.
    /// </summary>
    [DelimitedRecord("\t")]
    public class HearsayNpcItem : Item
    {
        [FieldOrder(5), DisplayName("NPC")]
        [LinkTo(nameof(NpcItem))]
        public string NpcId;

        [FieldHidden]
        public NpcItem NpcItem;
    }
}
