namespace Fenratro.Events
{
    /// <summary>
    /// Makes the inventory change that InventoryItemEventArgs asks for (InventoryAction sends it):
    /// Add and Sub add or take away Count of the item, Assign sets its count to Count, Clear takes
    /// all of it away.
    /// </summary>
    public class InventoryItemEventHandler : GlobalEventHandler<InventoryItemEventArgs>
    {
        public InventoryItemEventHandler(EventRouter router) : base(router)
        {
        }

        public override void OnEvent(InventoryItemEventArgs e)
        {
            var inventory = e?.Character?.Inventory;
            if (inventory == null || e.ItemEx == null)
            {
                return;
            }

            var held = inventory.CheckCount(inventory.FindAll(x => x.ItemId == e.ItemEx.ItemId));
            switch (e.State)
            {
                case Flow.SetFlagAction.Method.Add:
                    inventory.Add(e.ItemEx, e.Count);
                    break;
                case Flow.SetFlagAction.Method.Sub:
                    inventory.Remove(e.ItemEx, e.Count);
                    break;
                case Flow.SetFlagAction.Method.Assign:
                    if (e.Count > held)
                    {
                        inventory.Add(e.ItemEx, e.Count - held);
                    }
                    else if (e.Count < held)
                    {
                        inventory.Remove(e.ItemEx, held - e.Count);
                    }
                    break;
                case Flow.SetFlagAction.Method.Clear:
                    if (held > 0)
                    {
                        inventory.Remove(e.ItemEx, held);
                    }
                    break;
            }
        }
    }
}
