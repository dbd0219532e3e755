using System.Threading.Tasks;
using Fenratro.Data;
using Fenratro.Features.Wearing;
using UnityEngine;

namespace Fenratro.Utility
{
    /// <summary>
    /// Queue entry that dresses one avatar with one of the appearance's wearing sets (beard and
    /// attached items), picked at random.
    /// </summary>
    public struct AvatarDecorationQueueItem : IAsyncQueueItem
    {
        public AppearanceItem appearance;
        public AvatarComponent avatar;
        public Vector3 Position { get; set; }
        public PreLoaderType Priority { get; set; }

        public Task Execute()
        {
            if (avatar == null || appearance == null || !appearance.Wearing.HasData())
            {
                return Task.CompletedTask;
            }
            return avatar.ChangeWearingAsync(appearance.Wearing.Random());
        }

        public override string ToString()
        {
            return "Decoration " + (appearance != null ? appearance.Id : "null");
        }

        /// <summary>
        /// Equal for the same avatar and appearance; position and priority are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AvatarDecorationQueueItem item)
            {
                return item.avatar == avatar && item.appearance == appearance;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return (avatar != null ? avatar.GetHashCode() : 0) ^ (appearance != null ? appearance.GetHashCode() : 0);
        }
    }
}
