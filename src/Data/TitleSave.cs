using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// The header of a save, readable without the whole game data: play time, days, the tracked
    /// quest, difficulty, party, the player's name and level, the mod, and a screenshot.
    /// </summary>
    public class TitleSave : ISimpleSaveData
    {
        public System.TimeSpan TotalTime { get; set; }

        public int DaysFromBeginning { get; set; }

        public string TrackedQuestID { get; set; }

        public GameDifficulty Difficulty { get; set; }

        public List<string> Teammates { get; set; } = new List<string>();

        public string PlayerName { get; set; }

        public int PlayerLevel { get; set; }

        public string ModId { get; set; }

        public string ModName { get; set; }

        /// <summary>
        /// The screenshot as Base64 of its image bytes.
        /// </summary>
        public string ScreenShot { get; set; }

        public Vector2 ScreenShotSize { get; set; }

        public TitleSave()
        {
        }

        public TitleSave(GameData data)
        {
            TotalTime = data.TotalTime;
            DaysFromBeginning = data.DaysFromBeginning;
            TrackedQuestID = data.TrackedQuestID;
            Difficulty = data.Difficulty;
            Teammates = data.Teammates.ToList();
            Character player;
            if (data.Character.TryGetValue(GameConfig.PlayerTag, out player))
            {
                PlayerName = player.SurName + player.Name;
                PlayerLevel = player.Level;
            }
            ModId = data.ModId;
            ModName = data.ModName;
            ScreenShot = data.ScreenShot;
            ScreenShotSize = data.ScreenShotSize;
        }
    }
}
