using System.Runtime.CompilerServices;
using UniRx.Async;

namespace Fenratro
{
    /// <summary>
    /// `await 0` waits for the next frame and `await 1.5f` for that many seconds of game time.
    /// </summary>
    public static class AwaitExtensions
    {
        public static TaskAwaiter GetAwaiter(this int frames)
        {
            return UniTask.DelayFrame(frames).GetAwaiter();
        }

        public static TaskAwaiter GetAwaiter(this float seconds)
        {
            return UniTask.Delay(System.TimeSpan.FromSeconds(seconds)).GetAwaiter();
        }
    }
}
