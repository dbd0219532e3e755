namespace Fenratro.UI
{
    /// <summary>
    /// The trading form between the player and a store or an NPC.
    /// </summary>
    public class UIStore : UIForm
    {
        /// <summary>Why a transaction is refused, as the store controllers report it.</summary>
        public enum TransactionType
        {
            StoreNpcDontWant
        }
    }
}
