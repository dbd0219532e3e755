using System.Collections.Generic;

namespace Fenratro.Data
{
    /// <summary>
    /// A rumour that happens in a game: its HearsayEventItem and who, where and what it is about
    /// (HearsayNpcItem, HearsayLocationItem and HearsayInventoryItem ids).
    /// </summary>
    public class HearsayEventDetail
    {
        public string EventId { get; set; }

        public List<string> NpcId { get; set; } = new List<string>();

        public List<string> LocationId { get; set; } = new List<string>();

        public List<string> inventoryId { get; set; } = new List<string>();
    }
}
