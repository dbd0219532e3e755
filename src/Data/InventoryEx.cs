using System.Collections.Generic;
using MessagePack;
using Newtonsoft.Json;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// An item held in a bag or an equipment slot: which item, how many, and the state of this
    /// piece (durability, reforging). Its stats come from the item row, or from the ReforgeItem
    /// once the piece is reforged.
    /// </summary>
    public class InventoryEx
    {
        private static readonly Color[] LevelColors =
        {
            Color.white,
            new Color(0.35f, 0.85f, 0.35f, 1f),
            new Color(0.3f, 0.6f, 1f, 1f),
            new Color(0.7f, 0.35f, 1f, 1f),
            new Color(1f, 0.6f, 0.15f, 1f),
            new Color(1f, 0.85f, 0.2f, 1f),
        };

        [IgnoreMember]
        private string itemId;
        [IgnoreMember]
        private InventoryItem item;
        /// <summary>
        /// What is left of MaxDurability; -1 while the piece is as made.
        /// </summary>
        [JsonProperty]
        private int durability = -1;

        /// <summary>
        /// The piece's own effects; null while they are the item's.
        /// </summary>
        [JsonProperty]
        private List<string> effectId;

        public string ItemId
        {
            get { return itemId; }
            set
            {
                if (itemId == value)
                {
                    return;
                }
                itemId = value;
                item = null;
            }
        }

        public int Count { get; set; }

        /// <summary>
        /// Not yet looked at by the player.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// The ReforgeItem applied to this piece; empty when it is as made.
        /// </summary>
        public string ReforgeId { get; set; } = string.Empty;

        /// <summary>
        /// The item row of ItemId, or null when the tables have none.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public InventoryItem Item
        {
            get
            {
                if (item == null && !itemId.IsNullOrEmpty())
                {
                    item = Game.Data?.Get<InventoryItem>(itemId);
                }
                return item;
            }
        }

        [IgnoreMember, JsonIgnore]
        public ReforgeItem Reforge => ReforgeId.IsNullOrEmpty() ? null : Game.Data?.Get<ReforgeItem>(ReforgeId);

        [IgnoreMember, JsonIgnore]
        public InventoryLevel Level => Item != null ? Item.Level : default(InventoryLevel);

        /// <summary>
        /// The text colour of the quality level: white, green, blue, purple, orange, gold.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public Color LevelColor
        {
            get
            {
                var index = Mathf.Clamp((int)Level, 0, LevelColors.Length - 1);
                return LevelColors[index];
            }
        }

        /// <summary>
        /// The title a reforged piece carries before its name; empty otherwise.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public string QualityTitle => Reforge?.QuenchTitle ?? string.Empty;

        [IgnoreMember, JsonIgnore]
        public int Weight
        {
            get
            {
                var reforge = Reforge;
                if (reforge != null)
                {
                    return reforge.Weight;
                }
                if (Item is EquipInventoryItem equip)
                {
                    return equip.Weight;
                }
                if (Item is NormalInventoryItem normal)
                {
                    return normal.Weight;
                }
                return 0;
            }
        }

        [IgnoreMember, JsonIgnore]
        public int MaxDurability
        {
            get
            {
                var reforge = Reforge;
                if (reforge != null)
                {
                    return reforge.Durability;
                }
                if (Item is EquipInventoryItem equip)
                {
                    return equip.Durability;
                }
                if (Item is NormalInventoryItem normal)
                {
                    return normal.Durability;
                }
                return 0;
            }
        }

        /// <summary>
        /// What is left of MaxDurability; a piece that was never worn down is at its maximum.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public int Durability
        {
            get { return durability < 0 ? MaxDurability : durability; }
            set { durability = Mathf.Max(0, value); }
        }

        /// <summary>
        /// Damage by type, from the reforge or the item; null for items that deal none.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public EnumArray<HurtType, int> Hurt => Reforge?.Hurt ?? (Item as EquipInventoryItem)?.Hurt;

        [IgnoreMember, JsonIgnore]
        public int QuenchHoleCount => (Item as EquipInventoryItem)?.QuenchHoleCount ?? 0;

        /// <summary>
        /// The BufferItem ids this piece gives its wearer; a new piece has the item's Effect.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public List<string> EffectId
        {
            get
            {
                if (effectId == null)
                {
                    var effect = (Item as EquipInventoryItem)?.Effect;
                    effectId = effect != null ? new List<string>(effect) : new List<string>();
                }
                return effectId;
            }
            set { effectId = value; }
        }

        /// <summary>
        /// The BufferItem ids that reforging added.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public List<string> QuenchEffect => Reforge?.Effect ?? new List<string>();

        /// <summary>
        /// The damage range of a type: Hurt spread by the item's FloatRate, e.g. 40 at 10% gives
        /// (36, 44).
        /// </summary>
        public (int min, int max) GetHurt(HurtType type)
        {
            var hurt = Hurt;
            if (hurt == null)
            {
                return (0, 0);
            }
            var value = hurt[type];
            var rate = ((Item as EquipInventoryItem)?.FloatRate ?? 0f) * 0.01f;
            return (Mathf.FloorToInt(value * (1f - rate)), Mathf.CeilToInt(value * (1f + rate)));
        }

        /// <summary>
        /// Hours before a character restocks this item after losing it: the character's interval,
        /// or 0 (never) for an id that names no item.
        /// </summary>
        public int GetReplenish(int interval)
        {
            return Item != null ? interval : 0;
        }

        /// <summary>
        /// A new entry for the same item with the same count and IsNew; withState also copies the
        /// wear and reforging of this piece, otherwise the copy is as made.
        /// </summary>
        public InventoryEx Clone(bool withState = false)
        {
            var clone = new InventoryEx
            {
                ItemId = ItemId,
                Count = Count,
                IsNew = IsNew,
            };
            if (withState)
            {
                clone.durability = durability;
                clone.ReforgeId = ReforgeId;
                clone.effectId = effectId != null ? new List<string>(effectId) : null;
            }
            return clone;
        }

        public override string ToString()
        {
            return $"{ItemId} x{Count}";
        }
    }
}
