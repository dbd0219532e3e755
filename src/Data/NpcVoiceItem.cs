/*
 * Holds one tab-separated record listing an NPC's voice clips for each situation: ordinary dialog,
 * clicking the portrait in battle, long and short battle lines, and death. Each list is read from
 * a single column by StringListConverter. Every property raises OnPropertyChanged when it receives
 * a different list.
 */
using System;
using System.Collections.Generic;
using FileHelpers;
using Fenratro.Data;

namespace Fenratro.Data
{
    /// <summary>
    /// 角色聲音的資料
    /// </summary>
    [DelimitedRecord("\t")]
    public class NpcVoiceItem : Item
    {
        string m_NpcName;
        [FieldOrder(5)]
        [DisplayName("NPC姓名")]
        public string NpcName
        {
            get => m_NpcName;
            set
            {
                if (string.Equals(m_NpcName, value))
                    return;
                m_NpcName = value;
                OnPropertyChanged(nameof(NpcName));
            }
        }

        /// <summary>
        /// Unlike the talk record's Animations, these lists start as null, so a record built in
        /// code has null lists until they are assigned.
        /// </summary>
        List<string> m_Normal;
        [FieldOrder(10)]
        [DisplayName("一般對話語音檔")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Normal
        {
            get => m_Normal;
            set
            {
                // Compares list references, not contents. Assigning a new list with the same clips
                // still notifies, while editing the current list in place does not; the other list
                // properties follow the same rule.
                if (m_Normal == value)
                    return;
                m_Normal = value;
                OnPropertyChanged(nameof(Normal));
            }
        }


        List<string> m_Portrait;
        [FieldOrder(20)]
        [DisplayName("戰鬥點擊頭像語音")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Portrait
        {
            get => m_Portrait;
            set
            {
                if (m_Portrait == value)
                    return;
                m_Portrait = value;
                OnPropertyChanged(nameof(Portrait));
            }
        }


        List<string> m_SkillLong;
        [FieldOrder(30)]
        [DisplayName("戰鬥語音(長)")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> SkillLong
        {
            get => m_SkillLong;
            set
            {
                if (m_SkillLong == value)
                    return;
                m_SkillLong = value;
                OnPropertyChanged(nameof(SkillLong));
            }
        }

        List<string> m_SkillShort;
        [FieldOrder(40)]
        [DisplayName("戰鬥語音(短)")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> SkillShort
        {
            get => m_SkillShort;
            set
            {
                if (m_SkillShort == value)
                    return;
                m_SkillShort = value;
                OnPropertyChanged(nameof(SkillShort));
            }
        }

        List<string> m_Dead;
        [FieldOrder(50)]
        [DisplayName("戰鬥語音(死亡)")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Dead
        {
            get => m_Dead;
            set
            {
                if (m_Dead == value)
                    return;
                m_Dead = value;
                OnPropertyChanged(nameof(Dead));
            }
        }
    }
}
