using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// Everything needed to put one character on the battlefield: who, which side, where and how
    /// it looks and sounds. The "BattleTemplate" entity template builds the unit from it. It is no
    /// table row (no IItem), so its entity is made without a string id and does not clash with the
    /// world entity of the same character.
    /// </summary>
    public class BattleCreateInfo
    {
        /// <summary>
        /// The unit's id in this battle; also the name of its object.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The id of the entity the unit comes from (the player tag for the player).
        /// </summary>
        public string NpcId { get; private set; }

        public string Name { get; set; }

        public Party UnitParty { get; set; }

        public Vector3 Position { get; set; }

        public Vector3 Forward { get; set; } = Vector3.forward;

        public AppearanceItem Appearance { get; private set; }

        public Character Character { get; private set; }

        public Sprite Portrait { get; set; }

        public BattleVoice Voice { get; private set; }

        /// <summary>
        /// True for units that walk in with the entrance animation.
        /// </summary>
        public bool AppearAnimation { get; set; }

        public BattleCreateInfo(string id, AppearanceItem appearance, Vector3 position, Character character, BattleVoice voice)
        {
            Id = id;
            NpcId = id;
            Appearance = appearance;
            Position = position;
            Character = character;
            Voice = voice ?? new BattleVoice();
            Name = character?.Name;
            Portrait = character?.HeadSprite;
        }

        /// <summary>
        /// Ties the info to its entity; the unit keeps the entity's id. A character without a name
        /// of its own (an NPC) takes the name of the NPC with that id.
        /// </summary>
        public void SetId(string id)
        {
            Id = id;
            NpcId = id;
            if (string.IsNullOrEmpty(Name))
            {
                Name = Game.Data?.Get<NpcItem>(id)?.Name ?? id;
            }
        }

        public override string ToString()
        {
            return $"{Id} ({Name}, {UnitParty})";
        }
    }
}
