using System;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// The sprite of one kind of map icon, as the map form lists them.
    /// </summary>
    [Serializable]
    public class MappingIconSprite
    {
        public QuestMapIconType Type;

        public Sprite Sprite;
    }
}
