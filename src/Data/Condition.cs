/*
 * Holds one test: a type, two string values and an operator, checked against a character.
 * CheckCondition picks the quantity to compare from Type: a character stat, a clicked talent node,
 * a count of talent nodes, or a count of items in the player inventory. It then compares that
 * quantity with Value2 through GetCheck and stores the answer in IsOK. Property and TypeTalent
 * convert Value1 to and from an enum for editing. SetItem attaches an Item, which TalentItem and
 * InventoryItem expose as typed views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Flow;
using Fenratro.Utility;
using Newtonsoft.Json;

namespace Fenratro.Data
{
    /// <summary>
    /// 條件
    /// </summary>
    public class Condition
    {
        /// <summary>
        /// Excluded from JSON and assigned only through SetItem, so a deserialized condition has no
        /// item until SetItem is called.
        /// </summary>
        [JsonIgnore]
        [Filter]
        private Item item;

        private enum Member
        {
            type,
            value1,
            value2,
            op
        }

        /// <summary>
        /// 條件型態
        /// </summary>
        [DisplayName("條件類型")]
        public ConditionType Type { get; set; }

        /// <summary>
        /// 數值一
        /// </summary>
        [DisplayName("數值一")]
        public string Value1 { get; set; }

        /// <summary>
        /// 數值二
        /// </summary>
        [DisplayName("數值二")]
        public string Value2 { get; set; }

        /// <summary>
        /// 運算子
        /// </summary>
        [DisplayName("比較值")]
        public Operator Operator { get; set; }
        
        /// <summary>
        /// The as-cast yields null when no item is set or when the attached item is of another
        /// type; InventoryItem below behaves the same way.
        /// </summary>
        [Filter]
        [JsonIgnore]
        public TalentItem TalentItem => item as TalentItem;

        [Filter]
        [JsonIgnore]
        public InventoryItem InventoryItem => item as InventoryItem;

        /// <summary>
        /// The symbols follow GetCheck, where GreaterThen and LessThen are inclusive, so ≧ and ≦
        /// are shown. Any other Operator value gives an empty string.
        /// </summary>
        [Filter]
        [JsonIgnore]
        public string OperatorString
        {
            get
            {
                string op = string.Empty;
                switch (Operator)
                {
                    case Operator.GreaterThen:
                        op = "≧";
                        break;
                    case Operator.Equal:
                        op = "=";
                        break;
                    case Operator.LessThen:
                        op = "≦";
                        break;
                    case Operator.NotEqual:
                        op = "!=";
                        break;
                }
                return op;
            }
        }

        /// <summary>
        /// Holds the result of the most recent CheckCondition call and stays false until the first
        /// call.
        /// </summary>
        [Filter]
        [JsonIgnore]
        public bool IsOK { get; private set; }

        public Condition()
        {
            Type = ConditionType.None;
        }

        /// <summary>
        /// The array must have at least three elements, or indexing throws. Enum.Parse accepts a
        /// name or a numeric string and throws on anything else. A fourth element is optional;
        /// without it Operator keeps its default value.
        /// </summary>
        public Condition(string[] array)
        {
            Type = (ConditionType)Enum.Parse(typeof(ConditionType), array[0]);
            Value1 = array[1].Trim();
            Value2 = array[2].Trim();
            if (array.Length > 3)
            {
                Operator = (Operator)Enum.Parse(typeof(Operator), array[3]);
            }
        }

        /// <summary>
        /// 取得布林值是否符合條件
        /// </summary>
        /// <param name="value1">值一</param>
        /// <param name="value2">值二</param>
        /// <returns>符合條件回傳true</returns>
        private bool GetCheck(int value1, int value2)
        {
            // The comparisons include equality: with GreaterThen, 5 against 5 gives true.
            switch (Operator)
            {
                case Operator.GreaterThen:
                    return value1 >= value2;
                case Operator.Equal:
                    return value1 == value2;
                case Operator.LessThen:
                    return value1 <= value2;
                case Operator.NotEqual:
                    return value1 != value2;
            }
            // An operator outside the four cases above always passes.
            return true;
        }

        public bool CheckCondition(Character character)
        {
            // Cleared first, so a Type that matches no branch returns false.
            IsOK = false;
            if (Type == ConditionType.None)
            {
                IsOK = true;
            }
            // This is a plain if, not an else-if after the None check. None matches none of the
            // later branches, so its true result survives.
            if (Type == ConditionType.Property)
            {
                // Value1 must name a CharacterProperty or give its number, otherwise Enum.Parse
                // throws. If Value2 does not parse, TryParse leaves value2 at 0.
                CharacterProperty characterProperty = (CharacterProperty)Enum.Parse(typeof(CharacterProperty), Value1);
                int value2;
                int.TryParse(Value2, out value2);
                IsOK = GetCheck(character.Data[characterProperty].Value, value2);
            }
            else if (Type == ConditionType.Talent)
            {
                // Here Value2, not Value1, is the talent node id. IndexOf gives -1 when the node
                // is not clicked, so with GreaterThen against 0 a clicked node passes (index 0 or
                // more) and a missing one fails (-1).
                int value1 = character.TalentData.ClickedNodes.IndexOf(Value2);
                IsOK = GetCheck(value1, 0);
            }
            else if (Type == ConditionType.InventoryItem)
            {
                // Reads the global player inventory, not the character argument.
                Inventory playerInv = Game.PlayData.PlayerInventory;
                List<InventoryEx> lstItem = playerInv.FindAll(x => x.ItemId == Value1);
                int num = playerInv.CheckCount(lstItem);
                int value2;
                int.TryParse(Value2, out value2);
                IsOK = GetCheck(num, value2);
            }
            else if (Type == ConditionType.TalentType)
            {
                TalentType talentType = (TalentType)Enum.Parse(typeof(TalentType), Value1);
                int value2;
                int.TryParse(Value2, out value2);
                // Counts clicked node ids whose text starts with the enum's integer value. For a
                // value of 2 with clicked ids "201", "205" and "310", num is 2.
                int num = character.TalentData.ClickedNodes.Where(id => id.StartsWith(((int)talentType).ToString())).Count();
                IsOK = GetCheck(num , value2);
            }
            else if(Type == ConditionType.Ask)
            {
                // Ask is not tested here; it always passes.
                IsOK = true;
            }
            return IsOK;
        }

        /// <summary>
        /// Outside the Property type, or when Value1 is empty, the getter returns HP. The setter
        /// stores the enum's number as text, which both this getter and CheckCondition can parse
        /// back. For other types the setter does nothing.
        /// </summary>
        [DisplayName("當類型是武功的時候才有用")]
        [JsonIgnore]
        public CharacterProperty Property
        {
            get
            {
                if (Type == ConditionType.Property && !Value1.IsNullOrEmpty())
                {
                    return (CharacterProperty)Enum.Parse(typeof(CharacterProperty), Value1);
                }
                return CharacterProperty.HP;
            }
            set
            {
                if (Type == ConditionType.Property)
                {
                    Value1 = ((int)value).ToString();
                }
            }
        }

        /// <summary>
        /// A Value1 that fails to parse, an empty Value1, or a non-TalentType condition all read
        /// back as Fast. The setter stores the numeric form only when Type is TalentType.
        /// </summary>
        [DisplayName("當類型是擁有天賦類別總個數的時候才有用")]
        [JsonIgnore]
        public TalentType TypeTalent
        {
            get
            {
                TalentType talentType;
                if (Type == ConditionType.TalentType && !Value1.IsNullOrEmpty())
                {
                    try
                    {
                        talentType = (TalentType)Enum.Parse(typeof(TalentType), Value1);
                    }
                    catch
                    {
                        return TalentType.Fast;
                    }
                }
                else
                {
                    return TalentType.Fast;
                }
                return talentType;
            }
            set
            {
                if (Type == ConditionType.TalentType)
                {
                    Value1 = ((int)value).ToString();
                }
            }
        }

        public void SetItem(Item item)
        {
            this.item = item;
        }

        /// <summary>
        /// Writes the type as a number, then Value1 and Value2, comma-separated. Operator is left
        /// out, so a three-field array made from this text leaves Operator at its default in the
        /// array constructor.
        /// </summary>
        public override string ToString()
        {
            return $"{(int)Type},{Value1},{Value2}";
        }
    }
}
