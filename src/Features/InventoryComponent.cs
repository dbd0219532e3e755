/*
 * Wraps an Inventory for an entity, filled at construction from a map of item ids to counts; a
 * null map leaves it empty. Each entry becomes an InventoryEx keyed by its item id and is added
 * with its count. The enable and disable hooks do nothing.
 */
namespace Fenratro.Features
{
    using System;
    using System.Collections.Generic;
    using Artemis;
    using Artemis.Attributes;
    using Artemis.Interface;
    using Fenratro.Data;

    public class InventoryComponent : IGameComponent
    {
        public Inventory Inventory { get; set; } = new Inventory();

        public InventoryComponent(Dictionary<string , int> inventory)
        {
            if(inventory == null) {
                return;
            }

            foreach(var item in inventory) {
                var invEX = new InventoryEx
                {
                    ItemId = item.Key,
                };
                var num = 0;
                try {
                    num = item.Value;
                }
                catch(Exception) {
                    Logger.Log(item.Value + "不是數字!!!!!!!!");
                }
                Inventory.Add(invEX , num);
            }
        }

        public void OnDisabled(Entity e)
        {
            
        }

        public void OnEnabled(Entity e)
        {
            
        }
    }
}
