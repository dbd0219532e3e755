using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Controller;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// The data side of the big map: the icon sprites, the areas shown, the player's tag (kept
    /// between visits; x and y of 5000 or more mean none) and teleporting to a named teleporter.
    /// </summary>
    public class MapController
    {
        /// <summary>The position that means "no tag".</summary>
        private static readonly Vector3 NoTag = new Vector3(5000, 5000);

        private static Vector3 taggedPosition = NoTag;

        public Vector3 TaggedPosition
        {
            get { return taggedPosition; }
            set { taggedPosition = value; }
        }

        /// <summary>The areas the big map shows.</summary>
        public List<AreaItem> GetAreas
        {
            get
            {
                var areas = Game.Data?.Get<AreaItem>();
                if (areas == null)
                {
                    return new List<AreaItem>();
                }
                return areas.Values.Where(area => !area.IsHideInBigMap).ToList();
            }
        }

        /// <summary>Fills the sprite of every kind of icon: its mapped sprite, else the default.</summary>
        public void SetIconSprite(Sprite defaultSprite, MappingIconSprite[] sprites, Dictionary<QuestMapIconType, Sprite> iconSprites)
        {
            foreach (QuestMapIconType type in Enum.GetValues(typeof(QuestMapIconType)))
            {
                var mapped = sprites?.FirstOrDefault(s => s != null && s.Type == type);
                iconSprites[type] = mapped?.Sprite ?? defaultSprite;
            }
        }

        /// <summary>The id of the area of that name, or an empty string.</summary>
        public string GetAreaId(string areaName)
        {
            var area = GetAreas.FirstOrDefault(a => a.Name == areaName);
            return area != null ? area.Id : string.Empty;
        }

        public InputType GetNowInputType()
        {
            var input = Game.Input?.CurrentInput;
            return input != null ? input.InputType : InputType.Mouse;
        }

        /// <summary>Moves the player to the available teleporter of that name.</summary>
        public void TransferTo(string locationName)
        {
            var teleporter = Game.Data?.Get<TeleporterItem>()?.Values
                .FirstOrDefault(t => t.Name == locationName && t.isAvailable);
            if (teleporter == null)
            {
                Logger.LogWarning("No teleporter named " + locationName);
                return;
            }
            teleporter.MoveHere();
        }
    }
}
