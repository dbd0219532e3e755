/*
 * Describes one tab-separated record of NPC talk (a dialog line, an option or a rumor) with its
 * message, portrait placement, animations and links to the records that follow. Each link is
 * stored twice: as an id column read from the file, and as a hidden NpcTalkItem field named by its
 * LinkTo attribute. GetAllTalkItem walks those hidden fields to gather a whole conversation.
 * OnAfterItemParse saves TalkName so that Reset can later put it back.
 */
using System;
using System.Collections.Generic;
using FileHelpers;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Resource;
using UnityEngine;

namespace Fenratro.Data
{
    [ParallelRead]
    [DelimitedRecord("\t")]
    public class NpcTalkItem : Item, IResettable, IAfterItemParse
    {
        public enum eTalkItemType
        {
            Dialog,
            Option,
            Rumor
        }

        /// <summary>
        /// 決定繪圖的規則
        /// </summary>
        public enum eImageDirectionType
        {
            Left,
            Right,
            NoPainted,
            Aside,
            Center
        }

        [DisplayName("對話型態")]
        [FieldOrder(5)]
        [FieldConverter(typeof(EnumConverter<eTalkItemType>))]
        public eTalkItemType TalkItemType;

        string m_TalkID;
        /// <summary>
        /// 每次對話所使用的ID
        /// </summary>
        [FieldOrder(30)]
        [DisplayName("TalkID")]
        public string TalkID
        {
            get => m_TalkID;
            set
            {
                // string.Equals compares by value and accepts nulls, so assigning the same text,
                // or null over null, raises no change notification.
                if (string.Equals(m_TalkID, value))
                    return;
                m_TalkID = value;
                OnPropertyChanged(nameof(TalkID));
            }
        }

        /// <summary>
        /// Holds only the id text; NextDialog is the object counterpart that GetAllTalkItem
        /// follows.
        /// </summary>
        [FieldOrder(20)]
        [LinkTo(nameof(NextDialog))]
        [DisplayName("下一個對話")]
        public string NextTalkID;

        [FieldHidden]
        [Filter]
        public NpcTalkItem NextDialog;

        [FieldOrder(25)]
        [LinkTo(nameof(NextFalseDialog))]
        [DisplayName("失敗對話")]
        public string NextFalseTalkID;

        [FieldHidden]
        [Filter]
        public NpcTalkItem NextFalseDialog;

        string m_Message;
        [FieldOrder(50)]
        [DisplayName("訊息")]
        public string Message
        {
            get => m_Message;
            set
            {
                if (string.Equals(m_Message, value))
                    return;
                m_Message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        [FieldOrder(40)]
        [FieldConverter(typeof(EnumConverter<eImageDirectionType>))]
        [DisplayName("立繪方向")]
        public eImageDirectionType ImageDirectionType;

        /// <summary>
        /// Starts as an empty list rather than null. The setter compares references, so adding to
        /// or removing from the current list raises no notification; only assigning a different
        /// list does.
        /// </summary>
        List<string> m_Animations = new List<string>();
        [FieldOrder(70)]
        [DisplayName("播放動畫")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Animations
        {
            get => m_Animations;
            set
            {
                if (m_Animations == value)
                    return;
                m_Animations = value;
                OnPropertyChanged(nameof(Animations));
            }
        }

        /// <summary>
        /// One id column pairs with the whole ButtonList, which holds the option records reached
        /// from this item.
        /// </summary>
        [FieldOrder(60)]
        [LinkTo(nameof(ButtonList))]
        [Filter]
        public string ButtonID;

        [FieldHidden]
        [DisplayName("按鈕資料")]
        public List<NpcTalkItem> ButtonList;

        [FieldOrder(1000)]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        [DisplayName("條件")]
        public BaseFlowGraph Condition;

        [FieldOrder(1010)]
        [DisplayName("動作")]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph Action;

        string m_TalkName;
        [FieldHidden]
        public string TalkName
        {
            get => m_TalkName;
            set
            {
                if (string.Equals(m_TalkName, value))
                    return;
                m_TalkName = value;
                OnPropertyChanged(nameof(TalkName));
            }
        }

        [FieldHidden]
        string originalTalkName;

        public override string ToString()
        {
            return $"對話編號 : {Id}, {Message}";
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The clone shares Animations, ButtonList, the
        /// linked dialogs and both flow graphs with this item, so editing one of those lists shows
        /// through both.
        /// </summary>
        public NpcTalkItem Copy()
        {
            NpcTalkItem talkItem = (NpcTalkItem)this.MemberwiseClone();
            talkItem.Condition = this.Condition;
            talkItem.Action = this.Action;
            return talkItem;
        }

        /// <summary>
        /// Gathers every item reachable from this one through NextDialog, NextFalseDialog and
        /// ButtonList, starting with this item. The stack makes the walk depth-first, and the last
        /// item pushed is listed first: if NextDialog is B and NextFalseDialog is C, C is listed
        /// before B. An item already in the list is never pushed again, which ends the walk on
        /// cyclic links.
        /// </summary>
        public List<NpcTalkItem> GetAllTalkItem()
        {
            List<NpcTalkItem> list = new List<NpcTalkItem>();
            Stack<NpcTalkItem> stack = new Stack<NpcTalkItem>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                NpcTalkItem talkItem = stack.Pop();
                list.Add(talkItem);
                if (talkItem.NextDialog != null && !list.Contains(talkItem.NextDialog))
                {
                    stack.Push(talkItem.NextDialog);
                }
                if (talkItem.NextFalseDialog != null && !list.Contains(talkItem.NextFalseDialog))
                {
                    stack.Push(talkItem.NextFalseDialog);
                }
                if (talkItem.ButtonList != null)
                {
                    foreach (NpcTalkItem btnDialog in talkItem.ButtonList)
                    {
                        if (list.Contains(btnDialog) == false)
                        {
                            stack.Push(btnDialog);
                        }
                    }
                }
            }
            return list;
        }

        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            this.originalTalkName = this.TalkName;
        }

        /// <summary>
        /// Writes back the TalkName captured after parsing, raising a change notification only if
        /// the current name differs.
        /// </summary>
        public void Reset()
        {
            this.TalkName = this.originalTalkName;
        }
    }
}
