/*
 * A tab-delimited record that describes an item that can be reforged: item id, reforge category,
 * quench title, weight, durability, damage per HurtType, initial effects and required materials.
 * The FieldOrder numbers set the column order and leave gaps between values. Every setter returns
 * early when the new value equals the stored one. Otherwise it stores the value and raises
 * OnPropertyChanged with the property's name.
 */
using FileHelpers;
using System.Collections.Generic;
using System.Xml.Serialization;
using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// 重鍛武器資訊
    /// </summary>
    [DelimitedRecord("\t")]
    public class ReforgeItem : Item
    {
        private string itemId;
        /// <summary>
        /// 物品ID
        /// </summary>
        [FieldOrder(5)]
        [DisplayName("物品ID")]
        public string ItemId
        {
            get { return itemId; }
            set
            {
                // The early return keeps a repeated assignment from raising a change notification.
                if (itemId == value)
                {
                    return;
                }
                itemId = value;
                OnPropertyChanged("ItemId");
            }
        }

        private ReforgeType type;
        /// <summary>
        /// 重鍛分類
        /// </summary>
        [FieldOrder(10)]
        [DisplayName("重鍛分類")]
        public ReforgeType Type
        {
            get { return type; }
            set
            {
                if (type == value)
                {
                    return;
                }
                type = value;
                OnPropertyChanged("Type");
            }
        }

        private string quenchTitle;
        /// <summary>
        /// 淬鍊名稱
        /// </summary>
        [FieldOrder(15)]
        [DisplayName("淬鍊名稱")]
        public string QuenchTitle
        {
            get { return quenchTitle; }
            set
            {
                if (quenchTitle == value)
                {
                    return;
                }
                quenchTitle = value;
                OnPropertyChanged("QuenchTitle");
            }
        }

        private int weight;
        /// <summary>
        /// 重量
        /// </summary>
        [FieldOrder(20)]
        [DisplayName("重量")]
        public int Weight
        {
            get { return weight; }
            set
            {
                if (weight == value)
                {
                    return;
                }
                weight = value;
                OnPropertyChanged("Weight");
            }
        }

        /// <summary>
        /// Chains to Item's constructor only. The backing fields keep their defaults, so Hurt,
        /// Effect and ReforgeMaterials are null until they are assigned.
        /// </summary>
        public ReforgeItem() : base() { }

        private int durability;
        /// <summary>
        /// 耐久
        /// </summary>
        [FieldOrder(25)]
        [DisplayName("耐久")]
        public int Durability
        {
            get { return durability; }
            set
            {
                if (durability == value)
                {
                    return;
                }
                durability = value;
                OnPropertyChanged("Durability");
            }
        }

        /// <summary>
        /// Damage values indexed by HurtType, read and written through EnumIntArrayConverter.
        /// </summary>
        private EnumArray<HurtType, int> hurt;
        /// <summary>
        /// 傷害
        /// </summary>
        [FieldOrder(30)]
        [FieldConverter(typeof(EnumIntArrayConverter<HurtType>))]
        [DisplayName("傷害")]
        public EnumArray<HurtType, int> Hurt
        {
            get { return hurt; }
            set
            {
                if(hurt == value)
                {
                    return;
                }
                hurt = value;
                OnPropertyChanged("Hurt");
            }
        }

        /// <summary>
        /// List equality here is by reference. Assigning a new list with the same contents still
        /// notifies, and changing the existing list in place raises nothing.
        /// </summary>
        private List<string> effect;
        /// <summary>
        /// 初始效果
        /// </summary>
        [FieldOrder(40)]
        [FieldConverter(typeof(StringListConverter))]
        [DisplayName("初始效果")]
        public List<string> Effect
        {
            get { return effect; }
            set
            {
                if(effect == value)
                {
                    return;
                }
                effect = value;
                OnPropertyChanged("Effect");
            }
        }

        /// <summary>
        /// Material requirements as string keys mapped to int values, converted by
        /// StringDictionaryConverter. Like Effect, only replacing the whole dictionary raises a
        /// notification.
        /// </summary>
        private Dictionary<string, int> reforgeMaterials;
        /// <summary>
        /// 需求強化材料
        /// </summary>
        [FieldOrder(50)]
        [FieldConverter(typeof(StringDictionaryConverter))]
        [DisplayName("需求強化材料")]
        public Dictionary<string, int> ReforgeMaterials
        {
            get { return reforgeMaterials; }
            set
            {
                if(reforgeMaterials == value)
                {
                    return;
                }
                reforgeMaterials = value;
                OnPropertyChanged("ReforgeMaterials");
            }
        }
    }
}
