// Stand-in for UniRx.Async (UniTask): awaitables that resume in the engine stand-in's frame loop,
// counting frames and the stand-in's time.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx.Async
{
    public enum PlayerLoopTiming { Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate }

    public struct UniTask
    {
        private readonly Task task;

        private UniTask(Task task) { this.task = task; }

        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

        private static UniTask Until(Func<bool> done)
        {
            var source = new TaskCompletionSource<bool>();
            Engine.EachFrameUntil(() =>
            {
                if (!done()) return false;
                source.TrySetResult(true);
                return true;
            });
            return new UniTask(source.Task);
        }

        /// <summary>Resumes in the next frame.</summary>
        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update) => DelayFrame(1);

        /// <summary>
        /// delayTiming, like the timing given to Yield, is ignored; UniTask resumes at that point
        /// of the player loop, which can still fall in the current frame.
        /// </summary>
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update)
        {
            var until = Time.frameCount + Math.Max(1, delayFrameCount);
            return Until(() => Time.frameCount >= until);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false) => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false)
        {
            var until = (ignoreTimeScale ? Time.unscaledTime : Time.time) + (float)delayTimeSpan.TotalSeconds - 1e-5f;
            return Until(() => (ignoreTimeScale ? Time.unscaledTime : Time.time) >= until);
        }

        public static SwitchAwaitable SwitchToMainThread() => new SwitchAwaitable(true);

        public static SwitchAwaitable SwitchToThreadPool() => new SwitchAwaitable(false);
    }

    public struct SwitchAwaitable : INotifyCompletion
    {
        private readonly bool toMain;

        internal SwitchAwaitable(bool toMain) { this.toMain = toMain; }

        public SwitchAwaitable GetAwaiter() => this;
        public bool IsCompleted => toMain && SynchronizationContext.Current == Engine.Context;
        public void GetResult() { }

        public void OnCompleted(Action continuation)
        {
            if (toMain) Engine.Context.Post(_ => continuation(), null);
            else ThreadPool.QueueUserWorkItem(_ => continuation());
        }
    }

    public static class AsyncOperationExtensions
    {
        /// <summary>`await PlayerLoopTiming.X` resumes in the next frame.</summary>
        public static TaskAwaiter GetAwaiter(this PlayerLoopTiming timing) => UniTask.Yield(timing).GetAwaiter();

        /// <summary>An engine load is awaited until it is done; the continuation runs in the frame loop.</summary>
        public static TaskAwaiter GetAwaiter(this AsyncOperation operation)
        {
            var source = new TaskCompletionSource<bool>();
            if (operation.isDone) source.SetResult(true);
            else Engine.EachFrameUntil(() => operation.isDone && source.TrySetResult(true));
            return ((Task)source.Task).GetAwaiter();
        }
    }
}
