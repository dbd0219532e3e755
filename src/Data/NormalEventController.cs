using System;
using Fenratro.Events;
using Fenratro.Flow;
using MoonSharp.Interpreter;

namespace Fenratro.Data
{
    /// <summary>
    /// Uses and equips the player's items: NormalEventArgs uses one item of the bag on a
    /// character (its Property is added and its food buff started), EquipEventArgs moves an item
    /// between the bag and a character's equipment slot, with the stats of the equipment. The bag
    /// is GameData.PlayerInventory, which the whole party shares. Lua's NormalEventLUA script sees
    /// it as "eventController".
    /// </summary>
    [MoonSharpUserData]
    public class NormalEventController : IEventListener<NormalEventArgs>, IEventListener<EquipEventArgs>
    {
        public NormalEventController(IEventRouter router)
        {
            router.AddListener(this);
        }

        void IEventListener.OnEvent(EventArgs e)
        {
            if (e is NormalEventArgs use)
            {
                OnEvent(use);
            }
            else if (e is EquipEventArgs equip)
            {
                OnEvent(equip);
            }
        }

        /// <summary>
        /// Takes one of the item out of the bag and gives the character its Property; a food
        /// item also starts its buff (replacing the character's earlier one), which NormalBufferAction
        /// then counts down hour by hour.
        /// </summary>
        public void OnEvent(NormalEventArgs e)
        {
            var character = e?.Character as Character;
            var item = e?.ItemEx?.Item as NormalInventoryItem;
            var inventory = Game.PlayData?.PlayerInventory;
            // Only a usable item is used: one of battle use or with no use time (ore, herbs) stays.
            if (character == null || item == null || inventory == null
                || item.UseTIme == InventoryUseTime.Battle || item.UseTIme == default(InventoryUseTime))
            {
                return;
            }
            if (!inventory.Remove(e.ItemEx, 1))
            {
                Logger.LogError($"背包裡沒有 {item.Id} {item.Name}");
                return;
            }
            character.PropertiesChange(item.Property, false, false);
            if (item.normalBuffer != null)
            {
                StartBuffer(character, item.normalBuffer);
            }
        }

        /// <summary>
        /// Empties the slot (its piece goes back to the bag, its stats away), then puts one of
        /// ItemEx from the bag in it, with its stats, and lets the character follow the change
        /// (a book becomes the one studied).
        /// </summary>
        public void OnEvent(EquipEventArgs e)
        {
            var character = e?.Character as Character;
            var inventory = Game.PlayData?.PlayerInventory;
            if (character == null || inventory == null)
            {
                e?.CallBack?.Invoke();
                return;
            }
            var last = character.Equip[e.Type];
            if (last != null && e.ItemEx == last)
            {
                e.CallBack?.Invoke();
                return;
            }
            InventoryEx piece = null;
            if (e.ItemEx != null)
            {
                piece = e.ItemEx.Clone(true);
                piece.Count = 1;
                piece.IsNew = false;
                if (!inventory.Remove(e.ItemEx, 1))
                {
                    Logger.LogError($"背包裡沒有 {e.ItemEx.ItemId}");
                    e.CallBack?.Invoke();
                    return;
                }
            }
            if (last != null)
            {
                EquipProperty(character, last, true);
                inventory.Add(last, 1);
            }
            if (piece != null)
            {
                EquipProperty(character, piece, false);
            }
            character.Equip[e.Type] = piece;
            character.OnEquipChange(e.Type, piece);
            e.CallBack?.Invoke();
        }

        /// <summary>
        /// Adds (or with remove, takes away) the Property of an equipment piece to the Base of the
        /// character's stats.
        /// </summary>
        private static void EquipProperty(Character character, InventoryEx piece, bool remove)
        {
            var equip = piece.Item as EquipInventoryItem;
            if (equip?.Property != null)
            {
                character.PropertiesChange(equip.Property, false, remove);
            }
        }

        /// <summary>
        /// Records the buff in GameData.NormalBuffers for its TotalTime hours; a buff that acts every
        /// hour gets its NormalBufferAction.
        /// </summary>
        private static void StartBuffer(Character character, NormalBufferItem buffer)
        {
            var playData = Game.PlayData;
            var buffers = playData.NormalBuffers;
            if (buffers.ContainsKey(character.Id))
            {
                var token = Game.Time?.GetTimeToken(character.Id + "_" + buffers[character.Id].Type);
                if (token.HasValue && token.Value.Name != null)
                {
                    Game.Time.Unregister(token.Value);
                }
            }
            buffers[character.Id] = (buffer.Id, buffer.TotalTime, false);
            if (buffer.TriggerTime == 1 && Game.Time != null)
            {
                new NormalBufferAction(character, buffer);
            }
        }
    }
}
