/*
 * Streams one placed scene object in and out as the player's distance crosses culling thresholds.
 * When the distance falls inside the object's load-level threshold, it becomes visible and, with
 * scene preloading on, registers a preloader entry whose callback is Load. Load queues an async
 * load, and OnLoadSuccess places the result, or returns it to the pool if visibility was lost in
 * the meantime. Moving back out past the unload threshold calls UnLoad, which cancels pending work
 * and pools the object. For house objects, LoadLowest can show a low-detail model that stays
 * hidden while the full object is present.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Fenratro.Data;
using Fenratro.Utility;
using Fenratro.Utility.Pool;

namespace Fenratro.Features
{
    public class SceneDetailThingComponent : ICullingEventComponent
    {
        private const string LowestModelPath = "assets/resources_art/art3d/building/perfabs/0_house_no_room/{0}_lod02.prefab";
        public SceneDetailThing thing { get; private set; }
        private GameObject Object;
        private GameObject lowestObject;
        private IWorldPreLoader Preloader;
        private Preloader loader;
        private IAsyncQueueItem loadingItem;
        private bool isVisible;

        /// <summary>
        /// Threshold distance for a level, as CullingManager reports it.
        /// </summary>
        private float CullValue(CullingLevel level)
        {
            return CullingManager.GetValueByLevel(level);
        }

        public SceneDetailThingComponent(SceneDetailThing item, IWorldPreLoader preLoader)
        {
            thing = item;
            Preloader = preLoader;
        }

        [Sample]
        public void OnCullingLevelIncrease(float prevDistance, float currDistance)
        {
            // Acts only on the call that crosses the threshold inward. With threshold 64, prev 70
            // and curr 60 triggers; prev 60 and curr 50 does nothing.
            if (prevDistance > CullValue(thing.LoadType) &&
                CullValue(thing.LoadType) >= currDistance)
            {
                // Set before the preload check, so it becomes true whenever the thing is in range,
                // even with preloading off.
                isVisible = true;

                if (!GameConfig.PreLoadScene)
                {
                    return;
                }

                if (Object != null)
                    return;

                // Skips when the object is already loaded or a registration is already pending.
                if (loader != null)
                    return;

                // The player's current distance is passed to the preloader along with the
                // registration.
                var distance = Vector3.Distance(thing.Position, Game.PlayData.PlayerPostioion);
                switch (thing.LoadType)
                {
                    case CullingLevel.SceneLoad64:
                    case CullingLevel.SceneLoad96:
                        loader = Preloader.Registered(PreLoaderType.DetailThing, distance, Load);
                        break;
                    case CullingLevel.SceneLoad128:
                    case CullingLevel.SceneLoad256:
                    case CullingLevel.SceneLoad512:
                        loader = Preloader.Registered(PreLoaderType.BigThing, distance, Load);
                        break;
                    // Other levels register nothing, so such things never load through this path.
                    default:
                        break;
                }
            }
        }

        [Sample]
        public void OnCullingLevelDecrease(float prevDistance, float currDistance)
        {
            // Unloads only when this call crosses the given level's threshold outward: prev at or
            // within it, curr beyond it.
            void _unload(CullingLevel level)
            {
                var value = CullValue(level);
                if (prevDistance <= value &&
                    value < currDistance)
                {
                    if (!GameConfig.PreLoadScene)
                    {
                        return;
                    }

                    UnLoad();
                }
            };

            // Levels up to SceneLoad256 unload at the SceneLoad256 threshold; SceneLoad512 unloads
            // at its own threshold. Crossing out at SceneLoad64 alone does not unload.
            switch (thing.LoadType)
            {
                case CullingLevel.SceneLoad64:
                case CullingLevel.SceneLoad96:
                    _unload(CullingLevel.SceneLoad256);
                    break;
                case CullingLevel.SceneLoad128:
                case CullingLevel.SceneLoad256:
                    _unload(CullingLevel.SceneLoad256);
                    break;
                case CullingLevel.SceneLoad512:
                    _unload(CullingLevel.SceneLoad512);
                    break;
            }
        }

        /// <summary>
        /// Only names containing 0_house_ qualify. The path swaps building for em in the file name,
        /// so a/0_house_building01.prefab maps to .../0_house_no_room/0_house_em01_lod02.prefab.
        /// The method returns quietly if that resource is absent.
        /// </summary>
        public async Task LoadLowest()
        {
            if (lowestObject)
                return;
            if (!thing.Name.Contains("0_house_"))
                return;
            var lowestName = Path.GetFileNameWithoutExtension(thing.Name).Replace("building", "em");
            var path = string.Format(LowestModelPath, lowestName);
            if (!Game.Resource.CheckHasResource(path))
                return;
            lowestObject = await ObjectPoolManager.Instance.GetObjectFromPoolAsync(path);
            lowestObject.transform.position = thing.Position;
            lowestObject.transform.eulerAngles = thing.Rotation;
            lowestObject.transform.localScale = thing.Scale;
            // Checked after the await because OnLoadSuccess may have placed the full object while
            // the pool request was pending.
            if (Object)
                lowestObject.SetActive(false);
        }

        public void Load()
        {
            // Also runs as the preloader callback, so it rechecks the setting and any existing
            // object itself.
            if (!GameConfig.PreLoadScene)
                return;

            if (Object != null)
                return;

            loadingItem = new SceneDetailThingQueueItem
            {
                item = thing,
                callback = OnLoadSuccess,
                Position = thing.Position,
                Priority = (PreLoaderType)((thing.LoadType == CullingLevel.SceneLoad64 || thing.LoadType == CullingLevel.SceneLoad96) ? 4000 : 1000)
            };
            AsyncTaskQueue.Instance.Add(loadingItem);
        }

        private void OnLoadSuccess(GameObject go)
        {
            // A missing prefab still completes the preloader entry, so the registration does not
            // stay open.
            if (go == null)
            {
                Logger.Log("沒有這個prefab : " + thing.Name, Logger.LogLevel.ERROR);
                loader?.OnCompele?.Invoke();
                return;
            }
            // UnLoad clears isVisible, so a load that finishes after the thing has left range goes
            // straight back to the pool.
            if (!isVisible)
            {
                ObjectPoolManager.Instance.ReturnObjectToPool(go, false);
                Logger.LogWarning(thing.Id + " load success, but return to pool !!");
                return;
            }

            Object = go;

            Object.transform.position = thing.Position;
            Object.transform.eulerAngles = thing.Rotation;
            Object.transform.localScale = thing.Scale;

            loader?.OnCompele?.Invoke();
            if (lowestObject)
                lowestObject.SetActive(false);
        }

        public void UnLoad()
        {
            // The cancellation steps run even with preloading off; only the pool return depends on
            // that setting.
            isVisible = false;

            Preloader.UnRegistered(loader);

            if (AsyncTaskQueue.Instance.IsWaiting(loadingItem))
            {
                AsyncTaskQueue.Instance.Remove(loadingItem);
            }
            // A load already in flight is only logged here. Because isVisible is now false,
            // OnLoadSuccess will pool its result.
            if (AsyncTaskQueue.Instance.IsLoading(loadingItem))
            {
                Logger.LogError(thing.Id + " is loading but disabled !!");
            }

            loader = null;

            if (!GameConfig.PreLoadScene)
            {
                return;
            }

            if (Object == null)
                return;

            ObjectPoolManager.Instance.ReturnObjectToPool(Object, false);

            Object = null;

            // Shows the low-detail model again, if one was loaded, once the full object has been
            // pooled.
            if (lowestObject)
                lowestObject.SetActive(true);
        }
    }
}
