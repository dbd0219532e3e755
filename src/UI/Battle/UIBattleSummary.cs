using System;
using System.Collections.Generic;
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Data;
using Ninject;
using UnityEngine;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// The results of a won battle: one row per teammate with the experience it gains (and its
    /// level-ups), and the items picked up. Rows and items slide in, then the experience runs;
    /// Confirm (or Cancel) closes the screen and raises Finished.
    /// </summary>
    public class UIBattleSummary : UIForm
    {
        [Inject]
        public InputManager InputManager { private get; set; }

        [Inject]
        public IAudioManager Audio { private get; set; }

        [SerializeField]
        private WgUnitSummary rowTemplate = null;

        [SerializeField]
        private WgDropItem wgDropItem = null;

        [SerializeField]
        private WgButton buttonConfirm = null;

        private readonly List<WgUnitSummary> rows = new List<WgUnitSummary>();

        private Sequence sequence;

        private bool finished;

        /// <summary> Raised once, when the player leaves the screen. </summary>
        public event Action Finished;

        protected override void Awake()
        {
            base.Awake();
            if (rowTemplate)
            {
                rowTemplate.gameObject.SetActive(false);
            }
        }

        protected override void Start()
        {
            base.Start();
            InputManager?.Push(this);
            if (buttonConfirm)
            {
                buttonConfirm.Confrim.DownEvent.AddListener(Finish);
            }
            Audio?.Play(GameAudioType.Bgm, GameConfig.BGMPath + GameConfig.BattleSummaryBGM);
        }

        protected override void OnDestroy()
        {
            InputManager?.Pop(this);
            if (sequence != null && sequence.IsPlaying())
            {
                sequence.Kill();
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Fills a row for each teammate (each gains exp, scaled by its own factor) and the list of
        /// items.
        /// </summary>
        public void SetSummary(List<BattleUnit> teammate, int exp, List<(InventoryEx, int)> items)
        {
            if (rowTemplate && teammate != null)
            {
                foreach (var unit in teammate)
                {
                    var row = Instantiate(rowTemplate, rowTemplate.transform.parent);
                    row.gameObject.SetActive(true);
                    row.SetData(unit, exp);
                    rows.Add(row);
                }
            }
            if (wgDropItem && items != null)
            {
                var drop = new List<(InventoryEx item, int add)>();
                foreach (var item in items)
                {
                    drop.Add(item);
                }
                try
                {
                    wgDropItem.SetDropItem(drop);
                }
                catch (Exception e)
                {
                    // A widget missing parts of its prefab (the item type icons) is logged; the
                    // summary goes on.
                    Logger.LogError(e);
                }
            }
        }

        /// <summary>
        /// Slides the rows and the items in, then runs every row's experience.
        /// </summary>
        public void PlayTween()
        {
            sequence = DOTween.Sequence();
            foreach (var row in rows)
            {
                sequence.Join(row.PlayTween());
            }
            if (wgDropItem)
            {
                sequence.Join(wgDropItem.PlayTween());
            }
            var levelUp = DOTween.Sequence();
            foreach (var row in rows)
            {
                levelUp.Join(row.PlayLevelUp());
            }
            sequence.Append(levelUp);
            sequence.Play();
        }

        public override void OnKeyUp(InputEventArgs e)
        {
            if (e.Key == Key.Confrim || e.Key == Key.Cancel)
            {
                Finish();
                return;
            }
            base.OnKeyUp(e);
        }

        private void Finish()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            if (sequence != null && sequence.IsPlaying())
            {
                sequence.Complete();
            }
            Finished?.Invoke();
            Close();
        }
    }
}
