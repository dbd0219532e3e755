/*
 * Applies hearsay-driven changes to each NPC in the shared npcs list, pairing locations and
 * inventories with NPCs by index. Every concrete GetValue returns false outside play mode or when
 * npcs has no data. The appear, inventory and property actions build one flow action per NPC, run
 * it at once and ignore its result. The skill and talent actions edit the NPC's CharacterData
 * directly. Each processed NPC is logged. The skill and talent actions return false at the first
 * NPC that fails a check, and changes already made to earlier NPCs stay in place.
 */
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// 傳言事件
    /// </summary>
    public abstract class HearsayAction : GameAction
    {
        /// <summary>
        /// Holds the NPCs that receive the effect. Every subclass checks this list with HasData
        /// before doing anything.
        /// </summary>
        public List<NpcItem> npcs { get; set; }

        /// <summary>
        /// Holds optional positions matched to npcs by index. Only the appear action reads this
        /// list.
        /// </summary>
        public List<Vector3> locations { get; set; }

        /// <summary>
        /// Holds items matched to npcs by index. Only the inventory action reads this list.
        /// </summary>
        public List<InventoryItem> inventories { get; set; }
    }

    /// <summary>
    /// 人物事件 發生顯示、消失 npc
    /// </summary>
    [Description("傳言/人物事件/奇遇事件(新增、移除NPC)")]
    public class HearsayAppearAction : HearsayAction
    {
        /// <summary>
        /// Sets whether the NPCs are created or removed. The value is passed unchanged to every
        /// CreateRemoveNpcAction.
        /// </summary>
        [InputField("方式")]
        public CreateRemoveAction.ObjectState state;

        /// <summary>
        /// Holds one rotation shared by all NPCs, while their positions can differ.
        /// </summary>
        [InputField("面向")]
        public Vector3 eular;

        public override bool GetValue()
        {
            // 如果不是在執行中
            if (!Application.isPlaying) return false;

            // NPC 為必須
            // Location 可選
            if (npcs.HasData() == false)
            {
                return false;
            }

            for (var i = 0; i < npcs.Count; i++)
            {
                // The locations list may be shorter than npcs. For example, with three NPCs and
                // one location, the second and third NPCs get default(Vector3), the origin.
                var position = locations != null && i < locations.Count ? locations[i] : default(Vector3);
                var action = new CreateRemoveNpcAction()
                {
                    id = npcs[i].Id,
                    position = position,
                    eular = eular,
                    state = state
                };
                // The result of the inner action is ignored, so the loop continues and the method
                // returns true even if one NPC's action fails.
                action.GetValue();

                Logger.Log("奇遇事件(傳言)：" +
                    npcs[i].Id + " " +
                    state.ToString() + "在" +
                    position + ", 角度 = " +
                    eular);
            }
            return true;
        }
        public override string ToString()
        {
            return "傳言 - 奇遇事件：" + state.ToString() + " 角度" + eular;
        }
    }

    /// <summary>
    /// NPC獲得物品
    /// </summary>
    [Description("傳言/人物事件/增加、減少道具")]
    public class HearsayInventoryAction : HearsayAction
    {
        [InputField("方法")]
        public SetFlagAction.Method method;

        [InputField("數量")]
        public int count;

        public override bool GetValue()
        {
            // 如果不是在執行中
            if (!Application.isPlaying) return false;

            // 必須填入NPC
            if (npcs.HasData() == false)
            {
                return false;
            }

            for (var i = 0; i < npcs.Count; i++)
            {
                // NPCs and items are paired by index. With three NPCs and two items, the first two
                // pairs are processed, an error is logged at the third, and the method still
                // returns true.
                if (npcs.Count <= i || inventories.Count <= i)
                {
                    Logger.LogError("傳聞給道具，NPC和道具數量不相等");
                    break;
                }

                // The method and count are shared by every pair; only the NPC and the item vary.
                var action = new NPCInventoryAction()
                {
                    npcId = npcs[i].Id,
                    inventoryId = inventories[i].Id,
                    state = method,
                    count = count
                };
                action.GetValue();
                Logger.Log("獲得道具事件(傳言)：" +
                    npcs[i].Id + "." + npcs[i].Name + " " +
                    method.ToString() + count + "個 " +
                    inventories[i].Id + "." + inventories[i].Name);

            }
            return true;
        }
        public override string ToString()
        {
            return "傳言 - 物品事件：" + method.ToString() + "物品" + count + "個";
        }
    }

    /// <summary>
    /// NPC能力值增加
    /// </summary>
    [Description("傳言/人物事件/提升能力值")]
    public class HearsayPropertyAction : HearsayAction
    {
        [InputField("屬性值")]
        public CharacterProperty prop;

        [InputField("方法")]
        public SetFlagAction.Method method;

        [InputField("值")]
        public int value;

        public override bool GetValue()
        {
            // 如果不是在執行中
            if (!Application.isPlaying) return false;

            // 必須填入NPC
            if (npcs.HasData() == false)
            {
                return false;
            }

            // Every NPC receives the same property change with the same value.
            foreach (var handItems in npcs)
            {
                var action = new SetNpcPropertyAction()
                {
                    npcId = handItems.Id,
                    method = method,
                    prop = prop,
                    value = value
                };
                action.GetValue();

                Logger.Log("提升能力事件(傳言)：" +
                    handItems.Id + "." + handItems.Name + " 的 " +
                    prop + " " +
                    method.ToString() + " 了 " + value + "點");
            }
            return true;
        }

        public override string ToString()
        {
            return "傳言 - 能力事件：" + method.ToString() + " " + prop +
                " " + value + "點";
        }
    }

    /// <summary>
    /// NPC獲得秘笈
    /// </summary>
    [Description("傳言/人物事件/學會新技能")]
    public class HearsaySkillAction : HearsayAction
    {
        [InputField("技能書ID")]
        public string bookId;

        [InputField("技能點ID")]
        public string skillId;

        public override bool GetValue()
        {
            // 如果不是在執行中
            if (!Application.isPlaying) return false;

            // 必須填入NPC
            if (npcs.HasData() == false)
            {
                return false;
            }

            foreach (var handNPC in npcs)
            {
                #region 檢查錯誤
                // This check reads only fields, so when it fails it does so on the first NPC,
                // before any NPC is changed.
                if (bookId.IsNullOrEmpty() ||
                    skillId.IsNullOrEmpty())
                {
                    Logger.LogError("技能書ID 或 技能點ID 沒填");
                    return false;
                }

                var characterData = Game.EntityManager.GetComponent<CharacterData>(handNPC.Id);
                if (characterData == null)
                {
                    Logger.LogError("找不到npcid = " + handNPC.Id + "的CharacterData資料");
                    return false;
                }

                // 嘗試讀取挑選的秘笈資料格式
                var skillBook = Game.Data.Get<SkillTreeItem>(bookId);

                if (skillBook == null)
                {
                    Logger.LogError("找不到ID = " + bookId + "的秘笈");
                    return false;
                }

                // The skill must be one of the book's nodes. Node ids are compared with ==, which
                // is ordinal and case-sensitive.
                var skillNode = skillBook.GetNodes().ToList();
                if (skillNode.HasData() == false)
                {
                    Logger.LogError("秘笈 = " + skillBook.Id + ". " + skillBook.Name + "沒有設定半個技能點！");
                    return false;
                }

                else if (skillNode.Exists(
                          node => node.Id == skillId) == false)
                {
                    Logger.LogError(skillId + "不是屬於" + skillBook.Id + ". " + skillBook.Name + "秘笈的武功，是否填錯?");
                    return false;
                }

                var learnSkill = characterData.SkillTree.LearnedSkill;
                // A book the NPC has never studied gets a new LearnSkill entry first, so that its
                // ClickedNodes can be searched below.
                if (!learnSkill.ContainsKey(bookId))
                {
                    learnSkill.Add(bookId, new LearnSkill());
                }

                if (learnSkill[bookId].ClickedNodes.Exists(
                   skill => skill == skillId))
                {
                    Logger.LogError(handNPC.Id + "." + handNPC.Name + "已經學過" + skillId + "這個技能了");
                    return false;
                }
                #endregion

                // Learning is recorded only by adding the skill id to the book's clicked nodes.
                learnSkill[bookId].ClickedNodes.Add(skillId);

                Logger.Log("學習技能事件(傳言)：" +
                    handNPC.Id + "." + handNPC.Name + " 學會了秘笈 " + bookId + "的技能" + skillId);
            }
            return true;
        }
    }

    /// <summary>
    /// NPC獲得感悟
    /// </summary>
    [Description("傳言/人物事件/學會新感悟")]
    public class HearsayTalentAction : HearsayAction
    {
        public override bool GetValue()
        {
            // 如果不是在執行中
            if (!Application.isPlaying) return false;

            // 必須填入NPC
            if (npcs.HasData() == false)
            {
                return false;
            }

            foreach (var handNPC in npcs)
            {
                var characterData = Game.EntityManager.GetComponent<CharacterData>(handNPC.Id);
                if (characterData == null)
                {
                    Logger.LogError("找不到npcid = " + handNPC.Id + "的CharacterData資料");
                    return false;
                }

                // Builds a map from each TalentType value to the node count that GetNodeCount
                // reports for the NPC.
                var talentCounts = new Dictionary<TalentType, int>();
                foreach (TalentType typeGet in System.Enum.GetValues(typeof(TalentType)))
                {
                    var count = characterData.TalentData.GetNodeCount(typeGet);
                    if (!talentCounts.ContainsKey(typeGet))
                    {
                        talentCounts.Add(typeGet, 0);
                    }

                    talentCounts[typeGet] = count;
                }

                // Talent types are tried from the highest count down, and ties keep enum order
                // because OrderByDescending is stable. The first tree that is not fully learned
                // gets one new point and one auto-learned node. For example, counts A=5 (full),
                // B=3 and C=0 give the point to B. If every tree is full, the NPC is left
                // unchanged and nothing is logged.
                foreach (var item in talentCounts.ToList().OrderByDescending(x => x.Value))
                {
                    if (!characterData.TalentData.IsTreeNodeAllLearned(item.Key))
                    {
                        characterData.TalentData.NewPoint += 1;
                        characterData.TalentData.AutoLearnNode(characterData.Character, item.Key);

                        Logger.Log("學習感悟事件(傳言)：" +
                            handNPC.Id + "." + handNPC.Name + "學會了一點" + item.Key + "系感悟點"); ;
                        break;
                    }
                }
            }
            return true;
        }
        public override string ToString()
        {
            return "傳言 - 感悟事件： 學會新感悟";
        }
    }
}
