using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    /// <summary>
    /// Gives a character back one of an item it lost in battle: the constructor registers the
    /// action on the game clock under the token name for (days, hours) from now, and GetValue
    /// adds the item when the time comes.
    /// </summary>
    [Description("程式用/ReplenishAction")]
    public class ReplenishAction : GameAction
    {
        public string characterID;

        public string itemId;

        /// <summary>
        /// The game time the restock was registered at, for the log.
        /// </summary>
        public string registerTime;

        public ReplenishAction()
        {
        }

        public ReplenishAction(string characterID, string itemId, string timeId, (int day, int hour) time, string registerTime)
        {
            this.characterID = characterID;
            this.itemId = itemId;
            this.registerTime = registerTime;
            Game.Time.Register(timeId, this, time.day, time.hour);
        }

        public override bool GetValue()
        {
            if (characterID.IsNullOrEmpty() || itemId.IsNullOrEmpty() || !Game.Character.ContainsKey(characterID))
            {
                return false;
            }
            var character = Game.Character[characterID];
            if (character?.Inventory == null)
            {
                return false;
            }
            character.Inventory.Add(new InventoryEx { ItemId = itemId }, 1);
            Logger.Log($"{characterID} 補貨 {itemId} (登記於 {registerTime})");
            return base.GetValue();
        }
    }
}
