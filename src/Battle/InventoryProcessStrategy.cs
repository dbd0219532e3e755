/*
 * Resolves the use of a bag item in battle. It checks the arguments and the user, pays the cost,
 * then marks the unit and its animation as using an item. After waiting SkillHitDelay, it raises
 * UseItem and adds the item's matching properties straight onto the unit's battle values, printing
 * each change. Finally it takes one of the item from the inventory and waits HurtDelay.
 */
using System;
using System.Threading.Tasks;
using Fenratro.Data;

namespace Fenratro.Battle
{
    /// <summary>
    /// Resolves using an item in battle: pays its AP, plays the item animation, applies the item's
    /// battle values to the user (those its properties share with battle values) and takes one
    /// from the bag.
    /// </summary>
    public class InventoryProcessStrategy : BattleProcessStrategy
    {
        public InventoryProcessStrategy(BattleController controller, IDataProvider data) : base(controller, data)
        {
        }

        public override async Task Process(AttackEventArgs args)
        {
            // Only InventoryEventArgs carrying an actual item are handled. Anything else is
            // dropped without paying any cost.
            if (!(args is InventoryEventArgs itemArgs) || itemArgs.ItemEx?.Item == null)
            {
                return;
            }
            var unit = itemArgs.Attacker;
            var itemEx = itemArgs.ItemEx;
            if (unit == null || unit.HP <= 0 || unit.IsDead)
            {
                return;
            }
            // An item use is never a counter-attack, so false is passed.
            if (!PayCost(itemArgs, false))
            {
                return;
            }

            unit.IsUsingItem = true;
            var name = itemEx.Item.Name;
            controller.Print(unit, "MsgLaunch", name);

            var animation = GetAnimation(unit);
            if (animation != null)
            {
                // The animation's UseItem flag is set only when the unit has an animation.
                animation.UseItem = true;
            }
            await Wait(SkillHitDelay);

            // Scripts hear UseItem before the item's values are added.
            unit.OnEvent(BattleEventType.UseItem, itemArgs);

            if (itemEx.Item is NormalInventoryItem normal && normal.Property != null)
            {
                foreach (var property in normal.Property)
                {
                    // Each property key is read as a number. It applies only when that number is
                    // also a defined BattleProperty and the amount is not 0. A key whose number
                    // names no BattleProperty is skipped.
                    var number = (int)property.Key;
                    if (property.Value == 0 || !Enum.IsDefined(typeof(BattleProperty), number))
                    {
                        continue;
                    }
                    var battleProperty = (BattleProperty)number;
                    // The amount goes onto the unit's own value, not into its buffers.
                    unit[battleProperty] += property.Value;
                    controller.PrintProp(unit, name, battleProperty, property.Value);
                }
            }

            // Exactly one item is removed, and this step is skipped when the unit has no
            // inventory.
            unit.Inventory?.Remove(itemEx, 1);
            await Wait(HurtDelay);
        }
    }
}
