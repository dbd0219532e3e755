/*
 * Holds one achievement-tree node read from JSON: id, X/Y position, icon name.
 */
using UnityEngine;

namespace Fenratro.Data 
{
    public class AchievementNodeInfo  {
        public string Id { get; set; }
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public string iconName { get; set; }
    }
}
