using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Utility
{
    /// <summary>
    /// A loading job of the AsyncTaskQueue: Priority orders the jobs first (higher first), then the
    /// distance from Position to the player. Items are compared by value, so a queued job can be
    /// found and cancelled with a new item describing the same work.
    /// </summary>
    public interface IAsyncQueueItem
    {
        Vector3 Position { get; set; }

        PreLoaderType Priority { get; set; }

        Task Execute();
    }
}
