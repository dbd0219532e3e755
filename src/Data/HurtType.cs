namespace Fenratro.Data
{
    /// <summary>
    /// A kind of damage. The "Hurt{n}" strings name it; values 7 to 10 are the bagua damage bonuses
    /// (WgInventoryTip). No file names a member yet.
    /// </summary>
    public enum HurtType
    {
    }
}
