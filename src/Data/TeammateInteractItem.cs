/*
 * Describes when a teammate's interaction dialogue appears: for which character, at what trigger
 * time, on which kind of value change and in which affinity area. It also names the talk entry to
 * play and an optional flow-graph condition that must hold. Rows are tab-delimited; enum columns
 * go through EnumConverter and the condition column through BaseFlowGraphConverter.
 */
using FileHelpers;
using Fenratro.Flow;
using System.Collections.Generic;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class TeammateInteractItem : Item
    {
        private string characterIDField;
        private InteractTriggerTime triggerTimeField;
        private InteractTriggerType triggerTypeField;

        [DisplayName("CharacterID")]
        [FileHelpers.FieldOrder(5)]
        public string CharacterID
        {
            get { return characterIDField; }
            set
            {
                if (string.Equals(characterIDField, value))
                {
                    return;
                }
                characterIDField = value;
                OnPropertyChanged(nameof(CharacterID));
            }
        }

        [DisplayName("出現對話時機")]
        [FileHelpers.FieldOrder(10)]
        [FileHelpers.FieldConverter(typeof(EnumConverter<InteractTriggerTime>))]
        public InteractTriggerTime TriggerTime
        {
            get { return triggerTimeField; }
            set
            {
                if (triggerTimeField == value)
                {
                    return;
                }
                triggerTimeField = value;
                OnPropertyChanged(nameof(TriggerTime));
            }
        }
        [DisplayName("變化狀態 (數值變化時用)")]
        [FileHelpers.FieldOrder(12)]
        [FileHelpers.FieldConverter(typeof(EnumConverter<InteractTriggerType>))]
        public InteractTriggerType TriggerType
        {
            get { return triggerTypeField; }
            set
            {
                if (triggerTypeField == value)
                {
                    return;
                }
                triggerTypeField = value;
                OnPropertyChanged(nameof(TriggerType));
            }
        }

        /// <summary>
        /// A public field rather than a notifying property, so changes to it raise no
        /// PropertyChanged.
        /// </summary>
        [DisplayName("友好度變化區域 (出現對話時機為友好度時才有用)")]
        [FileHelpers.FieldOrder(15)]
        [FileHelpers.FieldConverter(typeof(EnumConverter<Area>))]
        public Area Area;

        /// <summary>
        /// LinkTo names the NpcTalkItem list as the target; that list is FieldHidden and not read
        /// from the row.
        /// </summary>
        [DisplayName("對話編號")]
        [FileHelpers.FieldOrder(20)]
        [LinkTo(nameof(NpcTalkItem))]
        public string NpcTalkItemId;

        /// <summary>
        /// FieldOrder 100 keeps this column last in each row, after NpcTalkItemId at 20.
        /// </summary>
        [DisplayName("發生條件")]
        [FileHelpers.FieldOrder(100)]
        [FileHelpers.FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph TriggerCondition;

        [FileHelpers.FieldHidden]
        public List<NpcTalkItem> NpcTalkItem;
    }
}
