using System;

namespace Fenratro.Battle
{
    /// <summary>
    /// Asks the entity manager for an empty battle unit entity.
    /// </summary>
    public class BattleUnitCreateEventArgs : EventArgs
    {
    }
}
