using System;
using System.IO;
using System.Linq;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.FSM.Main;
using Fenratro.FSM.Player;
using Fenratro.UI;
using Fenratro.UI.Skill;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class MenuTests
    {
        [Fact]
        public void Probe()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                Console.WriteLine("=== TAB");
                Host.PressKey(KeyCode.Tab);
                Host.Step(5);
                Console.WriteLine(Host.Screen());
                Console.WriteLine("=== K");
                Host.PressKey(KeyCode.Escape);
                Host.Step(3);
                Host.PressKey(KeyCode.K);
                Host.Step(5);
                Console.WriteLine(Host.Screen());
            }
        }
    }
}
