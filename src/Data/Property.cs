using System;

namespace Fenratro.Data
{
    /// <summary>
    /// One stat of a character: Base is its own value (what a save keeps), Extra the bonuses that
    /// titles, talents, learned skills and the inner art add while they hold, and Value the sum.
    /// </summary>
    public class Property
    {
        private int baseValue;
        private int extra;

        /// <summary>
        /// Raised after Base or Extra changes, with the Value before the change and this Property.
        /// </summary>
        public event Action<int, Property> PropertyChanged;

        public int Base
        {
            get { return baseValue; }
            set
            {
                if (baseValue == value)
                {
                    return;
                }
                var last = Value;
                baseValue = value;
                PropertyChanged?.Invoke(last, this);
            }
        }

        public int Extra
        {
            get { return extra; }
            set
            {
                if (extra == value)
                {
                    return;
                }
                var last = Value;
                extra = value;
                PropertyChanged?.Invoke(last, this);
            }
        }

        public int Value => baseValue + extra;

        public override string ToString()
        {
            return extra == 0 ? baseValue.ToString() : $"{Value} ({baseValue}{(extra > 0 ? "+" : string.Empty)}{extra})";
        }
    }
}
