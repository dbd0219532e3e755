using System.Threading.Tasks;
using Fenratro.Data;
using Fenratro.Features.Wearing;
using UnityEngine;

namespace Fenratro.Utility
{
    /// <summary>
    /// Queue entry that paints the appearance's scars, lips and make-up on one renderer of one
    /// avatar.
    /// </summary>
    public struct AvatarScarQueueItem : IAsyncQueueItem
    {
        public AvatarComponent avatar;
        public RendererType type;
        public AppearanceItem appearance;
        public Vector3 Position { get; set; }
        public PreLoaderType Priority { get; set; }

        public Task Execute()
        {
            if (avatar == null || appearance == null)
            {
                return Task.CompletedTask;
            }
            return avatar.ChangeScarAsync(type, appearance);
        }

        public override string ToString()
        {
            return "Scar " + type + " " + (appearance != null ? appearance.Id : "null");
        }

        /// <summary>
        /// Equal for the same avatar, renderer and appearance; position and priority are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AvatarScarQueueItem item)
            {
                return item.avatar == avatar && item.type == type && item.appearance == appearance;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return (avatar != null ? avatar.GetHashCode() : 0) ^ type.GetHashCode() ^ (appearance != null ? appearance.GetHashCode() : 0);
        }
    }
}
