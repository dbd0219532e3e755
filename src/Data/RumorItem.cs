/*
 * A tab-delimited rumor record: group ids, a weight, the id of a talk entry, a repeat flag and a
 * condition graph. GroupId, Weight and IsRepeating are properties that notify on change.
 * TalkItemId and Condition are public fields, so assigning them raises no notification. Condition
 * has FieldOrder 1000, which places it after every other column.
 */
using FileHelpers;
using Fenratro.Flow;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class RumorItem : Item
    {
        /// <summary>
        /// Reference comparison: only assigning a different list notifies, not editing this one in
        /// place.
        /// </summary>
        private List<string> groupId;
        /// <summary>
        /// 群組編號
        /// </summary>
        [DisplayName("群組編號")]
        [FieldOrder(5)]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> GroupId
        {
            get { return groupId; }
            set
            {
                if (groupId == value)
                {
                    return;
                }
                groupId = value;
                OnPropertyChanged(nameof(GroupId));
            }
        }

        private int weight;
        /// <summary>
        /// 權重
        /// </summary>
        [DisplayName("權重")]
        [FieldOrder(10)]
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
                OnPropertyChanged(nameof(Weight));
            }
        }

        /// <summary>
        /// 對話ID
        /// </summary>
        [FieldOrder(20)]
        [DisplayName("對話ID")]
        [LinkTo(nameof(TalkItem))]
        public string TalkItemId;

        /// <summary>
        /// Hidden from the record columns. The LinkTo attribute on TalkItemId names this field as
        /// the target of that id.
        /// </summary>
        [FieldHidden]
        public NpcTalkItem TalkItem;

        private bool isRepeating;
        /// <summary>
        /// 可否重複
        /// </summary>
        [FieldOrder(30)]
        [DisplayName("可否重複")]
        public bool IsRepeating
        {
            get { return isRepeating; }
            set
            {
                if(isRepeating == value)
                {
                    return;
                }
                isRepeating = value;
                OnPropertyChanged("IsRepeating");
            }
        }

        /// <summary>
        /// 條件
        /// </summary>
        [FieldOrder(1000)]
        [DisplayName("條件")]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph Condition;

    }
}
