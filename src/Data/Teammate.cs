/*
 * Tracks the party as a map from scene entity id to character id and carries out what joining and
 * leaving involve. AddByEntityID validates the request, records the pair and raises
 * OnTeammateAddedByEntityId. It then replays the joiner's items as add InventoryActions, registers
 * its nickname, fires a TeammateAdded battle event, queues a join dialog and hooks the character's
 * property changes. RemoveByEntityID removes the hook, resets culling and raises
 * OnTeammateRemovedByEntityId, which the constructor wires to GameData.TemmateRemove. Interact
 * dialogs wait in GameData.PendingTalkItemId, and StartInteractTalk plays them one at a time,
 * guarded by GameData.IsPendingTalk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Artemis;
using DG.Tweening;
using Fenratro.Data;
using Fenratro.FSM.Main;
using Fenratro.Utility;
using Fenratro.Flow;
using Fenratro.Battle;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using UniRx;
using UnityEngine;
using Logger = Fenratro.Logger;
using Object = UnityEngine.Object;

namespace Fenratro.Data
{
    public class Teammate : ITeammate
    {
        /// <summary>
        /// Keys are entity ids and values are character ids. AddByEntityID keeps both sides unique,
        /// so each character appears at most once.
        /// </summary>
        Dictionary<string, string> characterIdByEntityId = new Dictionary<string, string>();
        IEntityManager _entityManager;
        EventRouter _events;
        GameData _playData;

        public Teammate(IEntityManager entityManager, EventRouter router, GameData playData)
        {
            this._entityManager = entityManager;
            this._events = router;
            this._playData = playData;
            // Subscribing here means GameData is told of every removal made through
            // RemoveByEntityID or RemoveByCharacterID.
            OnTeammateRemovedByEntityId += _playData.TemmateRemove;
        }

        public event Action<string> OnTeammateAddedByEntityId;
        public event Action<string> OnTeammateRemovedByEntityId;

        public int TeammateMaxCount
        {
            get
            {
                // Harder modes allow larger parties. With a configured base of N, Easy and any
                // unlisted difficulty allow N, Hard allows N+1 and Master allows N+2.
                switch (_playData.Difficulty)
                {
                case GameDifficulty.Easy:
                    return GameConfig.TeammatesMaxCount;
                case GameDifficulty.Hard:
                    return GameConfig.TeammatesMaxCount + 1;
                case GameDifficulty.Master:
                    return GameConfig.TeammatesMaxCount + 2;
                default:
                    return GameConfig.TeammatesMaxCount;
                }

            }
        }

        /// <summary>
        /// 從場上的 Entity 透過 Id 來選隊友
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public AddTeammateResult AddByEntityID(string entityId)
        {
            // Each check below logs and returns before anything is recorded, so a rejected call
            // leaves the party and the entity unchanged.
            if (string.IsNullOrEmpty(entityId))
            {
                Logger.LogError($"Entity Id (NPC Id) 是空值或 Null.");
                return AddTeammateResult.OthersProblem;
            }
            if (characterIdByEntityId.ContainsKey(entityId))
            {
                Logger.LogError($"已有隊友 Entity Id (NPC Id) : {entityId} ");
                return AddTeammateResult.AlreadyExists;
            }

            // The count is compared with >= against the current difficulty's maximum. For example,
            // with a maximum of 4, a fifth join returns Full.
            if (characterIdByEntityId.Count >= TeammateMaxCount)
            {
                Logger.LogError($"隊伍已達人數上限 [{TeammateMaxCount}]");
                return AddTeammateResult.Full;
            }

            var entity = _entityManager.GetEntity(entityId);
            if (entity == null)
            {
                Logger.LogError($"Entity Id (NPC Id) : {entityId} 沒有這個 Entity");
                return AddTeammateResult.OthersProblem;
            }

            var data = entity.GetComponent<CharacterData>();
            if (data == null)
            {
                Logger.LogError($"Entity Id (NPC Id) : {entityId} 沒有 CharacterData");
                return AddTeammateResult.OthersProblem;
            }

            var characterId = data.Id;
            // A second entity that carries an already-recruited character id is refused as
            // AlreadyExists, the same result as a repeated entity id.
            if (characterIdByEntityId.ContainsValue(characterId))
            {
                Logger.LogError($"其他隊友有相同的 Character Id : {characterId} ");
                return AddTeammateResult.AlreadyExists;
            }

            characterIdByEntityId.Add(entityId, characterId);
            // Listeners run as soon as the pair is recorded, before the inventory, nickname,
            // dialog and shortcut steps below.
            OnTeammateAddedByEntityId?.Invoke(entityId);

            //身上的物品要轉移給主角
            if (data.Id != GameConfig.PlayerTag)
            {
                // Each stack becomes an add InventoryAction with its item id and count, run at
                // once through GetValue, and then the teammate's own inventory is cleared. A
                // character whose id equals PlayerTag skips this block, so its inventory stays as
                // it is.
                foreach (var item in data.Inventory)
                {
                    InventoryAction act = new InventoryAction();
                    act.inventoryId = item.Item.Id;
                    act.count = item.Count;
                    act.state = SetFlagAction.Method.Add;
                    act.GetValue();
                }

                data.Inventory.Clear();
            }

            var playData = Game.PlayData;
            var nickname = data.Nickname;
            if (nickname != null)
            {
                var nicknameId = nickname.Id;
                playData.AddLuaEvnet(data.Character.Id, nickname);
                // The Lua event is registered on every join, but the nickname id enters
                // AvailableNicknames only once. isAvailable and isNew are set only on that first
                // addition, so a repeated join does not mark the nickname new again.
                if(!playData.AvailableNicknames.Exists((string n) => n == nicknameId))
                {
                    playData.AvailableNicknames.Add(nicknameId);
                    nickname.isAvailable = true;
                    nickname.isNew = true;
                }
            }

            // The event argument is the character id, not the entity id.
            Game.PlayData.OnEvent(BattleEventType.TeammateAdded, new object[] { characterId });

            // TeammateJoin never narrows by area, so only trigger time, trigger type and character
            // id select the join dialog.
            ShowInteractDialog(characterId, InteractTriggerTime.TeammateJoin, InteractTriggerType.None);

            {
                //監聽特定 [data.Character] 的等級變化
                data.Character.PropertyChanged += Character_LevelChanged;

                // Shortcuts are built once per character id, and an existing entry is left as it
                // is.
                var skillShortcut = _playData.SkillShortcut;

                if (!skillShortcut.ContainsKey(data.Character.Id))
                {
                    var skillList = new List<SkillNodeItem>();

                    if (data.Character.SkillTree.LearnedSkill.Count > 0)
                    {
                        // Nodes are gathered in the enumeration order of the learned skills and
                        // then of each skill's clicked nodes, and that order decides which skills
                        // take the first slots.
                        var nodes = data.Character.SkillTree.LearnedSkill.ToList();

                        foreach (var _skill in nodes)
                        {
                            foreach (var _node in _skill.Value.ClickedNodes)
                            {
                                var _nodeItem = Game.Data.Get<SkillNodeItem>(_node);

                                // Only learned active skill nodes fill shortcuts;
                                // ids that do not resolve to a node are skipped.
                                if ((_nodeItem != null) && (_nodeItem.Type == SkillNodeType.Skill))
                                {
                                    skillList.Add(_nodeItem);
                                }
                            }
                        }
                    }

                    //預先準備捷徑
                    int maxSkillShortcutCount = GameConfig.MaxSkillShortcutCount;
                    // No entry is written when the character has no active skill nodes, so a later
                    // join tries again. Otherwise the array has exactly MaxSkillShortcutCount
                    // slots: with 6 slots and skills a and b it becomes [a, b, "", "", "", ""],
                    // and skills beyond the slot count are dropped.
                    if (skillList.HasData())
                    {
                        string[] array = new string[maxSkillShortcutCount];
                        for (int i = 0; i != maxSkillShortcutCount; i++)
                        {
                            array[i] = i < skillList.Count ? skillList[i].Id : string.Empty;
                        }
                        skillShortcut.Add(data.Character.Id, array);
                    }
                }
            }

            return AddTeammateResult.Success;
        }

        /// <summary>
        /// Receives every property change of a hooked teammate character but acts on only two of
        /// them. Level plays the level-up effect and hint, and Nickname registers the Lua event
        /// again under the character id.
        /// </summary>
        private void Character_LevelChanged(object sender, PropertyChangedEventArgs e)
        {
            var character = sender as Character;

            //只有升级的时候才播放这个特效
            if (e.PropertyName.Equals(nameof(Character.Level)))
            {
                // The effect uses the player entity as its source whichever teammate levelled up,
                // and the hint text joins surname and name with no separator.
                _events.Send(new EffectEventArgs
                {
                    Duration = 2f,
                    PrefabPath = "Effect_Prefab/atk_effect/effect_Level_up",
                    IgnoreParent = false,
                    IgnoreParentRotation = true,
                    Scale = Vector3.one,
                    Source = Game.PlayerFSM.Player,
                    ParentPath = string.Empty
                }, true);
                _events.Send(new HintEventArgs { Type = HintType.LevelUp, StringName = character.SurName + character.Name });
            }
            else if (e.PropertyName.Equals(nameof(Character.Nickname)))
            {
                var data = _playData;
                // Removing first and then adding moves the character's Lua registration over to
                // the new nickname.
                data.RemoveLuaEvnet(character.Id);
                data.AddLuaEvnet(character.Id, character.Nickname);
            }
        }

        /// <summary>
        /// 判斷隊伍裡是否有 Entity ID 或是 角色 ID
        /// </summary>
        /// <param name="id">Entity ID 或是 角色 ID</param>
        /// <returns></returns>
        public bool Contains(string id)
        {
            // Entity ids are checked before character ids, so a string of either kind matches.
            return ContainsEntityID(id) || ContainsCharacterId(id);
        }

        public bool ContainsCharacterId(string characterId)
        {
            if (characterIdByEntityId.ContainsValue(characterId))
            {
                return true;
            }
            return false;
        }

        public bool ContainsEntityID(string entityId)
        {
            if (characterIdByEntityId.ContainsKey(entityId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the first entity whose character id matches. When none matches, entityId stays
        /// empty and RemoveByEntityID returns false.
        /// </summary>
        public bool RemoveByCharacterID(string characterId)
        {
            var entityId = string.Empty;
            foreach (var item in characterIdByEntityId)
            {
                if (item.Value == characterId)
                {
                    entityId = item.Key;
                    break;
                }
            }
            return RemoveByEntityID(entityId);
        }

        public bool RemoveByEntityID(string entityId)
        {
            if (string.IsNullOrEmpty(entityId)) { return false; }
            var result = characterIdByEntityId.ContainsKey(entityId);
            if (result)
            {
                characterIdByEntityId.TryGetValue(entityId, out var characterId);
                characterIdByEntityId.Remove(entityId);
                // The entity may already be gone from the entity manager. The map entry is still
                // removed, and only the property unhook is skipped.
                var entity = _entityManager.GetEntity(entityId);
                var data = entity?.GetComponent<CharacterData>();
                if (data != null)
                {
                    data.Character.PropertyChanged -= Character_LevelChanged;
                }

                new ResetCullingAction().GetValue();

                // Raised after the map entry is gone, so handlers such as GameData.TemmateRemove
                // see a party that no longer contains this entity.
                OnTeammateRemovedByEntityId?.Invoke(entityId);
            }
            return result;
        }

        public int GetCount()
        {
            return characterIdByEntityId.Count;
        }

        #region ArtemisBCS
        /// <summary>
        /// True when the party holds exactly the current difficulty's maximum.
        /// </summary>
        public bool IsFull()
        {
            return characterIdByEntityId.Count == TeammateMaxCount;
        }

        /// <summary>
        /// Returns null rather than a partial list if any recorded entity id no longer resolves, so
        /// callers must check for null.
        /// </summary>
        IEnumerable<Entity> ITeammate.GetAllEntities()
        {
            var list = new List<Entity>();
            foreach (var item in characterIdByEntityId.Keys)
            {
                var entity = _entityManager.GetEntity(item);
                if (entity == null)
                {
                    //在這統一 Log
                    Logger.LogError("Entity 資料異常");
                    return null;
                }
                list.Add(entity);
            }
            return list;
        }

        /// <summary>
        /// The same all-or-nothing rule applies: if one entity lacks component T, the method logs
        /// which entity failed and returns null.
        /// </summary>
        public IEnumerable<T> GetAllData<T>() where T : class, global::Artemis.Interface.IComponent
        {
            var list = new List<T>();
            foreach (var item in characterIdByEntityId.Keys)
            {
                var data = _entityManager.GetComponent<T>(item);
                if (data == null)
                {
                    //在這統一 Log
                    Logger.LogError($"Entity {item} 資料異常，或者沒有該 Component : {typeof(T)}");
                    return null;
                }
                list.Add(data);
            }
            return list;
        }

        /// <summary>
        /// Returns the dictionary's live key view, so it shows later joins and removals, and
        /// enumerating it while the party changes throws.
        /// </summary>
        public IEnumerable<string> GetAllEntityId()
        {
            return characterIdByEntityId.Keys;
        }

        #endregion

        #region Utility
        /// <summary>
        /// 如果 area 不是江湖散人代表顯示區域友好度對白
        /// 如果是江湖散人代表顯示原本隊友加入時的對白
        /// </summary>
        /// <param name="characterID"></param>
        /// <param name="triggerTime"></param>
        /// <param name="triggerType"></param>
        /// <param name="area"></param>
        public void ShowInteractDialog(string characterID, InteractTriggerTime triggerTime,
            InteractTriggerType triggerType, Area? area = Area.江湖散人)
        {
            //測試模式中忽略
            if (!Application.isPlaying) return;
            if (characterID.IsNullOrEmpty()) return;
            // Candidates must match trigger time, trigger type and character id. The query stays
            // lazy until ToList below.
            var interactDatas = Game.Data.Get<TeammateInteractItem>().Values.
                Where(i => i.TriggerTime == triggerTime &&
                i.TriggerType == triggerType &&
                i.CharacterID == characterID);

            // Area narrowing happens only for AreaFriendlyChanged with a specific area. With
            // Area.江湖散人, or with any other trigger time, every matching entry remains a candidate.
            if (triggerTime == InteractTriggerTime.AreaFriendlyChanged)
            {
                if (area != Area.江湖散人)
                {
                    interactDatas = interactDatas.Where(item => item.Area == area);
                }
            }

            foreach (TeammateInteractItem item in interactDatas.ToList())
            {
                if (item.TriggerCondition == null || (item.TriggerCondition.GetValue<bool>()))
                {
                    // A character may have at most one talk waiting. Every candidate shares the
                    // same character id, so once one entry is queued the Any check rejects the
                    // rest. Each call therefore enqueues at most one talk, picked at random from
                    // that entry's NpcTalkItem list.
                    if (item.NpcTalkItem.HasData() && !_playData.PendingTalkItemId.Any(i => i.Item1 == item.CharacterID))
                    {
                        var talkData = item.NpcTalkItem.Random();
                        _playData.PendingTalkItemId.Enqueue((item.CharacterID, talkData.Id));
                    }
                }
            }
            // The timer starts even when nothing was queued. StartInteractTalk then takes whatever
            // is pending, including talks queued by earlier calls.
            new Timer(0.2f, StartInteractTalk).Start();
        }

        public void StartInteractTalk()
        {
            // Talks play only while the main FSM is in the InGame state. Otherwise the queue is
            // left for a later call.
            var state = (Game.FSM.enabledState as InGame);
            if (state is null)
            {
                return;
            }
            // IsPendingTalk keeps talks from overlapping: it is set once a talk starts and cleared
            // by that talk's Completed callback. Each call dequeues at most one item, and an item
            // with an empty talk id is dropped without starting anything.
            if (_playData.PendingTalkItemId.Count > 0 && !_playData.IsPendingTalk)
            {
                var npcTalkItem = _playData.PendingTalkItemId.Dequeue();
                var talkID = npcTalkItem.Item2;
                if (!talkID.IsNullOrEmpty())
                {
                    new MovieTalkAction
                    {
                        talkId = talkID,
                        Completed = () => _playData.IsPendingTalk = false
                    }.Start();
                    _playData.IsPendingTalk = true;
                }
            }
        }
        #endregion
    }
}
