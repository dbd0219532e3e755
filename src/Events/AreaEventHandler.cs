using System.Collections.Generic;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.UI;

namespace Fenratro.Events
{
    /// <summary>
    /// Keeps GameData.PlayerAreaId on the area whose trigger box the player is in, and plays that
    /// area's music when the area changes. Boxes may overlap: leaving one falls back to the last
    /// entered box the player is still inside.
    /// </summary>
    public class AreaEventHandler : GlobalEventHandler<AreaEventEventArgs>
    {
        private readonly IAudioManager audio;
        private readonly GameData playData;
        private readonly List<AreaItem> inside = new List<AreaItem>();

        public AreaEventHandler(EventRouter router, UIManager ui, IAudioManager audio, GameData playData) : base(router)
        {
            this.audio = audio;
            this.playData = playData;
        }

        public override void OnEvent(AreaEventEventArgs e)
        {
            if (e?.Item == null)
            {
                return;
            }

            inside.Remove(e.Item);
            if (e.Enter)
            {
                inside.Add(e.Item);
            }

            if (inside.Count == 0)
            {
                return;
            }

            var current = inside[inside.Count - 1];
            if (current.Id != playData.PlayerAreaId)
            {
                playData.PlayerAreaId = current.Id;
                Logger.Log("進入區域 " + current.Id + " " + current.Name);
                audio.PlayAreaBGM(current.Id);
            }
        }
    }
}
