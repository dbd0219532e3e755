using System.Collections.Generic;

namespace Fenratro.Data
{
    /// <summary>
    /// The rumours of a game, what a save keeps: those going on, those over, those an NPC can
    /// still be asked about, and the locations rumours hold.
    /// </summary>
    public class HearsayData
    {
        public List<HearsayEventDetail> InprogressHearsay { get; set; } = new List<HearsayEventDetail>();

        public List<HearsayEventDetail> CompletedHearsay { get; set; } = new List<HearsayEventDetail>();

        public List<HearsayEventDetail> InquiryHearsay { get; set; } = new List<HearsayEventDetail>();

        /// <summary>
        /// HearsayLocationItem ids in use by a rumour going on.
        /// </summary>
        public List<string> OccupiedLocation { get; set; } = new List<string>();
    }
}
