/*
 * Drives the rest screen around a sundial. The player picks a number of hours and confirms in a
 * dialog; the form then blocks input, sits the player down, lets the sundial play its rest
 * animation and finally hands control back. The sundial is given delegates into this form for
 * advancing the clock, showing the chosen rest length, confirming, per-hour recovery and
 * completion. The time display follows TimeManager.OnHour until the form is destroyed. isSitting
 * is shared by Rest, PlaySitAnimation and Close, so the sit animation plays once and Close stands
 * the player up first.
 */
using Ninject;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.UI;
using Fenratro.Utility;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIRest : UIForm
    {
        [DisplayName("區塊：日晷")]
        [SerializeField]
        private WgSundial wgSundial;

        [DisplayName("區塊：文字顯示")]
        [SerializeField]
        private WgRestTimeDisplay wgTimeDisplay = default;

        [SerializeField]
        private Image blockBackground = default;
        /// <summary>
        /// Shown together with emptyController on the input stack to block interaction while
        /// animations and the rest itself run.
        /// </summary>
        [SerializeField]
        private GameObject emptyBlock = default;

        [SerializeField]
        private SoundEffect RestSound = new SoundEffect("Rest");

        /// <summary>
        /// Optional gate checked when the player confirms a rest. A false result cancels the rest
        /// and shows the UIRestDialogError dialog instead.
        /// </summary>
        public Func<bool> callback;

        [Inject]
        public UIManager UIManager { private get; set; }

        [Inject]
        public InputManager InputManager { private get; set; }

        [Inject]
        public ITimeSystem TimeManager { private get; set; }

        [Inject]
        public IEntityManager EntityManager { private get; set; }

        [Inject]
        public ITeammate TeammateManager { private get; set; }

        [Inject]
        public GameData PlayData { private get; set; }

        private EmptyController emptyController;
        private StringTableController stringTableController;

        /// <summary>
        /// True once the sit animation has started. It decides the 2-second delay in Rest and the
        /// stand-up step in Close.
        /// </summary>
        private bool isSitting;

        private enum State
        {
            None,
            Sundial
        }

        protected override void Awake()
        {
            base.Awake();
            stringTableController = new StringTableController();
            emptyController = new EmptyController();
        }

        protected override void Start()
        {
            base.Start();
            InputManager.Push(this);
            Game.FSM.SendEvent("UIOPEN");

            wgSundial.EnterBlock += () => EnterState((int)State.Sundial);
            SetInput((int)State.Sundial, wgSundial.InputSelectable);
            EnterState((int)State.Sundial);

            #region ShowSundial
            wgSundial.updateNow = UpdateHour;
            wgSundial.updateRest = UpdateRest;
            wgSundial.resetRest = wgTimeDisplay.ResetRestTime;
            wgSundial.onRestConfirm = ShowRestDialog;
            wgSundial.onRestCompleted = OnRestCompleted;
            wgSundial.getStringTable = stringTableController.GetValue;
            wgSundial.onRestAnHour = OnRestAnHour;
            #endregion

            #region ShowTimeDisplay
            wgTimeDisplay.getStringTable = stringTableController.GetValue;
            // Subscribed here and unsubscribed in OnDestroy, so the display tracks hour changes
            // only while the form exists.
            TimeManager.OnHour += wgTimeDisplay.UpdateNow;
            var now = TimeManager.CurrentTime;
            wgTimeDisplay.Initialized(now.Hour);
            #endregion

            // Reset so that the first Rest plays the sit animation and waits for it.
            isSitting = false;
            wgSundial.DisplayNow(now.Hour);
        }

        protected override void OnDestroy()
        {
            InputManager.Pop(this);
            Game.FSM.SendEvent(BehaviourMachine.GlobalBlackboard.FINISHED);
            TimeManager.OnHour -= wgTimeDisplay.UpdateNow;
            base.OnDestroy();
        }

        public override void Close()
        {
            // While seated, the stand-up clip plays and input is blocked through emptyController.
            // The real close happens 2 seconds later in the timer.
            if (isSitting)
            {
                // exit sitting
                var comp = EntityManager.GetPlayerEntity().GetBaseComponent<NpcAnimationComponent>();
                if (comp != null)
                {
                    comp.SetTalkAnimation(new System.Collections.Generic.List<string>()
                    {
                        "m_sitLoop006_Stop01"
                    });
                    comp.PlayTalkAnimation();
                    isSitting = false;
                    emptyBlock.SetActive(true);
                    InputManager.Push(emptyController);
                }
                new Timer(2, () =>
                {
                    emptyBlock.SetActive(false);
                    InputManager.Pop(emptyController);
                    base.Close();
                }).Start();
            }
            else
                base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (e.Key == Key.Cancel)
            {
                Close();
                return;
            }
            base.OnKeyDown(e);
        }

        public void SetBlockBackground(bool enable)
        {
            blockBackground.gameObject.SetActive(enable);
        }

        private void UpdateHour(int hr)
        {
            TimeManager.AddHours(hr);
        }

        private void UpdateRest(int hr)
        {
            wgTimeDisplay.RestTime = hr;
            wgTimeDisplay.UpdateRest();
        }

        private void ShowRestDialog(WgTimeCell cell, int idx)
        {
            // There is nothing to confirm until the sundial has set a positive rest length.
            var hour = wgTimeDisplay.RestTime;
            if (hour <= 0)
            {
                return;
            }

            // The target hour wraps past midnight: now 22 plus a rest of 5 gives 27, and 27 % 24
            // gives 3, which is passed to ChineseTime.GetHour for the hint.
            var targetTime = wgTimeDisplay.NowTime + wgTimeDisplay.RestTime;
            var result = ChineseTime.GetHour(targetTime >= 24
                                            ? targetTime % 24 : targetTime);
            var title = string.Empty;
            // UIRestDialog is formatted with {0} as the hour count and {1} as the target hour
            // name.
            var hint = string.Format(stringTableController.GetValue("UIRestDialog"), hour, result);

            Action<bool> Callback = (yes) =>
            {
                if (yes)
                {
                    // A false result from callback aborts before anything changes. The error
                    // dialog opens 0.1 seconds later rather than from inside this dialog's
                    // callback.
                    if (callback != null && !callback())
                    {
                        new Timer(0.1f, () =>
                        {
                            UIManager.ShowDialog(string.Empty, stringTableController.GetValue("UIRestDialogError"), _ => { }, false).buttonConfirm.ConfrimSoundEffect = new SoundEffect(GameConfig.MuteSoundID);
                        }).Start();
                        return;
                    }

                    cell.SetHour(SundialState.Confirm, cell, idx);
                    Rest(targetTime, cell, idx);
                    RestSound.PlayOnce();
                }
            };

            // The confirm button's own sound is muted; RestSound is played on the accepted path
            // instead.
            UIManager.ShowDialog(title, hint, Callback, false).buttonConfirm.ConfrimSoundEffect = new SoundEffect(GameConfig.MuteSoundID);
        }

        private void Rest(int targetTime, WgTimeCell cell, int idx)
        {
            wgTimeDisplay.RestTime = targetTime;
            wgTimeDisplay.UpdateRest();

            if (wgTimeDisplay.RestTime <= 0)
            {
                return;
            }

            // Input goes to emptyController and NPC events stop; OnRestCompleted reverses both.
            emptyBlock.SetActive(true);
            InputManager.Push(emptyController);
            TimeManager.StopNPCEvent = true;
            // Two seconds give the sit animation time to start. If the player is already sitting,
            // the sundial animation begins at once with zero delay.
            var time = isSitting ? 0 : 2;
            PlaySitAnimation();
            new Timer(time, () =>
            {
                // The times are read when the timer fires, not when Rest was called.
                var nowTime = wgTimeDisplay.NowTime;
                var restTime = wgTimeDisplay.RestTime;
                wgSundial.PlayRestAnimation(cell, idx, nowTime, restTime);
            }).Start();
        }

        private void RefreshAllNPC()
        {
            // Every NPC re-evaluates its behaviour once NPC events are allowed again after the
            // rest.
            var npcs = EntityManager.GetComponents<NpcObjectComponent>(EntityType.NPC);
            foreach (var npc in npcs)
            {
                npc.UpdateBehavior();
            }
        }

        private void PlaySitAnimation()
        {
            if (!isSitting)
            {
                // The player is first put in a standing pose. 0.1 seconds later the sit-start clip
                // and the sit loop are queued, so the sit always begins from standing.
                var player = EntityManager.GetPlayerEntity();
                var comp = player.GetBaseComponent<NpcAnimationComponent>();
                if (comp != null)
                {
                    comp.SetTalkAnimation(new System.Collections.Generic.List<string>()
                    {
                        "ml_standA00"
                    });
                    comp.PlayTalkAnimation();
                    new Timer(0.1f, () =>
                    {
                        // be careful time
                        comp.SetTalkAnimation(new System.Collections.Generic.List<string>()
                        {
                            "m_sitLoop006_start01",
                            "m_sitLoop006",
                        });
                        comp.PlayTalkAnimation();
                    }).Start();
                    // This is set only when the animation component exists. Without the component
                    // the player is never marked as sitting, so Close skips the stand-up step.
                    isSitting = true;
                }
            }
        }

        private void CheckRestEvent()
        {
            var teams = Game.Teammates.GetAllData<CharacterData>();
            foreach (var t in teams)
            {
                // Each teammate gets a chance to show its rest-triggered interaction dialog.
                Game.Teammates.ShowInteractDialog(t.Id, InteractTriggerTime.Rest, InteractTriggerType.None);
            }
        }

        private void OnRestCompleted()
        {
            // Undoes what Rest set up, then refreshes NPCs and culling before the teammate dialogs
            // run.
            TimeManager.StopNPCEvent = false;
            RefreshAllNPC();
            new Fenratro.Flow.ResetCullingAction().GetValue();
            emptyBlock.SetActive(false);
            InputManager.Pop(emptyController);
            CheckRestEvent();
        }

        private void OnRestAnHour()
        {
            PlayData.SetAllNormalBufferValue(1);
            var characters = TeammateManager.GetAllData<CharacterData>();
            // A null teammate list skips the recovery, but the buffer values above are still set.
            if (characters == null)
            {
                return;
            }

            foreach (var characterData in characters)
            {
                // 休息取得15%HP & MP
                Property hp = characterData.Data[CharacterProperty.MaxHP];
                Property mp = characterData.Data[CharacterProperty.MaxMP];
                // Recovery is 15% of each maximum, rounded: MaxHP 120 gives 18 HP and MaxMP 40
                // gives 6 MP for each rested hour.
                int hpValue = Mathf.RoundToInt(hp.Value * 0.15f);
                int mpValue = Mathf.RoundToInt(mp.Value * 0.15f);
                characterData.Character.AddProperty(CharacterProperty.HP, hpValue, false);
                characterData.Character.AddProperty(CharacterProperty.MP, mpValue, false);
                // 每小時恢復負面效果持續時間的15
                void RecoverDebuff(CharacterProperty t)
                {
                    var value = characterData.Data[t].Value;
                    // Only values from 1 to 49 go down by 15, down to 0, so 10 becomes 0; values of
                    // 50 or more are left alone.
                    if (value > 0 && value < 50)
                        characterData.Character.AddProperty(t, -Mathf.Min(15, value), false);
                }
                // Each of the three debuff values is reduced independently every hour.
                RecoverDebuff(CharacterProperty.Injured);
                RecoverDebuff(CharacterProperty.Wounded);
                RecoverDebuff(CharacterProperty.Poisoned);
            }
        }
    }
}
