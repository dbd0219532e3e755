/*
 * Turns a battle configuration into a lazily yielded stream of BattleCreateInfo records, and turns
 * each record into a battle entity. The config-driven GenerateBattleCreateInfo first resolves the
 * player side: either a custom list, or all teammates, who are either placed from the config or
 * sorted by Qinggong. It then matches those units to visible nearby characters from
 * GetAroundEntityWithCharData. After that it emits either the remaining nearby characters, with a
 * party chosen by area friendliness, or the config's explicit unit list. The single-entity
 * overload gathers appearance, position, character and voice data, and CreateBattleEntity builds
 * the entity and applies appearance through its AvatarComponent.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Artemis;
using UnityEngine;

using Fenratro.Audio;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Resource;
using Fenratro.Utility;

namespace Fenratro.Battle
{
    /// <summary>
    /// 戰鬥工廠 - 負責產出戰鬥
    /// </summary>
    public class BattleFactory: IBattleFactory
    {
        /// <summary>
        /// 遊戲資料
        /// </summary>
        private IDataProvider data;
        /// <summary>
        /// 實體管理器
        /// </summary>
        private IEntityManager entityManager;
        /// <summary>
        /// 隊伍管理
        /// </summary>
        private ITeammate teammate;
        /// <summary>
        /// 資源的提供者
        /// </summary>
        private IResourceProvider resource;
        /// <summary>
        /// Supplies AreaFriendly, which decides whether nearby units assist the player or become
        /// punitive enemies.
        /// </summary>
        private GameData gameData;
        /// <summary>
        /// 戰鬥動畫控制器
        /// 放在戰鬥工廠，避免每次創建角色都要Load
        /// </summary>
        private AnimatorOverrideController animatorController;
        /// <summary>
        /// 戰鬥工廠 - 負責產出戰鬥
        /// </summary>
        /// <param name="data"></param>
        /// <param name="entityManager"></param>
        /// <param name="teammate"></param>
        /// <param name="resource"></param>
         public BattleFactory(IDataProvider data, IEntityManager entityManager, Data.ITeammate teammate, IResourceProvider resource, GameData gameData)
        {
            this.data = data;
            this.entityManager = entityManager;
            this.teammate = teammate;
            this.resource = resource;
            this.gameData = gameData;
            animatorController = resource.Load<AnimatorOverrideController>(GameConfig.BattleAnimatorPath);
        }

        /// <summary>
        /// 產出戰鬥創建資料
        /// </summary>
        /// <param name="config"></param>
        /// <param name="culling"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public IEnumerable<BattleCreateInfo> GenerateBattleCreateInfo(BattleConfig config, IEnumerable<CullingComponent> culling)
        {
            // playerSetting and teammateCharId stay index-aligned: entry i of each describes the
            // same unit, and the emitting loop below reads them by the same index.
            List<BattleUnitInfo> playerSetting = null;
            //處理我方獨到資訊
            List<string> teammateCharId = new List<string>();
            if (config.PlayerUnitSettingType == PlayerUnitSettingType.Custom)
            {
                playerSetting = config.PlayerUnitSetting;
                for(int i = 0; i < playerSetting.Count; i++)
                {
                    // The player entry uses the player tag itself as its character id, instead of
                    // a CharacterData lookup.
                    if(playerSetting[i].NpcId == GameConfig.PlayerTag)
                    {
                        teammateCharId.Add(GameConfig.PlayerTag);
                    }
                    else
                    {
                        var data = entityManager.GetEntity(playerSetting[i].NpcId).GetComponent<CharacterData>();
                        if (data == null)
                        {
                            Logger.LogError($"{playerSetting[i].NpcId} 身上找不到 CharacterData");
                            // An empty id is still added so the two lists stay aligned by index.
                            teammateCharId.Add(string.Empty);
                            continue;
                        }
                        teammateCharId.Add(data.Id);
                    }
                }
            }
            else
            {
                // Auto mode: every team entity id becomes a Player-party unit, and teammateCharId
                // is filled from GetAllData in the same index order.
                playerSetting = new List<BattleUnitInfo>();
                //自動載入隊友
                foreach (string id in teammate.GetAllEntityId())
                {
                    playerSetting.Add(new BattleUnitInfo()
                    {
                        NpcId = id,
                        UnitParty = Party.Player,
                    });
                    Logger.Log("隊友 " + id + " 參戰 !!");
                }
                foreach (var data in teammate.GetAllData<CharacterData>())
                {
                    teammateCharId.Add(data.Id);
                }

                // Teammate mode with a position list copies positions by index; with 4 teammates
                // and 2 positions, units 2 and 3 get no custom position and use the ring offsets
                // below.
                if (config.PlayerUnitSettingType == PlayerUnitSettingType.Teammate && config.PlayerUnitSetting != null)
                {
                    //有設定隊友戰鬥位置
                    for(int i = 0; i < playerSetting.Count; i++)
                    {
                        if (i >= config.PlayerUnitSetting.Count) break;
                        playerSetting[i].Position = config.PlayerUnitSetting[i].Position;
                        playerSetting[i].UseCustomPosition = true;
                    }
                }
                else
                {
                    //按輕功排序
                    var data = teammate.GetAllData<CharacterData>().ToArray();
                    // Indices are ordered by descending Qinggong, and both lists are reordered
                    // through the same index array so they stay aligned; Qinggong values 30, 80,
                    // 50 give the order 1, 2, 0.
                    var sortIdx = Enumerable.Range(0, playerSetting.Count)
                        .OrderByDescending(i => data[i].Data[CharacterProperty.Qinggong].Value)
                        .ToArray();
                    playerSetting = sortIdx.Select(x => playerSetting[x]).ToList();
                    teammateCharId = sortIdx.Select(x => teammateCharId[x]).ToList();
                }
            }

            // Offsets for player units not found nearby, indexed by the unit's place in
            // playerSetting. A unit past the sixth that reaches the else branch below indexes
            // outside this array, and the catch skips that unit.
            Vector3[] roundPosition = new Vector3[]
            {
                    Vector3.zero,
                    Vector3.right,
                    Vector3.back,
                    Vector3.right + Vector3.back,
                    Vector3.left,
                    Vector3.left + Vector3.back,
            };
            //搜索戰鬥範圍內有Data的角色
            var aroundCharEntity = GetAroundEntityWithCharData(config.Position, config.Radius, culling);

            // Rotates the offsets so that the ring's forward matches config.Forward.
            Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, config.Forward);
            for (int i = 0; i < playerSetting.Count; i++)
            {
                var unitData = playerSetting[i];
                var id = teammateCharId[i];
                // Units not in the team are logged and skipped; in Custom mode the list may name
                // such units.
                if (!teammate.Contains(unitData.NpcId))
                {
                    Logger.LogError($"{unitData.NpcId} 此腳色不再隊伍中 !!");
                    continue;
                }
                BattleCreateInfo info;
                try
                {
                    // A teammate already standing nearby keeps its world position and is removed
                    // from the dictionary, so it is not emitted again later as a nearby unit.
                    if(aroundCharEntity.ContainsKey(id))
                    {
                        var entity = aroundCharEntity[id];
                        aroundCharEntity.Remove(id);
                        info = GenerateBattleCreateInfo(entity);
                    }
                    else
                    {
                        Entity entity = entityManager.GetEntity(unitData.NpcId);
                        info = GenerateBattleCreateInfo(entity);
                        // For i = 3 the offset is right+back = (1,0,-1). With config.Forward equal
                        // to forward and a ZoneOfControlRadius of 1, the unit lands at
                        // config.Position + (2,0,-2).
                        info.Position = config.Position + rotation * roundPosition[i] * GameConfig.ZoneOfControlRadius * 2;
                        if (unitData.NpcId != GameConfig.PlayerTag)
                        {
                            // Only teammates other than the player, spawned away from their field
                            // position, play the appear animation.
                            info.AppearAnimation = true;
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    Logger.LogError(unitData.NpcId);
                    Logger.LogError(ex);
                    continue;
                }
                info.SetId(unitData.NpcId);
                info.UnitParty = Party.Player;
                // A custom position overrides both the field position and the ring offset.
                if (unitData.UseCustomPosition)
                {
                    Logger.Log($"{info.NpcId} 使用自訂位置 {unitData.Position}");
                    info.Position = unitData.Position;
                }
                yield return info;
            }

            // With IncludeAroundUnit, the remaining nearby characters are emitted and the method
            // ends without reading CreateUnitInfo; otherwise only CreateUnitInfo supplies the
            // other units.
            if (config.IncludeAroundUnit)
            {
                foreach (var pair in aroundCharEntity)
                {
                    BattleCreateInfo info;
                    try
                    {
                        info = GenerateBattleCreateInfo(pair.Value);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(pair.Key);
                        Logger.LogError(ex);
                        continue;
                    }
                    //包含戰鬥中心點半徑外的單位跳過
                    if (Utility.Extensions.HorizontalDistance(info.Position, config.Position) > config.Radius) continue;

                    // The default side is Enemy. With AreaAssistance set, the highest friendliness
                    // among the NPC's matching areas decides: above 50 gives PlayerAssistance,
                    // otherwise Enemy_punitive. For example, matches worth 40 and 70 give 70, so
                    // the unit assists.
                    var party = Party.Enemy;
                    if (config.AreaAssistance.HasData())
                    {
                        var areaData = pair.Value.GetComponent<NpcObjectComponent>().Npc.Area;
                        if (areaData.HasData())
                        {
                            // int.MinValue marks that no listed area matched, which leaves the
                            // party as Enemy.
                            int maxFriend = int.MinValue;
                            foreach (var area in config.AreaAssistance)
                            {
                                if (areaData.FindIndex(a => a.Equals(area)) > -1)
                                {
                                    int friend = gameData.AreaFriendly[area];
                                    if (friend > maxFriend) maxFriend = friend;
                                }
                            }
                            if (maxFriend != int.MinValue)
                            {
                                party = (maxFriend > 50) ? Party.PlayerAssistance : Party.Enemy_punitive;
                            }
                        }
                    }
                    //專門官府視角移除
                    if (config.AreaLimitation.HasData() && party == Party.Enemy)
                    {
                        // Units still on Enemy are dropped unless they belong to at least one
                        // AreaLimitation area; assisting and punitive units are kept either way.
                        var npcObjComp = pair.Value.GetComponent<NpcObjectComponent>();
                        if (!npcObjComp.Npc.Area.HasData() || !config.AreaLimitation.Any
                            (
                                area => npcObjComp.Npc.Area.Contains(area)
                            )
                        )
                            continue;
                    }
                    // Nearby units are tagged with their character-id key.
                    info.SetId(pair.Key);
                    info.UnitParty = party;
                    yield return info;
                }

                yield break;
            }
            // Explicit units keep the party given in the config, and use a custom position only
            // when one is flagged; failures are logged and skipped.
            for (int i = 0; i < config.CreateUnitInfo.Count; i++)
            {
                var unitData = config.CreateUnitInfo[i];
                Entity entity = entityManager.GetEntity(unitData.NpcId);
                BattleCreateInfo info;
                try
                {
                    info = GenerateBattleCreateInfo(entity);
                }
                catch (Exception ex)
                {
                    Logger.LogError(unitData.NpcId);
                    Logger.LogError(ex);
                    continue;
                }
                info.SetId(unitData.NpcId);
                info.UnitParty = unitData.UnitParty;
                if (unitData.UseCustomPosition)
                {
                    info.Position = unitData.Position;
                }
                yield return info;
            }

        }

        /// <summary>
        /// 從周圍單位搜索身上有 CharacterData 的的實體，以腳色 ID 作為 Key 值
        /// </summary>
        /// <param name="center">中心點</param>
        /// <param name="distance">範圍</param>
        /// <returns></returns>
        private Dictionary<string, Entity> GetAroundEntityWithCharData(Vector3 center, float distance, IEnumerable<CullingComponent> culling)
        {
            // Keyed by character id: the first matching entity wins, and later entities with the
            // same id are logged and ignored.
            Dictionary<string, Entity> dictionary = new Dictionary<string, Entity>();
            //需要看是否超過視角可視範圍
            foreach (var camerView in culling)
            {
                var entity = camerView.Owner;
                var objComp = entity?.GetBaseComponent<ObjectComponent>();
                // Entities without a scene object, or whose object is inactive, are skipped.
                if (objComp is null || objComp.Object == null || !objComp.Object.activeSelf) continue;
                var data = camerView.Owner?.GetComponent<CharacterData>();
                if (data is null) continue;
                var posComp = camerView.Owner.GetComponent<PositionComponent>();
                // A position of exactly Vector3.zero is skipped. Others must lie within distance
                // horizontally and within 10 units vertically of center.
                if (posComp.Position == Vector3.zero || center.HorizontalDistance(posComp.Position) > distance || center.VerticalDistance(posComp.Position) > 10) continue;
                if (dictionary.ContainsKey(data.Id))
                {
                    Logger.Log($"{data.Id} 重複了 !!");
                    continue;
                }
                dictionary.Add(data.Id, camerView.Owner);
            }
            return dictionary;
        }

        /// <summary>
        /// 就地創建戰鬥創建資料
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public BattleCreateInfo GenerateBattleCreateInfo(Entity entity)
        {
            // A null entity, missing CharacterData or an unknown appearance throws; the
            // config-driven overload catches this and skips the unit.
            if (entity is null)
            {
                throw new Exception($"Entity is null !!");
            }
            var charData = entity.GetComponent<CharacterData>();
            if (charData is null)
            {
                throw new Exception($"{entity.Id} 身上找不到 CharacterData !!");
            }
            var charPos = entity.GetComponent<PositionComponent>();
            if (charPos is null)
            {
                Logger.LogWarning($"{entity.Id} 身上找不到 PositionComponent !!");
            }
            var appData = data.Get<AppearanceItem>(charData.AppearanceID);
            if (appData is null)
            {
                throw new Exception($"{entity.Id} 的 CharacterData 找不到外觀 {charData.AppearanceID} !!");
            }
            // For NPCs, voice lines come from the NPC's own VoiceItem. Any of SkillLong,
            // SkillShort or Dead still without data is filled from the shared entry whose key is
            // BattleEffectVoice followed by the NPC's Gender. Portrait has no fallback.
            BattleVoice voice = new BattleVoice();
            if (entity != entityManager.GetPlayerEntity())
            {
                var npcObjComp = entity.GetComponent<NpcObjectComponent>();
                if (npcObjComp != null)
                {
                    var battleVoice = data.Get<NpcVoiceItem>("BattleEffectVoice" + npcObjComp.Npc.Gender);
                    var npcVoice = npcObjComp.Npc.VoiceItem;
                    if (npcVoice != null)
                    {
                        voice.Portrait = npcVoice.Portrait;
                        voice.SkillLong = npcVoice.SkillLong;
                        voice.SkillShort = npcVoice.SkillShort;
                        voice.Dead = npcVoice.Dead;
                    }
                    if (battleVoice != null)
                    {
                        if (!voice.SkillLong.HasData())
                        {
                            voice.SkillLong = battleVoice.SkillLong;
                        }
                        if (!voice.SkillShort.HasData())
                        {
                            voice.SkillShort = battleVoice.SkillShort;
                        }
                        if (!voice.Dead.HasData())
                        {
                            voice.Dead = battleVoice.Dead;
                        }
                    }
                }
                else
                {
                    Logger.LogError($"{entity} 身上找不到 NpcObjectComponent !!");
                }
            }
            else
            {
                // The player always takes every voice field, Portrait included, from the male
                // shared entry.
                var battleVoice = data.Get<NpcVoiceItem>("BattleEffectVoiceMale");
                if (battleVoice != null)
                {
                    voice.Portrait = battleVoice.Portrait;
                    voice.SkillLong = battleVoice.SkillLong;
                    voice.SkillShort = battleVoice.SkillShort;
                    voice.Dead = battleVoice.Dead;
                }
            }
            
            // The first argument is left empty; callers assign the id afterwards with SetId.
            return new BattleCreateInfo(string.Empty, appData, charPos.Position, charData.Character, voice);
        }

        /// <summary>
        /// 創建戰鬥實體
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public Entity CreateBattleEntity(BattleCreateInfo info)
        {
            var eventArgs = new BattleUnitCreateEventArgs();
            string modelName = info.Appearance.ModelName;
            // The model is loaded by a path chosen from the name prefix, and is null when the
            // prefab fails to load.
            var model = GetModel(modelName);

            var entity = entityManager.CreateEntity(EntityType.BATTLEUNIT, eventArgs);
            var avatarComponent = entity.GetComponent<AvatarComponent>();
            if(avatarComponent != null)
            {
                try
                {
                    // Names starting with "at" use the static model path and skip Apply; character
                    // data is still set.
                    if (!info.Appearance.ModelName.StartsWith("at"))
                    {
                        avatarComponent.Apply(info.Appearance);
                    }
                    avatarComponent.SetCharacterData(info.Character);
                }
                catch(Exception ex)
                {
                    Logger.Log(ex);
                }
                avatarComponent.SetDynaminBone(true);
            }

            return entity;
        }

        /// <summary>
        /// 取得模型
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns></returns>
        private GameObject GetModel(string modelName)
        {
            // The model name is passed to string.Format as argument 0 of the prefix-chosen format.
            var path = string.Format(GetModelPathFormat(modelName), modelName);
            var prefab = resource.Load<GameObject>(path);
            if (!prefab) return null;
            return prefab.Instantiate();
        }

        /// <summary>
        /// Model的路徑格式
        /// </summary>
        /// <param name="modelName"></param>
        /// <returns></returns>
        private string GetModelPathFormat(string modelName)
        {
            // Prefixes are checked in order: "al" selects the animal format, "at" the static
            // format, and any other name the human format.
            if (modelName.StartsWith("al"))
            {
                return GameConfig.AnimalModelPathFormat;
            }
            if (modelName.StartsWith("at"))
            {
                return GameConfig.StaticModelPathFormat;
            }
            else
            {
                return GameConfig.HumanModelPathFormat;
            }
        }
    }
}
