/*
 * Rebuilds a play session from the saved GameData each time this main-FSM state is enabled, then
 * hands control back to the state machine. OnEnable schedules Loadasync once on the frame updater.
 * Loadasync restores the clock, player, flags and Lua event buffers, preloads pooled avatars, then
 * optionally builds the scene, NPCs, event cubes and navmesh, and always builds area triggers.
 * EndState then waits for any video and for the async task queue before OnLoadEnd finishes the
 * state and releases the player. The event-handler fields are shared between runs: OnDisable
 * creates and registers them, and the next Loadasync unregisters and discards them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Artemis;
using Artemis.Blackboard;
using BehaviourMachine;
using Fenratro.Audio;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Map;
using Fenratro.Resource;
using Fenratro.UI;
using Fenratro.Utility;
using Fenratro.Utility.Pool;
using Ninject;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;

namespace Fenratro.FSM.Main
{
    public class Loading : MainState
    {
        /// <summary>
        /// Dependencies filled in by Ninject property injection; Kernel is also used to resolve
        /// NpcExpEventHandler and to inject the player FSM in OnLoadEnd.
        /// </summary>
        [Inject]
        public IKernel Kernel { private get; set; }

        [Inject]
        public IDataProvider Data { private get; set; }

        [Inject]
        public IEntityManager EntityManager { private get; set; }

        [Inject]
        public ITimeSystem Time { private get; set; }

        [Inject]
        public UpdaterManager Updater { private get; set; }

        [Inject]
        public GameData PlayData { private get; set; }

        [Inject]
        public EventRouter Event { private get; set; }

        [Inject]
        public BlackBoard Blackboard { private get; set; }

        [Inject]
        public UIManager UI { private get; set; }

        [Inject]
        public IAudioManager Audio { private get; set; }

        [Inject]
        public ITeammate Teammates { private get; set; }

        [Inject]
        public FenratroSceneManager Map { private get; set; }

        [Inject]
        public ResourceManager Resource { private get; set; }

        [Inject]
        public AchievementManager Achievement { private get; set; }

        [Inject]
        public NormalEventController normalEvent { private get; set; }

		[Inject]
        public CharacterManager Character { private get; set; }

        private UILoading uiLoading;

        /// <summary>
        /// These four handlers outlive a single activation. OnDisable creates any that are null and
        /// registers them, and Loadasync removes and nulls them so that a later OnDisable builds
        /// fresh instances against the current PlayData.
        /// </summary>
        private QuestEventHandler questHandler;

        private NpcExpEventHandler npcExpHandler;

        private HearsayEventHandler hearsayEventHandler;

        private AmbushEventHandler ambushEventHandler;

        /// <summary>
        /// Set after the first avatar preload, so later activations of this same instance skip the
        /// pool warm-up.
        /// </summary>
        private bool isPooledAvatarLoaded = false;

        protected override void OnEnable()
        {
            // Loadasync is async void and only scheduled here, so OnEnable returns at once and
            // nothing awaits the load or observes its exceptions.
            Updater.Frame.RunOnce(Loadasync);
        }

        private async void Loadasync()
        {
            // Must run before the Character[GameConfig.PlayerTag] lookups below so they read the
            // saved character data.
            Character.Reset(PlayData.Character);

            // 先让 UI 停下来，等资料都加载完成后 再播放资讯
            if (!UI.Get<UIMask>())
                UI.ShowMask(GameConfig.LoadingImage.Random());

            // The saved world time is applied before the first yield, ahead of the time table that
            // is set later.
            Time.SetTime(PlayData.GameWorldTime);

            // Yields one frame after the mask is requested and before any entity work starts.
            await UniTask.Yield();

            // An existing player entity is reused; one is created only when none exists.
            var player = EntityManager.GetPlayerEntity();
            if (player == null)
            {
                player = EntityManager.CreatePlayerEntity();
            }

            // The first load creates the player FSM from the character data. Later loads keep the
            // FSM and bind a new CharacterData, built from the manager's entry, to the entity.
            if (Game.PlayerFSM == null)
            {
                var playerData = Character[GameConfig.PlayerTag];
                Game.PlayerFSM = PlayData.CreatePlayer(player, playerData);
            }
            else
            {
                var playerDataCopy = new CharacterData(Character[GameConfig.PlayerTag]);
                PlayData.SetPlayer(player, playerDataCopy);
            }
            // The player is fully frozen while the world loads; OnLoadEnd relaxes this to
            // FreezeRotation and turns gravity on.
            Game.PlayerFSM.Player.GetComponent<Rigidbody>().constraints =
                RigidbodyConstraints.FreezeAll;

            Logger.Log("PlayerPosition = " + PlayData.PlayerPostioion);
            // A zero vector counts as no saved position. Otherwise the player is placed 0.1 units
            // above the saved point, e.g. (10, 0, 5) becomes (10, 0.1, 5), and only the yaw is
            // restored.
            if (PlayData.PlayerPostioion != Vector3.zero)
            {
                Game.PlayerFSM.Player.transform.position = PlayData.PlayerPostioion + Vector3.up * 0.1f;
                Game.PlayerFSM.Player.transform.eulerAngles = new Vector3(0f, PlayData.PlayerDirection, 0f);
            }
            else
            {
                // With no saved position, the transform's current pose is written into
                // PositionComponent and back into PlayData, so later code such as CreateScene has
                // a position to work from.
                var position = player.GetComponent<PositionComponent>();
                if (position != null)
                {
                    position.Position = Game.PlayerFSM.Player.transform.position;
                    position.Forward = Game.PlayerFSM.Player.transform.forward;
                    PlayData.PlayerPostioion = position.Position;
                }
            }

            // Unregisters the handlers that a previous OnDisable added, so they do not react to
            // events raised while loading. Nulling them makes OnDisable construct new ones.
            if (questHandler != null)
            {
                Event.RemoveListener(questHandler);
                questHandler = null;
            }

            if (ambushEventHandler != null)
            {
                Event.RemoveListener(ambushEventHandler);
                ambushEventHandler = null;
            }

            if (hearsayEventHandler != null)
            {
                Event.RemoveListener(hearsayEventHandler);
                // The hearsay handler also holds time-event registrations; they are released here,
                // mirroring RegisterTimeEvent(true) in OnDisable.
                hearsayEventHandler.RegisterTimeEvent(false);
                hearsayEventHandler = null;
            }

            if (npcExpHandler != null)
            {
                Event.RemoveListener(npcExpHandler);
                npcExpHandler = null;
            }

            // Saved time tokens and every saved flag are copied into the time system and the
            // blackboard before the achievement and Lua setup below.
            Time.SetTimeTable(PlayData.TimeTokens);
            foreach (var kvp in PlayData.Flag)
            {
                Blackboard.SetEntry(kvp.Key, kvp.Value);
            }


            // Achievement is injected but may be absent; when present, its triggers are set up for
            // OneGame mode and the game flags are applied.
            if (Achievement != null)
            {
                Achievement.InitTrigger(AchievementMode.OneGame);
                Achievement.ApplyGameFlag();
            }

            // 記分 作弊檢查器
            var achievementDefine = Resource.LoadString("Config/Achievement.txt");
            // Each config text is wrapped in a BattleBuffer, bound to its manager and added to
            // PlayData's Lua events. This happens on every run of Loadasync.
            var achievement = new BattleBuffer("AchievementManager", achievementDefine, null);
            achievement.SetAchievementManager(Achievement);
            PlayData.AddLuaEvnet(achievement);

            var defineString = Resource.LoadString("Config/NormalEventLUA.txt");
            var normalEventDefine = new BattleBuffer("NormalEventController", defineString, null);
            normalEventDefine.SetNormalEventContriller(normalEvent);
            PlayData.AddLuaEvnet(normalEventDefine);

            if (!isPooledAvatarLoaded)
            {
                // For each preload id, a missing AppearanceItem is skipped. The model path comes
                // from HumanModelPathFormat and ModelName, and the object is fetched from the pool
                // one at a time.
                for (int i = 0; i < GameConfig.PreloadAppearance.Length; i++)
                {
                    var item = Data.Get<AppearanceItem>(GameConfig.PreloadAppearance[i]);
                    if(item == null)
                        continue;

                    var path = string.Format(GameConfig.HumanModelPathFormat, item.ModelName);
                    var getTask = ObjectPoolManager.Instance.GetObjectFromPoolAsync(path, null);
                    await getTask;

                    // Uses Unity's object truth test, so a null or destroyed result is skipped. A
                    // successful result gets the appearance applied, is renamed with the item id
                    // and is deactivated, which leaves it in the scene ready for reuse.
                    if (getTask.Result)
                    {
                        var targer = getTask.Result;
                        var component = new AvatarComponent(targer);
                        await component.ApplyAsync(item, null);
                        targer.name = "Pooled Avatar " + item.Id;
                        targer.SetActive(false);
                    }
                }

                // 預設合成人物皆載入, 避免動態合成
                isPooledAvatarLoaded = true;
            }


            // Scene construction runs only when both asset-bundle flags are on; any errors are
            // logged inside CreateScene and loading carries on.
            if (GameConfig.IsAssetBundleLoadScene && GameConfig.IsResourcesLoadFromAssetBundle)
            {
                await CreateScene();
            }

            if (GameConfig.IsLoadNpc)
            {
                // A frame is yielded before NPC creation, and again before event-cube creation, so
                // this heavy work is spread across frames.
                await UniTask.Yield();

                CreateNpc();
            }

            if (GameConfig.IsLoadEventCube)
            {
                await UniTask.Yield();

                CreateEventCube();
            }

            // Always called; it returns at once if an AreaItem root already exists.
            CreateArea();

            #region 開部分傳點 Cheat
            if (GameConfig.IsOpenAllTeleporters)
            {
                // With the cheat flag set, every teleporter becomes available and any key not
                // already saved is added. Otherwise only saved keys are marked, and keys with no
                // data entry are ignored.
                Data.Get<TeleporterItem>().ForEach(kvp =>
                {
                    kvp.Value.isAvailable = true;
                    if (!PlayData.AvailableTeleporters.Contains(kvp.Key))
                        PlayData.AvailableTeleporters.Add(kvp.Key);
                });
            }
            else
            {
                if (PlayData.AvailableTeleporters.Count > 0)
                {
                    foreach (var key in PlayData.AvailableTeleporters)
                    {
                        var item = Data.Get<TeleporterItem>(key);
                        if (item != null)
                            item.isAvailable = true;
                    }
                }
            }
            #endregion
            #region 開名號 Cheat

            // Saved nicknames are marked available and not new, and unknown keys are ignored.
            if (PlayData.AvailableNicknames.Count > 0)
            {
                foreach (var key in PlayData.AvailableNicknames)
                {
                    var item = Data.Get<NicknameItem>(key);
                    if (item != null)
                    {
                        item.isAvailable = true;
                        item.isNew = false;
                    }
                }
            }
            #endregion
            if (GameConfig.IsLoadNavMesh)
            {
			    // The navmesh entity creation runs inside a SampleToken scope labelled with the
			    // call's name.
			    using(new Fenratro.Utility.Extensions.SampleToken ("Map.NavMeshManager.CreateEntity"))
                    Map.NavMeshManager.CreateEntity(EntityManager);
            }

            Game.UnloadInternal();

            await UniTask.Yield();

            // The rest of the work waits on time and frames, so it runs as a coroutine rather than
            // inside this async method.
            StartCoroutine(EndState());
        }

        protected override void OnDisable()
        {
            // After the base call, each handler is created only if it is null and then registered
            // with the router.
            base.OnDisable();

            // 不知道為什麼呼叫會被清掉
            if (questHandler == null)
                questHandler = new QuestEventHandler(Event, PlayData.Quest);

            Event.AddListener(questHandler);

            if (ambushEventHandler == null)
                ambushEventHandler = new AmbushEventHandler(PlayData);
            Event.AddListener(ambushEventHandler);

            if (npcExpHandler == null)
                npcExpHandler = Kernel.Get<NpcExpEventHandler>();
            Event.AddListener(npcExpHandler);

            if (hearsayEventHandler == null)
            {
                // Time events are registered only when the hearsay handler is newly built;
                // Loadasync releases them when it discards the handler.
                hearsayEventHandler = new HearsayEventHandler(Event, Data, Time, PlayData, PlayData.Hearsay);
                hearsayEventHandler.RegisterTimeEvent(true);
            }

            Event.AddListener(hearsayEventHandler);
        }

        /// <summary>
        /// Sends FINISHED to the FSM, resets audio to the player's area BGM, closes the mask,
        /// injects and resumes the player FSM, then unfreezes its rigidbody. When it was attached
        /// to the queue's Completed event, it detaches itself so it runs only once.
        /// </summary>
        private void OnLoadEnd()
        {
            SendEvent(GlobalBlackboard.FINISHED);
            Audio.SetPlayingVideo(false);
            Audio.StopAllBGM();
            Audio.PlayAreaBGM(PlayData.PlayerAreaId);
            UI.Close<UIMask>();

            Kernel.Inject(Game.PlayerFSM);
            Game.PlayerFSM.Resume();
            
            Rigidbody rb = Game.PlayerFSM.Player.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.constraints = RigidbodyConstraints.FreezeRotation;
                rb.useGravity = true;
            }
            
            
            if (GameConfig.PreLoadScene)
                AsyncTaskQueue.Instance.Completed -= OnLoadEnd;
        }

        private IEnumerator EndState()
        {
            // The do-while always waits at least 2 seconds, then checks again every 2 seconds
            // while a UIVideo is open. For example, if a video closes at 3 s, the loop exits at
            // the 4 s check. The WaitForSeconds instance is reused for each wait.
            var waitTime = new WaitForSeconds(2f);
            do
            {
                yield return waitTime;
            } while (UI.Get<UIVideo>() != null);

            yield return new WaitForEndOfFrame();

            // With PreLoadScene, completion is deferred until the async task queue reports
            // Completed; otherwise the state finishes right away.
            if (GameConfig.PreLoadScene)
                AsyncTaskQueue.Instance.Completed += OnLoadEnd;
            else
                OnLoadEnd();
        }

        [Sample]
        private void CreateNpc()
        {
            Logger.Log("開始載入 NPC !!");

            var npcData = PlayData.NpcEntitiesSaveData;

            foreach (var kvp in Data.Get<NpcItem>())
            {
                if (npcData.ContainsKey(kvp.Key))
                {
                    if (npcData[kvp.Key].Count == 1)
                    {
                        for (var i = 0; i < npcData[kvp.Key].Count; i++)
                        {
                            EntityManager.CreateEntity(EntityType.NPC, kvp.Value, npcData[kvp.Key][i], Game.Updater.Frame);
                        }
                    }
                    else
                    {
                        Logger.LogError("ID" + kvp.Key + "存檔內 EntityCount = " + npcData[kvp.Key].Count);
                        EntityManager.CreateEntity(EntityType.NPC, kvp.Value, null, Game.Updater.Frame);
                    }
                }
                else
                {
                    EntityManager.CreateEntity(EntityType.NPC, kvp.Value, null, Game.Updater.Frame);
                    npcData.Add(kvp.Key, new List<EntitySaveData>());
                }
                npcData[kvp.Key].Clear();
            }

            // Saved teammate ids are re-added. If there are none, the player tag alone becomes the
            // team. The saved list is then cleared.
            var teammates = PlayData.Teammates;
            if (teammates.Count > 0)
            {
                foreach (var id in teammates)
                    Teammates.AddByEntityID(id);
            }
            else
            {
                Teammates.AddByEntityID(GameConfig.PlayerTag);
            }
            PlayData.Teammates.Clear();
            npcData.Clear();
            Logger.Log("結束載入 NPC !!");
        }

        [Sample]
        private void CreateEventCube()
        {
            Logger.Log("開始載入 EventCube !!");
            if (GameConfig.IsLoadTriggerCubeOnStart)
            {
                var data = PlayData.EventCubeEntitiesSaveData;

                foreach (var kvp in Data.Get<EventCubeItem>())
                {
                    if (data.ContainsKey(kvp.Key))
                    {
                        if (data[kvp.Key].HasData())
                        {
                            for (var i = 0; i < data[kvp.Key].Count; i++)
                            {
                                var model = data[kvp.Key][i];
                                var entity = EntityManager.CreateEntity(EntityType.EVENT_CUBE, kvp.Value, model.position);
                                using (Fenratro.Utility.Extensions.Sample("Load"))
                                    entity.Load(model);
                            }
                        }
                    }
                    else
                        EntityManager.CreateEntity(EntityType.EVENT_CUBE, kvp.Value);
                }
            }
            else
            {
                // In the other mode, entities are created without a position and then loaded from
                // each saved model. Absent keys create a default cube and get an empty list. Every
                // list and then the dictionary are cleared afterwards.
                var eventCube = PlayData.EventCubeEntitiesSaveData;
                var eventCubeInfo = Data.Get<EventCubeItem>();
   
                foreach (var kvp in eventCubeInfo)
                {
                    if (eventCube.ContainsKey(kvp.Key))
                    {
                        // 有存檔資料
                        if (eventCube[kvp.Key].Count > 0)
                        {
                            for (int i = 0; i < eventCube[kvp.Key].Count; i++)
                            {
                                var eventCubeModelID = eventCubeInfo[kvp.Key].Id;
                                var eventCubeModel = eventCube[kvp.Key][i];
                                using (Fenratro.Utility.Extensions.Sample("CreateEntity"))
                                {
                                    var entity = EntityManager.CreateEntity(EntityType.EVENT_CUBE, kvp.Value);
                                    using (Fenratro.Utility.Extensions.Sample("Load"))
                                        entity.Load(eventCubeModel);
                                }
                            }
                        }
                    }
                    else
                    {
                        using (Fenratro.Utility.Extensions.Sample("CreateEntity"))
                            EntityManager.CreateEntity(EntityType.EVENT_CUBE, kvp.Value);
                        eventCube.Add(kvp.Key, new List<EntitySaveData>());
                    }
                    eventCube[kvp.Key].Clear();
                }
                eventCube.Clear();
            }
            Logger.Log("結束載入 EventCube !!");
        }

        [Sample]
        private void CreateArea()
        {
            var area = GameObject.Find("AreaItem");
            if (area)
                return;
            area = new GameObject("AreaItem");

            using (var enumerator = Data.Get<AreaItem>().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // item is declared inside the loop body, so each enter and exit lambda
                    // captures its own area entry.
                    var item = enumerator.Current;

                    var areaObj = new GameObject(item.Key);
                    var boxCollider = areaObj.AddComponent<BoxCollider>();
                    var trigger = areaObj.AddComponent<Trigger>();

                    areaObj.transform.position = item.Value.Position;
                    areaObj.transform.eulerAngles = item.Value.Rotation;
                    areaObj.layer = LayerMask.NameToLayer("EventCube");

                    boxCollider.size = item.Value.Size;
                    boxCollider.isTrigger = true;

                    trigger.detectTag = GameConfig.PlayerTag;
                    trigger.triggerEnter = new TriggerEvent();
                    trigger.triggerEnter.AddListener(c =>
                        Event.Send(new AreaEventEventArgs()
                        {
                            Item = item.Value, Enter = true
                        }));
                    trigger.triggerExit = new TriggerEvent();
                    trigger.triggerExit.AddListener(c =>
                        Event.Send(new AreaEventEventArgs()
                        {
                            Item = item.Value, Enter = false
                        }));

                    areaObj.transform.SetParent(area.transform);
                }
            }
        }

        /// <summary>
        /// Analyzes the area around the saved player position with a radius of 3 and loads the
        /// mesh. It then moves the player into place and waits for any pending queued loading.
        /// Finally it loads the lowest detail level for each DTHING entity whose thing is a
        /// VillageThingItem, one entity at a time.
        /// </summary>
        private async Task CreateScene()
        {
            try
            {
                var allScene = Map.Analyze(PlayData.PlayerPostioion, 3f).ToList();

                await Map.LoadMesh();

                Logger.Log($"~~~~~~~~~~~~~~~~~~~~~等待場景建立~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                await Game.Map.TransitionsPlayer(PlayData.PlayerPostioion, false, null);
                // LoadingTask is awaited only when the queue has pending entries.
                if (AsyncTaskQueue.Instance.Count > 0)
                    await AsyncTaskQueue.Instance.LoadingTask;
                
                //將低度場景地形放到最後載入
                var dthingList = EntityManager.GetEntities(EntityType.DTHING);
                foreach (var e in dthingList)
                {
                    var sceneDetailThing = e.GetComponent<SceneDetailThingComponent>();
                    if (sceneDetailThing != null && sceneDetailThing.thing is VillageThingItem item)
                    {
                        await sceneDetailThing.LoadLowest();
                    }
                }
                Logger.Log($"~~~~~~~~~~~~~~~~~~~~~場景建立完畢~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so Loadasync continues with NPC and cube
                // creation even if the scene fails to build.
                Logger.LogError("CreateScene Error :  " + e);
            }
        }
    }
}
