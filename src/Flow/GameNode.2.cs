/*
 * Scriptable flow actions that apply gameplay changes when a node runs GetValue. They change NPC
 * stats, inventories, schedules, appearance, animation, status and nicknames, the player's team,
 * money, area friendliness and unlocked nicknames and teleporters. Most actions resolve their
 * target at run time through Graph variables, GetEntity, GetItem or Game.EntityManager. They then
 * write to shared state in Game.PlayData, Game.Data items or entity components. Many return false
 * outside play mode, so an editor-time evaluation leaves game state alone. Add, Sub, Assign and
 * Clear from SetFlagAction.Method are turned into one signed amount where the target only accepts
 * an addition.
 */
using Artemis;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace Fenratro.Flow
{
    /// <summary>
    /// Changes one property of a character, or of a battle unit when no character can be found. A
    /// Character held in the Graph wins over npcId, and npcId is looked up only when the Graph has
    /// none.
    /// </summary>
    [Description("動作/回饋/NPC/設定 NPC 數值")]
    public class SetNpcPropertyAction : GameAction
    {
        /// <summary>
        /// Used only when the Graph holds no ICharacter; it is ignored while one is present.
        /// </summary>
        [InputField("NPC ID")]
        public string npcId = string.Empty;

        [InputField("數值")]
        public CharacterProperty prop;

        [InputField("值")]
        public int value;

        /// <summary>
        /// Every mode is reduced to a single signed amount. Assign and Clear work it out from the
        /// current value, so the outcome is an absolute value.
        /// </summary>
        [InputField("修改方式\n(Add = 加, Sub = 減, Assign = 指定, Clear = 清為 0)")]
        public SetFlagAction.Method method;

        /// <summary>
        /// Lookup order is Graph ICharacter, then the CharacterData on the entity npcId names, then
        /// a Graph BattleUnit. If all three are missing it returns false and changes nothing.
        /// </summary>
        public override bool GetValue()
        {
            // Editor-time evaluation returns before touching any character data.
            if (!Application.isPlaying)
            {
                return false;
            }
            var chara = Graph?.GetVariable<ICharacter>();
            if (chara == null)
            {
                chara = GetEntity(npcId)?.GetComponent<CharacterData>()?.Character;
            }

            if (chara != null)
            {
                // Add passes value through unchanged, and Sub flips its sign.
                var num = value;
                switch (method)
                {
                    case SetFlagAction.Method.Add:
                        break;
                    case SetFlagAction.Method.Sub:
                        num = -value;
                        break;
                    // The amount is worked out against Base, not against Extra. With Base 30 and
                    // value 50, num is 20, which added to Base 30 gives 50.
                    case SetFlagAction.Method.Assign:
                        num = value - chara.Data[prop].Base;
                        break;
                    // Negating the current Base gives an amount that takes Base to zero.
                    case SetFlagAction.Method.Clear:
                        num = -chara.Data[prop].Base;
                        break;
                }

                // Every mode ends in this one call, so Assign and Clear rely on AddProperty adding
                // num to the same Base read above.
                chara.AddProperty(prop, num);
            }
            else
            {
                // Fallback for battle scripts, where the Graph carries a BattleUnit instead of a
                // character.
                var battleUnit = Graph?.GetVariable<BattleUnit>();
                if (battleUnit == null)
                {
                    return false;
                }
                // The CharacterProperty is mapped to its battle counterpart, and the unit is
                // indexed by that.
                var property = prop.ToBattleProperty();

                var num = value;
                switch (method)
                {
                    case SetFlagAction.Method.Add:
                        break;
                    case SetFlagAction.Method.Sub:
                        num = -value;
                        break;
                    case SetFlagAction.Method.Assign:
                        num = value - battleUnit[property];
                        break;
                    case SetFlagAction.Method.Clear:
                        num = -battleUnit[property];
                        break;
                }

                battleUnit[property] += num;

                // The change is printed only when the Graph also holds the controller and a
                // NormalInventoryItem that supplies the display name. The signed num is passed,
                // not the resulting value.
                var battle = Graph?.GetVariable<BattleController>();
                var characterEntity = Graph?.GetVariable<NormalInventoryItem>();
                if (battle != null && characterEntity != null)
                {
                    battle.PrintProp(battleUnit, characterEntity.Name, property, num);
                }
            }

            // Both branches end here once a target was found. The only early false returns come
            // from play-mode and missing-target checks.
            return base.GetValue();
        }
    }
    /// <summary>
    /// Inventory change on an NPC's character instead of the player's. It reuses the fields
    /// inherited from InventoryAction but acts on the inventory directly and sends no inventory or
    /// hint events.
    /// </summary>
    [Description("動作/回饋/NPC/增加或移除NPC物品")]
    public class NPCInventoryAction : InventoryAction
    {
        [InputField("NPC ID", true)]
        public string npcId;

        public override bool GetValue()
        {

            // npcId is taken as the entity id under which the CharacterData is registered.
            var character = GetCharacter(npcId);
            if (character == null)
            {
                return false;
            }
            // Either an item id or a prebuilt itemEx is needed. With neither, the action returns
            // false.
            if (!string.IsNullOrEmpty(inventoryId) || itemEx != null)
            {
                // The InventoryEx built here is kept in itemEx and reused on later calls, so a
                // later change to inventoryId has no effect once it exists.
                if (itemEx == null)
                {
                    itemEx = new InventoryEx { ItemId = inventoryId };
                }

                DoAction(character.Inventory);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only Add and Sub have an effect, and Assign and Clear fall through to no-op. GetValue
        /// still returns true for them.
        /// </summary>
        private void DoAction(Inventory inv)
        {
            switch (state)
            {
                case SetFlagAction.Method.Add:
                    inv.Add(itemEx, count);
                    break;
                case SetFlagAction.Method.Sub:
                    inv.Remove(itemEx, count);
                    break;
                default:
                    break;
            }

        }
        public override string ToString()
        {
            return $"{state} 物品編號 {inventoryId ?? "NULL"} {count} 個";
        }
    }

    /// <summary>
    /// Keeps an NPC away for a number of hours by writing a time flag named after the NPC. An empty
    /// npcId makes it use the NPC on the Graph's Entity.
    /// </summary>
    [Description("動作/回饋/NPC/NPC幾天內不會出現")]
    public class NPCTimeAction : GameAction
    {
        [InputField("NPCID")]
        public string npcId;

        [InputField("時間(小時)")]
        public int hours;

        public override bool GetValue()
        {
            // With an npcId given, hours is used as entered and no random value is drawn.
            var path = npcId;
            if (path.IsNullOrEmpty())
            {
                var comp = Graph?.GetVariable<Entity>()?.GetComponent<NpcObjectComponent>();
                if (comp != null && comp.Npc != null)
                {
                    var item = comp.Npc.CharacterItem;
                    // Only when hours is 0 is a value picked from the NPC's ResetRange. A nonzero
                    // hours entered by the designer is kept.
                    if (item != null && hours == 0)
                    {
                        hours = UnityEngine.Random.Range(item.ResetRange.Item1, item.ResetRange.Item2);
                    }
                    path = comp.Npc.Id;
                }
            }

            // The work is handed to SetTimeBlackboardAction, and its result is returned. The flag
            // key is the NPC id with "Time" appended, and the blackboard action owns how the hours
            // are stored.
            var action = new SetTimeBlackboardAction
            {
                flagName = path + "Time",
                hours = hours
            };
            return action.GetValue();
        }

        public override string ToString()
        {
            return "npc " + npcId;
        }
    }
    
    /// <summary>
    /// Schedules one or more NPCs to recheck their behaviour a set number of hours from now. It
    /// writes an id-to-hour entry per NPC into Game.PlayData.WaitForBehaviorCheckList.
    /// </summary>
    [Description("動作/回饋/NPC/NPC幾小時後整理作息")]
    public class WaitForBehaviorResetAction : GameAction
    {
        [InputField("NPC ID")]
        public string npcId;
        [InputField("幾小時後(1~23)")]
        public int waitHour;
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // npcId may hold several ids separated by commas. Spaces around them are not trimmed,
            // so "a, b" looks up " b".
            var ids = npcId.Split(',');
            foreach (var id in ids)
            {
                // The first missing entity stops the loop, so ids before it are already recorded
                // and ids after it are skipped.
                var entity = GetEntity(id);
                if (entity == null)
                {
                    Logger.LogError("找不到ID = " + id + "的Entitry");
                    return base.GetValue();
                }
                // The range check runs inside the loop, so with an out-of-range waitHour no id is
                // recorded.
                if (waitHour <= 0 || waitHour >= 24)
                {
                    Logger.LogError("幾小時後請填1~23之間的整數數字");
                    return base.GetValue();
                }
                
                // The target is stored as an hour of day and wraps at midnight. At hour 22 with
                // waitHour 5, t is 27 % 24 = 3.
                var t = (Game.Time.CurrentTime.Hour+waitHour) % 24;
                Game.PlayData.WaitForBehaviorCheckList.Add(id, t);
            }

            return base.GetValue();
        }

    }

    /// <summary>
    /// Sets an NPC's default talk id and caches the matching NpcTalkItem on the NPC data.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 對話 ID")]
    public class SetNpcTalkIdAction : SetNpcDefaultAction
    {
        [InputField("對話 ID")]
        public string talkId;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            var item = GetItem();
            if (item != null)
            {
                item.Npc.TalkID = talkId;
                // The item is looked up from talkId and stored beside it. An unknown id leaves
                // TalkItem as whatever Game.Data.Get returns for it.
                item.Npc.TalkItem = Game.Data.Get<NpcTalkItem>(talkId);
            }

            return base.GetValue();
        }

        public override string ToString()
        {
            return "設定 NPC 對話 ID 為 " + (talkId ?? "NULL");
        }
    }

    /// <summary>
    /// Replaces the NPC's default schedule id. The id is stored without checking that a matching
    /// schedule exists.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/更改 NPC 預設排程")]
    public class SetNpcScheduleAction : SetNpcDefaultAction
    {
        [InputField("排成編號 ID")]
        public string behaviourId;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            var item = GetItem();
            if (item != null)
            {
                item.Npc.DefScheduleId = behaviourId;
            }

            return base.GetValue();
        }

        public override string ToString()
        {
            return "設定 NPC 預設排成 為 " + (behaviourId ?? "NULL");
        }
    }

    /// <summary>
    /// Changes an NPC's appearance data and, when the NPC has a scene object, its avatar as well.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 外觀")]
    public class SetNpcAppearanceAction : SetNpcDefaultAction
    {
        [InputField("外觀編號")]
        public string appearanceId;

        /// <summary>
        /// Both caches are skipped by JSON serialization and filled on first use. Once set, later
        /// calls reuse them and skip the lookups by id.
        /// </summary>
        [JsonIgnore] public AppearanceItem item;
        [JsonIgnore] public NpcObjectComponent comp;
        
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // comp may already be assigned by other code. Only a null comp makes it fall back to
            // GetItem.
            if (comp == null)
            {
                comp = GetItem();
            }
            // A missing NPC is not treated as failure; the action goes on to base.GetValue.
            if (comp == null)
            {
                return base.GetValue();
            }

            if (item == null)
            {
                item = Game.Data.Get<AppearanceItem>(appearanceId);
            }

            // An unknown appearance id is a failure. It is logged and returns false before any NPC
            // data changes.
            if (item == null)
            {
                Logger.LogError(comp.Npc.Id + " 換外觀錯誤  : 找不到ID = " + appearanceId + " 的外觀");
                return false;
            }

            // Id and item are both written, so the stored id always matches the applied
            // appearance.
            comp.Npc.AppearanceId = item.Id;
            comp.Npc.Appearance = item;
            // Without a spawned object only the data changes, and the avatar is not touched. The
            // fashion change is called with an empty completion callback.
            if (comp.Object != null)
            {
                var ac = comp.Owner.GetComponent<Fenratro.Features.Wearing.AvatarComponent>();
                if (ac != null)
                {
                    ac.ChangeFashion(item, () => { });
                }
                else
                {
                    Logger.LogError(comp.Npc.Id + " 換外觀錯誤  : " + appearanceId + " 因為他沒avatar");
                }
            }

            return base.GetValue();
        }

        public override string ToString()
        {
            return "設定 NPC 外觀編號 為 " + (appearanceId ?? "NULL");
        }
    }
    /// <summary>
    /// Sets the idle clip an NPC plays by default. If the NPC is spawned, the clip is also swapped
    /// into its animator.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 預設動畫")]
    public class SetNpcDefaultAnimationAction : SetNpcDefaultAction
    {
        [InputField("動畫名稱")]
        public string clipName;

        [JsonIgnore] public AnimationClip clip;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // The entity is looked up directly by npcId. The two components are then used without
            // null checks.
            var entity = GetEntity(npcId);
            if (entity != null)
            {
                var comp = entity.GetComponent<NpcObjectComponent>();
                var animatorComponent = entity.GetComponent<NpcAnimationComponent>();
                // The clip is loaded once from GameConfig.NpcAnimationPath + clipName + ".anim"
                // and cached in a non-serialized field. Later calls reuse it even if clipName
                // changes.
                if (clip == null)
                {
                    var clipPath = GameConfig.NpcAnimationPath + clipName + ".anim";
                    clip = Game.Resource.Load<AnimationClip>(clipPath);
                }

                // If the clip fails to load, nothing changes, including DefaultAnimation, and the
                // action still returns base.GetValue.
                if (clip)
                {
                    if (comp.Object != null)
                    {
                        var ac = entity.GetComponent<Fenratro.Features.Wearing.AvatarComponent>();
                        if (ac != null)
                        {
                            ac.ResetEyelids();
                        }

                        // The Idle state's clip is overridden by state name. Rebind then resets
                        // the animator so the new binding is used.
                        animatorComponent.OverrideAnimaiton((NpcAnimationComponent.State.Idle.ToString(), clip));
                        animatorComponent.Animator.Rebind();
                    }

                    // The name is stored only after a clip loaded, so DefaultAnimation always
                    // names a clip that resolved at least once.
                    comp.Npc.DefaultAnimation = clipName;
                }
            }

            return base.GetValue();
        }

        public override string ToString()
        {
            return "設定 NPC 動畫 為 " + (clipName ?? "NULL");
        }
    }
    /// <summary>
    /// Sets the NPC's current interaction status and then rebuilds its target component.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 互動狀態")]
    public class SetNpcStatusAction : SetNpcDefaultAction
    {
        [InputField("互動狀態")]
        public NpcStatus status;
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            var item = GetItem();
            if (item != null)
            {
                // The status is written before InitialTargetComponent runs, so the rebuild sees
                // the new value.
                item.Npc.CurrentStatus = status;
                item.InitialTargetComponent();
            }

            return base.GetValue();
        }

        public override string ToString()
        {
            return "設定 NPC 互動狀態 為"+status;
        }
    }
    /// <summary>
    /// Equips a nickname on the character behind npcId.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 預設稱號")]
    public class SetNpcNicknameAction : SetNpcDefaultAction
    {
        [InputField("稱號ID")]
        public string nicknameId;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // Unlike the other NPC default actions, it needs an explicit npcId and reads the
            // CharacterData by that id.
            if (npcId.IsNullOrEmpty())
            {
                Logger.LogError("NPCID不可為空值");
                return false;
            }

            var cd = Game.EntityManager.GetComponent<CharacterData>(npcId);
            if (cd == null)
            {
                Logger.LogError("找不到ID = " + npcId + "的CharacterData資料，是否填錯？");
                return false;
            }

            // nicknameId is passed on without checking that it is unlocked or exists.
            cd.Character.EquipNickName(nicknameId);

            return base.GetValue();
        }


    }

    #region 角色
    /// <summary>
    /// Adds or removes items for the player by sending an inventory event. It also sends a hint
    /// that shows the change.
    /// </summary>
    [Description("動作/回饋/玩家/玩家增加或移除物品")]
    public class InventoryAction : GameAction
    {
        [InputField("Add = 增加, Remove = 移除", true)]
        public SetFlagAction.Method state;

        [InputField("物品 ID", true)]
        public string inventoryId;

        [InputField("數量", true)]
        public int count;

        /// <summary>
        /// Not serialized. It is built from inventoryId on first use and then reused, as in the
        /// derived NPC action.
        /// </summary>
        [JsonIgnore]
        public InventoryEx itemEx;

        /// <summary>
        /// Returns null when no CharacterData is registered under id.
        /// </summary>
        protected Character GetCharacter(string id)
        {
            return Game.EntityManager.GetComponent<CharacterData>(id)?.Character;
        }

        public override bool GetValue()
        {
            // The player is looked up by GameConfig.PlayerTag as an entity id.
            var character = GetCharacter(GameConfig.PlayerTag);
            if (character == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(inventoryId) || itemEx != null)
            {
                if (itemEx == null)
                {
                    itemEx = new InventoryEx { ItemId = inventoryId };
                }
                // The change is not applied here. The event carries the character, item, method
                // and count to whatever handles InventoryItemEventArgs.
                var eventArgs = new InventoryItemEventArgs
                {
                    Character = character,
                    ItemEx = itemEx,
                    State = state,
                    Count = count
                };
                Game.Event.Send(eventArgs);
                // Value is read from eventArgs.Count after the first Send returns, so the hint
                // shows the count the args hold at that point rather than the field.
                Game.Event.Send(new HintEventArgs
                {
                    Type = HintType.Inventory,
                    StateName = "Method"+(int)state,
                    Value = eventArgs.Count.ToString(),
                    StringName = itemEx.Item?.Name
                }, true);
            }
            // With no item id and no itemEx, nothing is sent but the action still succeeds through
            // base.GetValue.
            return base.GetValue();
        }

        public override string ToString()
        {
            return $"{state} 物品編號 {inventoryId ?? "NULL"} {count} 個";
        }
    }


    /// <summary>
    /// Restores every team member's HP and MP to their maximum and clears wounded, injured and
    /// poisoned. The changes are made inside a screen fade.
    /// </summary>
    [Description("動作/回饋/玩家/隊伍休息(回復HP、MP和負面狀態等)")]
    public class TeamRecoverAction : GameAction
    {
        private float fadeInTime = 0.5f;

        private float fadeOutTime = 2f;

        private float delayTime = 0.5f;

        public override bool GetValue()
        {
            // The recovery runs in the fade callback, so stats change only when Game.UI.Fade calls
            // it. GetValue itself returns at once.
            Game.UI.Fade(() =>
            {
                var teamData = Game.Teammates.GetAllData<CharacterData>();
                if (teamData != null && teamData.Count() > 0)
                {
                    foreach (var item in teamData)
                    {
                        Recover(item);
                    }
                }
            });
            return base.GetValue();
        }

        /// <summary>
        /// Base and Extra are copied separately, so HP and MP match MaxHP and MaxMP in both parts.
        /// </summary>
        private void Recover(CharacterData data)
        {
            data.Data[CharacterProperty.HP].Base = data.Data[CharacterProperty.MaxHP].Base;
            data.Data[CharacterProperty.HP].Extra = data.Data[CharacterProperty.MaxHP].Extra;
            data.Data[CharacterProperty.MP].Base = data.Data[CharacterProperty.MaxMP].Base;
            data.Data[CharacterProperty.MP].Extra = data.Data[CharacterProperty.MaxMP].Extra;

            // The chained assignment sets Extra to 0 and then Base to that same 0.
            data.Data[CharacterProperty.Wounded].Base = data.Data[CharacterProperty.Wounded].Extra = 0;
            data.Data[CharacterProperty.Injured].Base = data.Data[CharacterProperty.Injured].Extra = 0;
            data.Data[CharacterProperty.Poisoned].Base = data.Data[CharacterProperty.Poisoned].Extra = 0;
            Logger.LogError(data.Name + "已回復");
        }
    }

    /// <summary>
    /// Changes one property on the player, on the other teammates, or on both.
    /// </summary>
    [Description("動作/回饋/玩家/設定隊伍數值")]
    public class SetTeammatesPropertyAction : GameAction
    {
        [InputField("對象")]
        public TargetType target;

        [InputField("屬性")]
        public CharacterProperty property;

        [InputField("修改方式\n(Add = 加, Sub = 減, Assign = 指定, Clear = 清為 0)")]
        public SetFlagAction.Method method;

        [InputField("數值")]
        public int value;

        /// <summary>
        /// Rebuilt from scratch by GetTargetList on every GetValue, so it always reflects the
        /// current team.
        /// </summary>
        private List<Character> targetList;

        public enum TargetType
        {
            [DisplayName("全體")]
            All,
            [DisplayName("玩家")]
            Player,
            [DisplayName("隊友 (不含玩家)")]
            Teammates
        }

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            GetTargetList();
            if (targetList == null || targetList.Count <= 0)
            {
                return base.GetValue();
            }
            // num is declared outside the loop. Add and Sub give the same amount for each target,
            // while Assign and Clear set it again per character from that character's own Base.
            var num = value;
            foreach (var item in targetList)
            {
                switch (method)
                {
                    case SetFlagAction.Method.Add:
                        break;
                    case SetFlagAction.Method.Sub:
                        num = -value;
                        break;
                    case SetFlagAction.Method.Assign:
                        // With Base 8 and value 10, num is 2. A second target with Base 15 gets
                        // -5, so both end at 10 if AddProperty adds to Base.
                        num = value - item.Data[property].Base;
                        break;
                    case SetFlagAction.Method.Clear:
                        num = -item.Data[property].Base;
                        break;
                }
                item.AddProperty(property, num);
            }
            return base.GetValue();
        }

        /// <summary>
        /// The player comes from Game.PlayData.Player. Teammates are all team CharacterData entries
        /// except the one whose Character id is GameConfig.PlayerTag.
        /// </summary>
        private void GetTargetList()
        {
            var player = Game.PlayData.Player;
            var teammates = new List<Character>();
            var dataList = Game.Teammates.GetAllData<CharacterData>();

            foreach (var data in dataList)
            {
                var chara = data.Character;
                // The player is excluded here so that TargetType.All, which adds the player
                // separately, does not list the player twice.
                if (chara != null && chara.Id != GameConfig.PlayerTag)
                {
                    teammates.Add(chara);
                }
            }

            targetList = new List<Character>();
            switch (target)
            {
                case TargetType.All:
                    targetList.Add(player);
                    targetList.AddRange(teammates);
                    break;
                case TargetType.Player:
                    targetList.Add(player);
                    break;
                case TargetType.Teammates:
                    targetList.AddRange(teammates);
                    break;
            }
        }
    }

    /// <summary>
    /// Adds Point to the NewPoint pool of the character with CharacterId. A missing character is
    /// skipped without error.
    /// </summary>
    [Description("動作/回饋/角色/增加角色感悟點數")]
    public class AddTalentPoint: GameAction
    {
        [InputField("增加點數", true)]
        public int Point;
        [InputField("角色ID", true)] 
        public string CharacterId = "Player";

        public override bool GetValue()
        {
            var data = Game.EntityManager.GetComponent<CharacterData>(CharacterId);
            if (data != null)
            {
                data.TalentData.NewPoint += Point;
            }
            return base.GetValue();
        }
    }
    
    /// <summary>
    /// Resets every talent a character has clicked. It gives back talent points, takes away the
    /// property bonuses those talents granted, and clears the talent state.
    /// </summary>
    [Description("動作/回饋/角色/重置感悟點數")]
    public class ForgotAllTalent : GameAction
    {
        [InputField("角色ID", true)] 
        public string CharacterId = "Player";
        public override bool GetValue()
        {
            var data = Game.EntityManager.GetComponent<CharacterData>(CharacterId);
            // The refund starts at the number of clicked nodes and is reduced below.
            var clickCount = data.TalentData.ClickedNodes.Count;
            var repeat = 0;
            
            // This counts clicked talents that have an OpenNextId. A null or empty entry is
            // skipped, but an id Game.Data cannot resolve is dereferenced.
            for (var i = 0; i < data.TalentData.ClickedNodes.Count; ++i)
            {
                var talentId = data.TalentData.ClickedNodes[i];
                if (!talentId.IsNullOrEmpty() && !Game.Data.Get<TalentItem>(talentId).OpenNextId.IsNullOrEmpty())
                {
                    repeat++;
                }
            }

            // Integer halving of that count is subtracted from the refund. With 5 clicked nodes of
            // which 3 have an OpenNextId, repeat is 1 and 4 points come back.
            repeat /= 2;
            clickCount -= repeat;
            Debug.Log("重複點數量 = "+repeat);
            // Adds up every property bonus listed by the clicked talents so that each property's
            // total can be removed in one pass.
            var property = new EnumArray<CharacterProperty, int>();
            for (var i = 0; i < data.TalentData.ClickedNodes.Count; ++i)
            {
                var talentId = data.TalentData.ClickedNodes[i];
                var item = Game.Data.Get<TalentItem>(talentId);
                if (item != null && item.PropertyValues.HasData())
                {
                    item.PropertyValues.ForEach(x => property[x.Key] += x.Value);
                }
            }
            
            // The totals come off Extra only, for every CharacterProperty member, and Base is left
            // as it was.
            EnumCacheFor<CharacterProperty>.Members.ForEach(x => data.Data[x.value].Extra -= property[x.value]);
            data.TalentData.Values.Clear();
            // The refund is added to any points not yet spent rather than replacing them.
            // ClickedNodes is cleared after it has been read for both loops.
            data.TalentData.NewPoint += clickCount;
            data.TalentData.ClickedNodes.Clear();
            return base.GetValue();
        }
    }
    
    [Description("動作/回饋/角色/學習技能書")]
    public class LearnSkillBookAction : GameAction
    {
        [InputField("技能書 ID")]
        public string skillBookId;

        public override bool GetValue()
        {
            return base.GetValue();
        }
    }
    [Description("動作/回饋/角色/學習技能")]
    public class LearnSkillAction : GameAction
    {
        [InputField("技能 ID")]
        public string skillId;

        public override bool GetValue()
        {
            return base.GetValue();
        }
    }
    /// <summary>
    /// Adds a character to the team or removes one. Any method other than Add counts as removal.
    /// </summary>
    [Description("動作/回饋/角色/增加移除隊友")]
    public class TeammateAction : GameAction
    {
        [InputField("角色編號 Entity ID (Npc ID 或 Character ID)")]
        public string NpcId;

        [InputField("動作")]
        public SetFlagAction.Method method;

        public override bool GetValue()
        {
            var team = Game.Teammates;
            switch (method)
            {
                case SetFlagAction.Method.Add:
                {
                    // Only Success triggers the NPC reset and join hint. Full shows a team-full
                    // hint, and the other results are ignored.
                    var result = team.AddByEntityID(NpcId);
                    switch (result)
                    {
                        case AddTeammateResult.AlreadyExists:
                        case AddTeammateResult.OthersProblem:
                            break;
                        case AddTeammateResult.Full:
                            Game.Event.Send(new HintEventArgs
                            {
                                Type = HintType.TeamFull
                            });
                            break;
                        case AddTeammateResult.Success:
                            // ResetNPCAction runs inside the fade callback, so it runs when the
                            // fade calls it, not before the join hint below.
                            var action = new ResetNPCAction();
                            Game.UI.Fade(() =>
                            {
                                action.GetValue();
                            });
                            var charaData = Game.EntityManager.GetComponent<CharacterData>(NpcId);
                            Game.Event.Send(new HintEventArgs
                            {
                                Type = HintType.TeammmateJoin,
                                StringName = charaData.Name
                            });
                            break;
                    }
                    break;
                }
                default:
                {
                    // Removal first tries NpcId as an entity id and then as a character id, so
                    // either kind of id works.
                    var flag = team.RemoveByEntityID(NpcId);
                    if (!flag)
                    {
                        flag = team.RemoveByCharacterID(NpcId);
                    }
                    
                    // The leave hint tolerates missing CharacterData and then shows a null name.
                    if (flag)
                    {
                        var charaData = Game.EntityManager.GetComponent<CharacterData>(NpcId);
                        Game.Event.Send(new HintEventArgs
                        {
                            Type = HintType.TeammmateLeave,
                            StringName = charaData?.Name
                        });
                    }
                    else
                    {
                        Logger.LogError("找不到 Npc Id 或 Character Id 為 " + NpcId + " 的腳色 !!");
                    }

                    break;
                }
            }
            return base.GetValue();
        }
    }

    #endregion

    #region 遊戲參數
    /// <summary>
    /// Adjusts the friendliness value stored for one area in Game.PlayData.AreaFriendly and logs
    /// the result.
    /// </summary>
    [Description("動作/回饋/遊戲參數/設定區域友好度")]
    public class SetAreaFriendlyAction:GameAction
    {
        [InputField("區域")]
        public Area area;

        [InputField("值")]
        public int value;

        [InputField("修改方式 ")]
        public SetFlagAction.Method method;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            
            // A missing area is seeded with 0 first, so the read-modify-write below always finds
            // an entry.
            if (!Game.PlayData.AreaFriendly.ContainsKey(area))
            {
                Game.PlayData.AreaFriendly.Add(area,0);
            }
            switch (method)
            {
                case SetFlagAction.Method.Add:
                    Game.PlayData.AreaFriendly[area] += value;
                    break;
                case SetFlagAction.Method.Sub:
                    Game.PlayData.AreaFriendly[area] -= value;
                    break;
                case SetFlagAction.Method.Assign:
                    Game.PlayData.AreaFriendly[area] = value;
                    break;
                case SetFlagAction.Method.Clear:
                    Game.PlayData.AreaFriendly[area] = 0;
                    break;
            }
            
            // The value is logged after the change, including when it was just created.
            Logger.Log("區域友好度:"
                       +area.ToString()+"   "
                       +Game.PlayData.AreaFriendly[area]);

            return base.GetValue();
        }

        public override string ToString()
        {
            return $"設定區域友好度 {area} {method} {value}";
        }
    }
    /// <summary>
    /// Changes the player's money Base. Only Add goes through the play data event hook.
    /// </summary>
    [Description("動作/回饋/遊戲參數/設定遊戲金錢")]
    public class SetMoneyAction:GameAction
    {
        [InputField("值")]
        public int value;

        [InputField("修改方式 ")]
        public SetFlagAction.Method method;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            var data = Game.PlayData;
            var num = value;
            switch (method)
            {
                case SetFlagAction.Method.Add:
                    // For Add the amount is wrapped in event args and passed through
                    // OnEvent(MoneyGet) first. What is added is eventArgs.Count afterwards, so a
                    // listener can change the final amount.
                    var eventArgs = new InventoryItemEventArgs
                    {
                        Count = num
                    };
                    data.OnEvent(BattleEventType.MoneyGet, eventArgs);
                    // Sub, Assign and Clear write the Base directly with no event.
                    data.Player.Data[CharacterProperty.Money].Base += eventArgs.Count;
                    break;
                case SetFlagAction.Method.Sub:
                    data.Player.Data[CharacterProperty.Money].Base -= num;
                    break;
                case SetFlagAction.Method.Assign:
                    data.Player.Data[CharacterProperty.Money].Base = num;
                    break;
                case SetFlagAction.Method.Clear:
                    data.Player.Data[CharacterProperty.Money].Base = 0;
                    break;
            }
            // Returns true in play mode without calling base.GetValue, unlike most actions here.
            return true;
        }

        public override string ToString()
        {
            return $"設定遊戲金錢 {method} {value}";
        }
    }
    /// <summary>
    /// Unlocks a nickname, marks it new, records it in play data and sends an unlock hint.
    /// </summary>
    [Description("動作/回饋/遊戲參數/稱號解鎖")]
    public class UnlockNickname : GameAction
    {
        [InputField("稱號ID")]
        public string id;

        public override bool GetValue()
        {
            if (!id.IsNullOrEmpty())
            {
                var nickname = Game.Data.Get<NicknameItem>(id);
                if (nickname != null)
                {
                    //檢查有沒有解鎖過
                    if (Game.PlayData.AvailableNicknames.Exists(id => id == nickname.Id))
                    {
                        Logger.LogError("稱號"+nickname.Id+"."+nickname.Name+"已經解鎖過了！");
                        return false;
                    }

                    // The flags are set on the shared NicknameItem from Game.Data, while play data
                    // stores the id.
                    nickname.isAvailable = true;
                    nickname.isNew = true;
                    Game.PlayData.AvailableNicknames.Add(nickname.Id);
                    Game.Event.Send(new HintEventArgs
                    {
                        Type = HintType.NicknameUnlocked,
                        StringName = nickname.Name,
                    });
                    return true;
                }
            }

            // Reached only for an empty id or an id with no NicknameItem. An id that was already
            // unlocked returned false above.
            return base.GetValue();
        }
    }
    
    /// <summary>
    /// Unlocks a teleporter by flagging its data item and recording its id in play data.
    /// </summary>
    [Description("動作/回饋/遊戲參數/傳送點解鎖")]
    public class UnlockTeleporter : GameAction
    {
        [InputField("傳送點 ID")]
        public string id;

        public override bool GetValue()
        {
            if (!string.IsNullOrEmpty(id))
            {
                // this.id names the field, because the lambda below declares its own parameter
                // named id.
                var item = Game.Data.Get<TeleporterItem>(this.id);
                if (item != null)
                {
                    //檢查有沒有解鎖過
                    if (Game.PlayData.AvailableTeleporters.Exists(id => id == item.Id))
                    {
                        Logger.LogError("傳送點"+item.Id+"."+item.Name+"已經解鎖過了");
                        return false;
                    }

                    item.isAvailable = true;
                    Game.PlayData.AvailableTeleporters.Add(item.Id);
                    Logger.Log("解鎖傳送點: "+item.Name);
                    return true;
                }
            }

            return base.GetValue();
        }
    }
    #endregion

}
