using System;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// Talents, a tab of the main menu: the teammate tabs pick the character and a button per talent
    /// tree (TalentType) the tree shown (WgTalentTree) with the points left; confirming a node
    /// learns it when it can be, selecting it shows its tip (WgTreeTip). The radar (Hexagonal)
    /// shows the character's talent values against their maximum, a TalentProperty a corner.
    /// </summary>
    public class UITalent : UIForm, ITeammateView
    {
        [SerializeField]
        private WgTeammateTabs teammareTabs;

        [SerializeField]
        private RectTransform treeTabs;

        [SerializeField]
        private WgTalentTree tree;

        [SerializeField]
        private WgTreeTip tip;

        [SerializeField]
        private Hexagonal radar;

        private TeammatesController teammateTabController;

        private WgTalentTreeController treeController;

        private TalentType type;

        private int idx;

        protected override void Awake()
        {
            base.Awake();
            teammateTabController = new TeammatesController(Game.Teammates);
            teammateTabController.OnCharacterChange += character => treeController.SetData(character as Character, type);
            treeController = new WgTalentTreeController();
            treeController.ShowTip += tip.ShowTip;
            treeController.HideTip += tip.Hide;
            treeController.UpdateRadar += ShowRadar;
            treeController.AddView(tree);
            foreach (TalentType talentType in Enum.GetValues(typeof(TalentType)))
            {
                var go = new GameObject(talentType.ToString(), typeof(RectTransform));
                go.layer = gameObject.layer;
                go.transform.SetParent(treeTabs, false);
                go.AddComponent<Text>().text = Game.Data.GetString("TalentType" + (int)talentType);
                var t = talentType;
                go.AddComponent<WgButton>().Confrim.DownEvent.AddListener(() =>
                {
                    type = t;
                    treeController.ChangeTree(t);
                });
            }
        }

        protected override void Start()
        {
            base.Start();
            teammateTabController.AddView(teammareTabs);
            teammareTabs.ConfrimDown(idx);
            ShowHintOnCharacter();
        }

        public override void Close()
        {
            teammateTabController.OnClose();
            teammateTabController.RemoveView(teammareTabs);
            treeController.RemoveView(tree);
            base.Close();
        }

        /// <summary>Each corner of the radar is the share of the maximum that its value reaches.</summary>
        private void ShowRadar(ITalnetRadar talent)
        {
            for (int i = 0; i < radar.value.Length; i++)
            {
                radar.value[i] = talent.Max > 0 ? Mathf.Clamp01((float)talent.Values[(TalentProperty)i] / talent.Max) : 0f;
            }
            radar.SetVerticesDirty();
        }

        public void SetTeammateIndex(int idx)
        {
            this.idx = idx;
        }

        public int GetTeammateIndex()
        {
            return teammateTabController.TeammateTagIndex;
        }

        public void OnSkillPointChanged(Action<int> action)
        {
            teammateTabController.OnSkillPointChanged = action;
        }

        public void OnTalentPointChanged(Action<int> action)
        {
            teammateTabController.OnTalentPointChanged = action;
            treeController.OnTalentPointChanged = count =>
            {
                action?.Invoke(count);
                ShowHintOnCharacter();
            };
        }

        public void ShowHintOnCharacter()
        {
            foreach (var item in teammateTabController.GetNewPointOfTeammates())
            {
                teammareTabs.ShowCharacterNewPointHint(item.Key, item.Value);
            }
        }
    }
}
