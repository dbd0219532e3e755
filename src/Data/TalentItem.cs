/*
 * Defines a talent row with display text, an icon, talent effects and stat bonuses, the conditions
 * for learning it, a linked buff id and the id of the talent it unlocks next. Effect and stat
 * columns are parsed into enum-keyed dictionaries, and the conditions are parsed from JSON.
 * OnAfterItemParse then attaches the referenced TalentItem to each talent-type condition through
 * the data provider and loads the icon sprite. For the dictionary properties, the setters compare
 * references, so editing an existing dictionary in place raises no PropertyChanged.
 */
using FileHelpers;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Data
{
    public class TalentItem : Item, IAfterItemParse
    {
        private string nameField;
        private string descField;
        private string iconNameField;
        /// <summary>
        /// Both dictionaries start empty so Values and PropertyValues are non-null before parsing.
        /// </summary>
        private Dictionary<TalentProperty, int> valuesField = new Dictionary<TalentProperty, int>();
        private Dictionary<CharacterProperty, int> propertyValuesField = new Dictionary<CharacterProperty, int>();
        private Sprite iconField;

        [DisplayName("名稱")]
        [FileHelpers.FieldOrder(5)]
        public string Name
        {
            get { return nameField; }
            set
            {
                if (string.Equals(nameField, value))
                {
                    return;
                }
                nameField = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        [DisplayName("描述")]
        [FileHelpers.FieldOrder(10)]
        public string Desc
        {
            get { return descField; }
            set
            {
                if (string.Equals(descField, value))
                {
                    return;
                }
                descField = value;
                OnPropertyChanged(nameof(Desc));
            }
        }
        [DisplayName("圖片名稱")]
        [FileHelpers.FieldOrder(15)]
        public string IconName
        {
            get { return iconNameField; }
            set
            {
                if (string.Equals(iconNameField, value))
                {
                    return;
                }
                iconNameField = value;
                OnPropertyChanged(nameof(IconName));
            }
        }
        [DisplayName("感悟特效")]
        [FileHelpers.FieldOrder(20)]
        [FileHelpers.FieldConverter(typeof(EnumIntDictionaryConverter<TalentProperty>))]
        public Dictionary<TalentProperty, int> Values
        {
            get { return valuesField; }
            set
            {
                if (valuesField == value)
                {
                    return;
                }
                valuesField = value;
                OnPropertyChanged(nameof(Values));
            }
        }

        /// <summary>
        /// Parsed from JSON; it may be null or empty, which OnAfterItemParse checks before walking
        /// it.
        /// </summary>
        [DisplayName("學習條件")]
        [FileHelpers.FieldOrder(25)]
        [FileHelpers.FieldConverter(typeof(JsonConverter<List<Condition>>))]
        [Comment("人物數值(武功 數值)擁有的天賦點(天賦,0,天賦點ID)")]
        public List<Condition> LearningCondition;

        [DisplayName("人物屬性")]
        [FileHelpers.FieldOrder(30)]
        [FileHelpers.FieldConverter(typeof(EnumIntDictionaryConverter<CharacterProperty>))]
        public Dictionary<CharacterProperty, int> PropertyValues
        {
            get { return propertyValuesField; }
            set
            {
                if (propertyValuesField == value)
                {
                    return;
                }
                propertyValuesField = value;
                OnPropertyChanged(nameof(PropertyValues));
            }
        }
        /// <summary>
        /// LinkTo names the Buffer list as the target of this id; Buffer itself is FieldHidden and
        /// not read from the row.
        /// </summary>
        [FileHelpers.FieldOrder(80)]
        [DisplayName("Buff Id")]
        [LinkTo(nameof(Buffer))]
        public string BufferId;

        [DisplayName("學了這點會開啟哪一點")]
        [FileHelpers.FieldOrder(100)]
        public string OpenNextId;

        [FileHelpers.FieldHidden]
        [Filter]
        public Sprite Icon
        {
            get { return iconField; }
            private set
            {
                if (iconField == value)
                {
                    return;
                }
                iconField = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        [Filter]
        [FileHelpers.FieldHidden]
        public List<BufferItem> Buffer;

        /// <summary>
        /// Resolves talent-type learning conditions before loading the icon, so a talent with no
        /// IconName still gets its conditions linked, because the empty-name check returns only
        /// after that loop. For each such condition, Value2 is the id looked up with
        /// data.Get&lt;TalentItem&gt; and passed to SetItem; other condition types are left as they
        /// are.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            // condition
            if (LearningCondition != null && LearningCondition.Count > 0)
            {
                foreach(Condition condition in LearningCondition)
                {
                    if(condition.Type == ConditionType.Talent)
                    {
                        var talent = data.Get<TalentItem>(condition.Value2);
                        condition.SetItem(talent);
                    }
                }
            }

            if (IconName.IsNullOrEmpty())
            {
                return;
            }
            // The sprite path comes from formatting IconName into GameConfig.TalentIconPath.
            Icon = res.Load<Sprite>(string.Format(GameConfig.TalentIconPath, IconName));
        }
    }
}
