/*
 * Wraps a request to apply an appearance to an avatar as an async queue item. Execute hands the
 * appearance and callback to the avatar's ApplyAsync and returns that task.
 */
using System.Threading.Tasks;
using Fenratro.Data;
using Fenratro.Features.Wearing;
using UnityEngine;

namespace Fenratro.Utility
{
    public struct AvatarQueueItem : IAsyncQueueItem
    {
        public AppearanceItem  appearance;
        public AvatarComponent avatar;
        public System.Action   callback;
        public Vector3         Position { get; set; }
        public PreLoaderType   Priority { get; set; }

        public Task Execute()
        {
            return avatar.ApplyAsync(appearance, callback);
        }

        public override string ToString()
        {
            return "Avatar " + appearance.Id;
        }

        /// <summary>
        /// Only avatar and appearance take part in equality. Position, priority and callback are
        /// ignored, so two requests for the same avatar and appearance compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AvatarQueueItem item)
            {
                return item.avatar == avatar && item.appearance == appearance;
            }

            return false;
        }
    }
}
