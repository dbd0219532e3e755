using System.Linq;
using Fenratro.Data;
using Fenratro.UI;
using Fenratro.UI.Skill;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class MenuTests
    {
        [Fact]
        public void TabOpensTheTeamFormWhoseBagTabsFilterByTypeAndShowTheirSubtabs()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                Assert.NotNull(Game.UI.Get<UIMain>());
                var team = Game.UI.Get<UITeam>();
                Assert.NotNull(team);

                Assert.True(Host.Click("Tab1"));
                Host.Step(2);
                Assert.Contains("inventoryTypeName: Armour", Host.Screen());
                var subtabs = team.GetComponentInChildren<WgInventorySubtabs>(true);
                Assert.Equal(3, subtabs.Tabs.Count(t => t.gameObject.activeSelf));

                Assert.True(Host.Click("Tab0"));
                Host.Step(2);
                Assert.Contains("inventoryTypeName: Weapon", Host.Screen());
                Assert.Equal(6, subtabs.Tabs.Count(t => t.gameObject.activeSelf));
            }
        }

        [Fact]
        public void KOpensTheSkillFormOnThePlayerWithTheExperienceShareAtItsStoredStep()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                Host.PressKey(KeyCode.K);
                Host.Step(3);
                Assert.NotNull(Game.UI.Get<UIMain>());
                Assert.NotNull(Game.UI.Get<UISkill>());
                var screen = Host.Screen();
                Assert.Contains("txtBookName: No book", screen);
                // The share slider's step 1 is labelled Medium and stores a rate of 0.5.
                Assert.Contains("subTitle: Medium", screen);
                Assert.Equal(0.5f, Game.PlayData.SkillExpDistributionRate);
            }
        }
    }
}
