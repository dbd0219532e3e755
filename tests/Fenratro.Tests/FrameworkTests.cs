/*
 * Each test boots a fresh GameFolder, advances frames with Host.Step or waits with Host.StepUntil,
 * and then checks the state machine's current state, a dialog's answers, what the listeners
 * received or a log of frame numbers. The listener and coroutine helpers are private to these
 * checks and record what they are given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenratro.Events;
using Fenratro.FSM.Main;
using Fenratro.UI;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    /// <summary>
    /// The boot's services: the title flow on the main state machine, dialogs, the event router
    /// and the updater.
    /// </summary>
    public class FrameworkTests
    {
        [Fact]
        public void StartShowsTheMainMenuAfterTheMovieAndNewGameGoesOnToLoading()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                // The main menu comes after the opening movie, so the wait allows up to 100 steps.
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is MainMenu, 100));
                Assert.Contains("NewGame", Host.Screen());

                Assert.True(Host.Click("NewGame"));
                // Two steps after the click, the machine is already in Loading.
                Host.Step(2);

                Assert.IsType<Loading>(Game.FSM.enabledState);
            }
        }

        [Fact]
        public void AnEventWithNoTransitionFromTheCurrentStateIsIgnored()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                Host.StepUntil(() => Game.FSM.enabledState is MainMenu, 100);

                // MainMenu has no transition for BATTLE_END, so sending it leaves the state as it
                // was.
                Game.FSM.SendEvent(MainStateMachine.BATTLE_END);

                Assert.IsType<MainMenu>(Game.FSM.enabledState);
            }
        }

        [Fact]
        public void DialogAnswersTrueOnConfirmAndFalseOnCancel()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var answers = new List<bool>();
                // ShowDialog answers through a callback and ShowDialogAsync through a task.
                // Confirm gives true and cancel gives false.
                Game.UI.ShowDialog("Title", "Message", answers.Add);
                Host.Step();
                Assert.True(Host.Click("buttonConfirm"));
                var asked = Game.UI.ShowDialogAsync("Title", "Again");
                Host.Step();
                Assert.True(Host.Click("buttonCancel"));
                Host.StepUntil(() => asked.IsCompleted, 10);

                Assert.Equal(new[] { true }, answers);
                Assert.False(asked.Result);
            }
        }

        /// <summary>
        /// Keeps every event it receives. The untyped OnEvent casts to T, so it relies on the
        /// router handing it only its own type.
        /// </summary>
        private class Listener<T> : IEventListener<T> where T : EventArgs
        {
            public readonly List<T> Received = new List<T>();
            public void OnEvent(T e) => Received.Add(e);
            public void OnEvent(EventArgs e) => OnEvent((T)e);
        }

        [Fact]
        public void AnEventReachesEveryListenerOfItsTypeAndNoOther()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var first = new Listener<QuestEventArgs>();
                var second = new Listener<QuestEventArgs>();
                var other = new Listener<HintEventArgs>();
                Game.Event.AddListener(first);
                Game.Event.AddListener(second);
                Game.Event.AddListener(other);

                var quest = new QuestEventArgs();
                Game.Event.Send(quest);

                // Single also checks that each quest listener got the event exactly once.
                Assert.Same(quest, Assert.Single(first.Received));
                Assert.Same(quest, Assert.Single(second.Received));
                Assert.Empty(other.Received);
            }
        }

        /// <summary>
        /// Adds the current frame number and yields for one frame, for as long as the coroutine
        /// runs.
        /// </summary>
        private IEnumerator Counting(List<int> frames)
        {
            while (true)
            {
                frames.Add(UnityEngine.Time.frameCount);
                yield return null;
            }
        }

        [Fact]
        public void UpdaterRunsOnceInTheNextFrameAndDelaysByGameTime()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                // One step comes first, so the frame counter has moved past the boot frame before
                // the timers are set.
                Host.Step();
                var log = new List<string>();
                Game.Updater.Frame.RunOnce(() => log.Add("once " + UnityEngine.Time.frameCount));
                Game.Updater.Delay(() => log.Add("delay " + UnityEngine.Time.frameCount), 1f);
                new Timer(0.5f, () => log.Add("timer " + UnityEngine.Time.frameCount)).Start();
                var frames = new List<int>();
                Game.Updater.StartCoroutine(Counting(frames));

                Host.Step(31);

                // RunOnce fires in the next frame. The 0.5 s timer and the 1 s delay land 15 and
                // 30 frames after frame 1, which fits 30 steps per game second.
                Assert.Equal(new[] { "once 2", "timer 16", "delay 31" }, log);
                // The 32 entries are the coroutine's first pass when it starts, then one for each
                // of the 31 steps.
                Assert.Equal(32, frames.Count);
            }
        }
    }
}
