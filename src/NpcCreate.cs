/*
 * Inspector-button harness for building human appearances from appearance data and for gathering
 * entities near the player. Each creation path looks up an AppearanceItem by id, formats its model
 * name into a resource path, then applies the appearance through a new AvatarComponent, either on
 * a freshly loaded and instantiated prefab or on an object taken asynchronously from the pool. The
 * last created object is kept in orignal, so CreateAppearanceFromExist can reapply data to it.
 * ShowPriority rebuilds queue with preload items for things, NPCs and event boxes near the player.
 */
using Artemis;
using Fenratro;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Utility;
using Fenratro.Utility.Pool;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class NpcCreate : MonoBehaviour {
    [SerializeField] GameObject orignal;
    [SerializeField] string appearanceId;
    [SerializeField] AnimationClip clip;

    /// <summary>
    /// Cleared and refilled by each ShowPriority call; holds the preload items built there.
    /// </summary>
    private List<IAsyncQueueItem> queue = new List<IAsyncQueueItem>();

    [Button]
    public void CreateAppearance () {
        var appearanceData = Game.Data.Get<AppearanceItem>(appearanceId);
        string modelPath = string.Format(GameConfig.HumanModelPathFormat, appearanceData.ModelName);
        var original = Game.Resource.Load<GameObject>(modelPath);
        var model = original.Instantiate();
        var avatar = new AvatarComponent(model);
        avatar.Apply(appearanceData);

        this.orignal = model;
    }

    /// <summary>
    /// Number of async creations made by CreateAppearanceAsyncTimes; it is private and not
    /// serialized, so the inspector cannot change it from 1.
    /// </summary>
    int times = 1;
    [Button]
    public void CreateAppearanceAsyncTimes () {
        for (int i = 0; i < times; i++) {
            // Each copy is offset along x by its index, e.g. the third lands at (2, 0, 1), placing
            // the models in a row.
            var pos = new Vector3((float)i, 0, 1);
            CreateAppearanceAsync(pos, appearanceId);
        }
    }

    [Button]
    public void CreateAppearanceArrayAsync () {
        var ids = new string[] {
            "n60044", "n60013", "n30001-1", "n30002", "n60012", "n30047", "n60003"
        };
        for (int i = 0; i < ids.Length; i++) {
            var pos = new Vector3((float)i, 0, 1);
            CreateAppearanceAsync(pos, ids[i]);
        }
    }

    [Button]
    public void CreateAppearanceAsync () {
        CreateAppearanceAsync(Vector3.zero, appearanceId);
    }

    /// <summary>
    /// Being async void, callers cannot await it; the timestamp taken first measures the whole time
    /// until ApplyAsync's callback writes the log line.
    /// </summary>
    async void CreateAppearanceAsync (Vector3 pos, string id) {
        var timestamp = System.DateTime.Now;
        var appearanceData = Game.Data.Get<AppearanceItem>(id);
        string modelPath = string.Format(GameConfig.HumanModelPathFormat, appearanceData.ModelName);
        var objectPoolAsync = ObjectPoolManager.Instance.GetObjectFromPoolAsync(modelPath);
        await objectPoolAsync;
        // Result is tested with Unity's object truthiness, so a null or destroyed pooled object
        // means nothing is created or moved.
        if (objectPoolAsync.Result) {
            var model = objectPoolAsync.Result;
            var avatar = new AvatarComponent(model);
            avatar.ApplyAsync(appearanceData, () => {
                Fenratro.Logger.Log($"總總費時: {System.DateTime.Now.Subtract(timestamp)}" +
                    "CreateAppearanceAsync appearanceId: " + appearanceId);
            });
            model.transform.position = pos;
            // Attaches NpcRecycle holding this avatar so the instance can later be released
            // through its Delete button.
            var show = model.AddComponentIfNotExist<NpcRecycle>();
            show.avatar = avatar;
            this.orignal = model;
        }
    }

    [UnityEngine.ContextMenu("Create From Exist")]
    public void CreateAppearanceFromExist () {
        var appearanceData = Game.Data.Get<AppearanceItem>(appearanceId);
        // Works on whatever object orignal refers to at the time, whether assigned in the
        // inspector or left by the last creation.
        var avatar = new AvatarComponent(orignal);
        avatar.Apply(appearanceData);
    }

    [Button]
    public void ShowPriority () {
        var dthings = Game.EntityManager.GetEntities(EntityType.DTHING);
        var npc = Game.EntityManager.GetEntities(EntityType.NPC);
        var eventboxes = Game.EntityManager.GetEntities(EntityType.EVENT_CUBE);
        var playerPos = Fenratro.Game.PlayerFSM.Player.transform.position;
        queue.Clear();
        foreach (var thing in dthings) {
            var posCom = thing.GetComponent<PositionComponent>();
            // Things farther than 256 units from the player, measured as full 3D distance, are
            // skipped; NPCs and event boxes below use the same cut.
            if (Vector3.Distance(posCom.Position, playerPos) > 256f) {
                continue;
            }
            var obj = thing.GetComponent<SceneDetailThingComponent>();
            // Things whose LoadType is SceneLoad64 get Winw priority, every other thing gets
            // ThinW.
            queue.Add(new SceneDetailThingQueueItem() {
                item = obj.thing,
                callback = null,
                Position = posCom.Position,
                Priority = obj.thing.LoadType == CullingLevel.SceneLoad64
                    || obj.thing.LoadType == CullingLevel.SceneLoad64
                    ? PreLoaderType.Winw : PreLoaderType.ThinW
            });
        }

        foreach (var entity in npc) {
            var posCom = entity.GetComponent<PositionComponent>();
            if (Vector3.Distance(posCom.Position, playerPos) > 256f) {
                continue;
            }
            var comp = entity.GetComponent<NpcObjectComponent>();
            var avatar = entity.GetComponent<AvatarComponent>();
            // NPC items take their position from the NPC data, not from the PositionComponent used
            // for the distance test.
            queue.Add(new AvatarQueueItem() {
                avatar = avatar,
                appearance = comp.Npc.Appearance,
                callback = null,
                Position = comp.Npc.Position,
                Priority = PreLoaderType.Character
            });
        }

        foreach (var entity in eventboxes) {
            var posCom = entity.GetComponent<PositionComponent>();
            if (Vector3.Distance(posCom.Position, playerPos) > 256f) {
                continue;
            }
            var obj = entity.GetComponent<EventCubeObjectComponent>();
            var avatar = entity.GetComponent<AvatarComponent>();
            // The queued position comes from the event cube itself, while the range check used the
            // PositionComponent.
            queue.Add(new EventBoxQueueItem() {
                item = obj.EventCube,
                callback = null,
                Position = obj.EventCube.Position,
                Priority = PreLoaderType.EventBox
            });
        }
    }
    [Button]
    public void ShowAroundNpcs () {
        var playerPos = Fenratro.Game.PlayerFSM.Player.transform.position;
        // Logs the appearance ids of NPCs within 64 units on the horizontal plane, joined by
        // commas; Aggregate without a seed throws if no NPC is in range.
        Debug.Log(Game.EntityManager.GetEntities(EntityType.NPC)
            .Select(entity => new { entity, comp = entity.GetComponent<NpcObjectComponent>() })
            .Select(a => new { a, pos = a.entity.GetComponent<PositionComponent>() })
            .Where(a => playerPos.HorizontalDistance(a.pos.Position) < 64f)
            .Select(a => a.a.comp.Npc.AppearanceId)
            .Aggregate((a, b) => $"{a}, {b}")
        );
    }
}
