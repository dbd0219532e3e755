/*
 * Checks at startup how the platform component decides whether the game may run: the standalone
 * platform boots with data loaded and no quit, while each of the two refusing platforms sets
 * Application.isQuitting yet still becomes Game.Platform.
 */
using Fenratro.Platform;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void TheLocalBuildsPlatformLetsTheGameGoOn()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                Assert.IsType<StandalonePlatform>(Game.Platform);
                Assert.False(Application.isQuitting);
                Assert.NotNull(Game.Data);
            }
        }

        [Theory]
        [InlineData(typeof(WeGamePlatform))]
        [InlineData(typeof(SWPlatform))]
        public void APlatformThatRefusesStopsTheGame(System.Type platform)
        {
            using (new GameFolder())
            {
                // The platform goes on first; the assertion below shows Game, added next, takes
                // that same instance.
                var root = new GameObject(GameConfig.MainGameObjectName);
                root.AddComponent(platform);
                root.AddComponent<Game>();

                Assert.True(Application.isQuitting);
                Assert.Same(root.GetComponent(platform), Game.Platform);
            }
        }
    }
}
