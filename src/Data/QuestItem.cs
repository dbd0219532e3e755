using System.Collections.Generic;
using FileHelpers;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Resource;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// A quest. A main quest lists its side quests (SideQuestId), each of which then has it as
    /// Parent; a side quest is done when the bag holds NeedInventory. Accepting runs AcceptAction
    /// and starts the TimeLimit, finishing runs CompleteAction and gives Exp and Property.
    /// CurrentType and Timer are the state of the running game.
    /// </summary>
    [DelimitedRecord("\t")]
    public class QuestItem : Item, IMapInfoBase, IAfterItemParse
    {
        [FieldOrder(5), DisplayName("名稱")]
        public string Name { get; set; }

        [FieldOrder(10), DisplayName("描述")]
        public string Desc;

        [FieldOrder(15), DisplayName("類型")]
        [FieldConverter(typeof(EnumConverter<QuestType>))]
        public QuestType Type;

        /// <summary>
        /// Where the quest leads on the map; zero for nowhere.
        /// </summary>
        [FieldOrder(20), DisplayName("位置")]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Position { get; set; }

        /// <summary>
        /// The side quests in order, e.g. "Q10001,Q10002".
        /// </summary>
        [FieldOrder(25), DisplayName("子任務")]
        [LinkTo(nameof(SideQuests))]
        public string SideQuestId = string.Empty;

        [FieldHidden]
        public List<QuestItem> SideQuests;

        /// <summary>
        /// The main quest of a side quest.
        /// </summary>
        [FieldHidden]
        public QuestItem Parent;

        /// <summary>
        /// Item id to the count that finishes the quest, e.g. "(it001,3)".
        /// </summary>
        [FieldOrder(30), DisplayName("需求物品")]
        [FieldConverter(typeof(StringDictionaryConverter))]
        public Dictionary<string, int> NeedInventory;

        /// <summary>
        /// Hours to finish before the quest fails; 0 for no limit.
        /// </summary>
        [FieldOrder(35), DisplayName("時限")]
        public int TimeLimit;

        /// <summary>
        /// Whether accepting this side quest shows its description as its main quest's.
        /// </summary>
        [FieldOrder(40), DisplayName("更新描述")]
        public bool IsUpdateDesc;

        [FieldOrder(45), DisplayName("獎勵經驗")]
        public int Exp;

        [FieldOrder(50), DisplayName("獎勵數值")]
        [FieldConverter(typeof(CharacterPropertyDictionaryConverter))]
        public Dictionary<CharacterProperty, int> Property;

        [FieldOrder(1000), DisplayName("接取動作")]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph AcceptAction;

        [FieldOrder(1010), DisplayName("完成動作")]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph CompleteAction;

        [FieldHidden]
        public QuestState CurrentType;

        /// <summary>
        /// The time limit's token while it runs.
        /// </summary>
        [FieldHidden]
        public TimeToken Timer;

        /// <summary>
        /// Makes this quest the Parent of each of its side quests.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            if (SideQuests == null)
            {
                return;
            }
            foreach (var side in SideQuests)
            {
                side.Parent = this;
            }
        }

        public bool IsMain()
        {
            return Type == QuestType.Main || Type == QuestType.Major;
        }

        /// <summary>
        /// The side quests, empty for none.
        /// </summary>
        public List<QuestItem> GetSubQuests()
        {
            return SideQuests ?? new List<QuestItem>();
        }

        /// <summary>
        /// Red when failed, grey when completed, otherwise gold for a main quest and white for a
        /// side quest.
        /// </summary>
        public Color GetTextColor()
        {
            switch (CurrentType)
            {
                case QuestState.Failed:
                    return new Color(0.85f, 0.25f, 0.25f, 1f);
                case QuestState.Completed:
                    return Color.gray;
            }
            return IsMain() ? new Color(1f, 0.85f, 0.4f, 1f) : Color.white;
        }

        public override string ToString()
        {
            return Id + " " + Name;
        }
    }
}
