using Fenratro.Utility;

namespace Fenratro.Features
{
    /// <summary>
    /// The leaving side of the event box's culling, the mirror of OnCullingLevelIncrease.
    /// </summary>
    public partial class EventCubeObjectComponent
    {
        /// <summary>
        /// Past NpcPool the box's object goes (raising the leave event), or a build still waiting
        /// in the preloader or in the loading queue is given up; past Near alone the leave event is
        /// raised.
        /// </summary>
        public override void OnCullingLevelDecrease(float prevDistance, float currDistance)
        {
            float pool = CullValue(CullingLevel.NpcPool);
            if (prevDistance <= pool && pool < currDistance)
            {
                InCulling = false;
                if (Object != null)
                {
                    ObjectDestroy();
                }
                else
                {
                    // A model still waiting in the queue is taken off it (items match by box).
                    var queued = new EventBoxQueueItem { item = EventCube };
                    if (objLoading && AsyncTaskQueue.Instance.IsWaiting(queued))
                    {
                        AsyncTaskQueue.Instance.Remove(queued);
                        objLoading = false;
                    }
                }
                if (Object == null && loader != null && !objLoading)
                {
                    if (GameConfig.PreloadEventCube)
                    {
                        Game.WorldPreLoader.UnRegistered(loader);
                    }
                    loader = null;
                }
            }

            // ObjectDestroy above has already raised the leave event and cleared Object.
            float near = CullValue(CullingLevel.Near);
            if (prevDistance <= near && near < currDistance && Object != null)
            {
                PlayerLeaveEvent();
            }
        }
    }
}
