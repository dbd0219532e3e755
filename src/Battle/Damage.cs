using MoonSharp.Interpreter;

namespace Fenratro.Battle
{
    /// <summary>
    /// A change of HP that was applied to a unit, as the message shows it.
    /// </summary>
    [MoonSharpUserData]
    public class Damage
    {
        public BattleUnit Target { get; set; }

        /// <summary> HP lost (negative for HP gained). </summary>
        public int Value { get; set; }

        public MessageType Type { get; set; }

        public override string ToString()
        {
            return $"{Target} {Type} {Value}";
        }
    }
}
