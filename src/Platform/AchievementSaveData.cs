using System.Collections.Generic;

namespace Fenratro.Platform
{
    /// <summary>
    /// The achievements file that the platform loads and saves as JSON: the ids of the
    /// achievements reached.
    /// </summary>
    public class AchievementSaveData
    {
        public List<string> Achieved = new List<string>();
    }
}
