/*
 * Checks the pool's reference counting: two requests for the same path share one texture, and the
 * cache keeps it while any holder remains. Unloading starts only from the last Return, and the
 * test brackets that delay between 590 and 610 steps.
 */
using Fenratro.Resource;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class TexturePoolTests
    {
        [Fact]
        public void ATextureIsSharedWhileHeldAndUnloadedTwentySecondsAfterItsLastReturn()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var pool = TexturePoolManager.Instance;
                var first = pool.GetTextureAsync("UI/Sprite/Icon/a.png");
                var second = pool.GetTextureAsync("UI/Sprite/Icon/a.png");
                Host.StepUntil(() => first.IsCompleted && second.IsCompleted, 10);
                Assert.Same(first.Result, second.Result);

                pool.Return(first.Result);
                // After 700 steps with the second holder still out, the texture is still cached.
                Host.Step(700);
                Assert.True(pool.IsCached("UI/Sprite/Icon/a.png"));
                pool.Return(second.Result);
                Host.Step(590);
                Assert.True(pool.IsCached("UI/Sprite/Icon/a.png"));
                Host.Step(20);

                Assert.False(pool.IsCached("UI/Sprite/Icon/a.png"));
            }
        }
    }
}
