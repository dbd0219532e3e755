/*
 * Shows a character's equipped book, neigong slot, counter-skill slot and the skill-experience
 * distribution slider, and turns button presses into events for an outside controller. Setting
 * Model subscribes to the character's equipment and property changes and redraws everything
 * through UpdateView. A Book equipment change goes through Equip_ValueChanged, which either resets
 * the book slot or shows the book and its mastery label and raises the two book events. The slider
 * step and Game.PlayData.SkillExpDistributionRate are kept in step both ways, so moving the slider
 * writes the shared rate at once.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// 用於功法的 UIBlock，屬於 view，與 model 分開
    /// </summary>
    public class WgChangeBook : UIBlock
    {
        [SerializeField]
        private Text txtExpert = default;
        [SerializeField]
        private Text txtBookName = default;

        [SerializeField]
        private WgImageButton btnBook = default;

        //功法加成
        [SerializeField]
        private WgInputSlider sliderDistribute = default;
        [SerializeField]
        private Image imgDistribute = default;
        [SerializeField]
        private WgSkillSelectButton btnCounterSkill = default;

        [SerializeField]
        private WgSkillSelectButton btnNeigongSkill = default;

        /// <summary>
        /// Raised with the book's SkillTreeItem when a book is shown, and with null when the slot
        /// is reset. It is cleared together with OnBookChanged whenever Model replaces a non-null
        /// character, so subscribers must attach again after each model change.
        /// </summary>
        public event Action<SkillTreeItem> OnBookChangeed;

        /// <summary>
        /// 因為 btnBook 取得的 model 是 Equip 不是 SkillTree，所以特別向外傳
        /// </summary>
        public event Action<int> OnBookChanged;

        public event Action OnBookClicked;

        public event Action OnChangeNeigong;

        public event Action OnChangeCounterSkill;

        public event Action OnCancelNeigong;

        public event Action OnCancelCounterSkill;

        private StringTableController StringTable;

        private Character model = null;
        /// <summary>
        /// Unhooks the old character before storing the new one, then redraws. Assigning null still
        /// runs UpdateView, which shows the slot labels with no icons and hides the slider.
        /// </summary>
        public Character Model
        {
            get { return model; }
            set
            {
                RemoveListener();
                model = value;
                if (model != null)
                {
                    model.Equip.ValueChanged += Equip_ValueChanged;
                    model.PropertyChanged += Model_PropertyChanged;
                }
                UpdateView();
            }
        }

        /// <summary>
        /// Returns the WgInputSlider on whatever input is currently selected, or null when nothing
        /// is selected or the selection has no slider.
        /// </summary>
        public WgInputSlider CurrentSlider
        {
            get
            {
                if (InputSelectable.Current == null) return null;
                return InputSelectable.Current.GetComponent<WgInputSlider>();
            }
        }

        /// <summary>
        /// Wires each confirm and cancel press to its outward event, so this view never changes the
        /// neigong or counter skill itself. Selecting the slider shows the distribution tip image
        /// and deselecting hides it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            StringTable = new StringTableController();
            btnBook.Confrim.DownEvent.AddListener(() =>
            {
                OnBookClicked?.Invoke();
            });
            btnNeigongSkill.Confrim.DownEvent.AddListener(() =>
            {
                OnChangeNeigong?.Invoke();
            });
            btnCounterSkill.Confrim.DownEvent.AddListener(() =>
            {
                OnChangeCounterSkill?.Invoke();
            });
            btnNeigongSkill.Cancel.DownEvent.AddListener(() =>
            {
                OnCancelNeigong?.Invoke();
            });
            btnCounterSkill.Cancel.DownEvent.AddListener(() =>
            {
                OnCancelCounterSkill?.Invoke();
            });

            sliderDistribute.onValueChanged += OnDistributeValueChanged;
            sliderDistribute.onSelect += (RectTransform transform) =>
            {
                ShowDistributeTip(transform, true);
            };
            sliderDistribute.onDeselect += () =>
            {
                ShowDistributeTip(null, false);
            };
        }

        /// <summary>
        /// Does nothing when there is no model, so the book events survive the first assignment and
        /// are dropped only when an earlier character is replaced or on destroy.
        /// </summary>
        private void RemoveListener()
        {
            if (model == null) return;
            OnBookChangeed = null;
            OnBookChanged = null;
            model.Equip.ValueChanged -= Equip_ValueChanged;
            model.PropertyChanged -= Model_PropertyChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            RemoveListener();
            btnBook.Confrim.DownEvent.RemoveListener(() => {
                OnBookClicked?.Invoke();
            });
            btnNeigongSkill.Confrim.DownEvent.RemoveListener(() => {
                OnChangeNeigong?.Invoke();
            });
            btnCounterSkill.Confrim.DownEvent.RemoveListener(() => {
                OnChangeCounterSkill?.Invoke();
            });
            btnNeigongSkill.Cancel.DownEvent.RemoveListener(() =>
            {
                OnCancelNeigong?.Invoke();
            });
            btnCounterSkill.Cancel.DownEvent.RemoveListener(() =>
            {
                OnCancelCounterSkill?.Invoke();
            });

            sliderDistribute.onValueChanged -= OnDistributeValueChanged;
            sliderDistribute.onSelect -= (RectTransform transform) =>
            {
                ShowDistributeTip(transform, true);
            };
            sliderDistribute.onDeselect -= () =>
            {
                ShowDistributeTip(null, false);
            };
        }

        /// <summary>
        /// The book slot is refreshed first. With no model that path resets the book, and the
        /// neigong and counter slots get only their labels, no icon and a clear color.
        /// </summary>
        public void UpdateView()
        {
            EquipType type = EquipType.Book;
            Equip_ValueChanged(type, Model?.Equip[type]);
            if (Model == null)
            {
                SetNeigong(null, StringTable.GetValue("CharacterProperty309"), Color.clear);
                SetCounterSkill(null, StringTable.GetValue("CharacterProperty199"), Color.clear);
                sliderDistribute.gameObject.SetActive(false);
                InputSelectable.ResetInputNavations();
                return;
            }
            // Inverts the mapping in OnDistributeValueChanged: a stored rate of 0.5 gives 0.5 /
            // 0.25 - 1 = 1, the middle step. The call right after writes the same rate back and
            // sets the matching label.
            float rate = ((Game.PlayData.SkillExpDistributionRate / 0.25f) - 1);
            sliderDistribute.Value = rate;
            OnDistributeValueChanged(rate);
            // The slider is shown only for the character whose Id equals GameConfig.PlayerTag.
            sliderDistribute.gameObject.SetActive(model.Id.Equals(GameConfig.PlayerTag));

            string modelTag;
            Sprite icon;
            Color yinAndYang;
            // set current neigong
            modelTag = StringTable.GetValue("CharacterProperty309");
            icon = Model?.CurrentNeiGong?.FirstSkill?.Icon;
            yinAndYang = Model?.CurrentNeiGong?.FirstSkill?.YinYangColor ?? Color.clear;
            SetNeigong(icon, modelTag, yinAndYang);
            modelTag = StringTable.GetValue("CharacterProperty199");
            // set counter skill
            //反击技
            // model has counter skill ?
            if (Game.PlayData.SkillCounter.ContainsKey(Model.Id))
            {
                string skillNodeID = Game.PlayData.SkillCounter[Model.Id];
                SkillNodeItem skillNodeItem = Game.Data.Get<SkillNodeItem>(skillNodeID);
                icon = skillNodeItem?.Icon;
                yinAndYang= skillNodeItem?.YinYangColor ?? Color.clear;
                SetCounterSkill(icon, modelTag, yinAndYang);
            }
            else
            {
                SetCounterSkill(null, modelTag, Color.clear);
            }
            // Navigation is rebuilt last because the slot contents and the slider's visibility may
            // have changed above.
            InputSelectable.ResetInputNavations();
        }

        /// <summary>
        /// Only a change of CurrentNeiGongID refreshes the neigong slot; every other property
        /// change is ignored here.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //内功變動
            if(e.PropertyName == "CurrentNeiGongID")
            {
                string modelTag;
                Sprite icon;
                Color yinAndYang;
                // set current neigong
                modelTag = StringTable.GetValue("CharacterProperty309");
                icon = Model?.CurrentNeiGong?.FirstSkill?.Icon;
                yinAndYang = Model.CurrentNeiGong?.FirstSkill?.YinYangColor ?? Color.clear;
                SetNeigong(icon, modelTag, yinAndYang);
            }
        }

        /// <summary>
        /// Receives every equipment change but acts only on the Book slot. A missing book or
        /// missing character resets the slot, which raises OnBookChangeed with null but does not
        /// raise OnBookChanged.
        /// </summary>
        private void Equip_ValueChanged(EquipType arg1, InventoryEx equip)
        {
            //判定 type
            if (arg1 != EquipType.Book) return;
            if (equip == null || Model == null) BookIni();
            else
            {
                //设置Icon貼圖
                Sprite icon = equip.Item.Icon;
                SetBookImage(icon, equip.Item.Name);
                //获取书籍当前经验值
                var CurrentExp = Model.LearningSkillNode?.CurrentExp ?? 0;
                //获取书籍总经验值
                var maxExp = Model.LearningSkillNode?.MaxExp ?? 0;
                // Looks up the SkillTreeItem by the equipped item's id; IsSkillBookExpert then
                // indexes the character's SkillTree with that item's Id.
                SkillTreeItem item = Game.Data.Get<SkillTreeItem>(equip.ItemId);
                var isExpert = IsSkillBookExpert(item);
                SetExpertText(isExpert);

                // OnBookChangeed fires before OnBookChanged, so listeners of the tree item see the
                // new book before the active count arrives.
                OnBookChangeed?.Invoke(item);
                int? activeCount = Model.SkillTree?.CurrentActiveCount();
                OnBookChanged?.Invoke(activeCount.Value);
            }
        }

        /// <summary>
        /// 在心得上方顯示精通
        /// </summary>
        /// <param name="isExpert"></param>
        public void SetExpertText(bool isExpert)
        {
            string expertText = string.Empty;
            if (isExpert)
            {
                expertText = StringTable["UISkillBookExpert"];
            }
            if (txtExpert != null)
                txtExpert.text = expertText;
        }

        /// <summary>
        /// An empty name shows the literal NoEquip. The text is assigned only when it differs from
        /// what is already shown.
        /// </summary>
        private void SetBookImage(Sprite sprite, string name)
        {
            btnBook.SetImage(sprite);
            if (string.IsNullOrEmpty(name))
            {
                name = "NoEquip";
            }
            if (txtBookName.text != name)
                txtBookName.text = name;
        }

        /// <summary>
        /// Loads the default slot sprite, shows the NoBook string, clears the mastery label
        /// whatever isExpert is passed, and tells listeners there is no book.
        /// </summary>
        private void BookIni(bool isExpert = false)
        {
            Sprite sprite = Game.Resource.Load<Sprite>("UI/Sprite/SkillTree/Btn_skill_01.png");
            string name = StringTable["NoBook"];
            SetBookImage(sprite, name);
            isExpert = false;
            SetExpertText(isExpert);
            OnBookChangeed?.Invoke(null);
        }

        /// <summary>
        /// Maps the slider step to a label, a subtitle alignment and the shared rate. Step 0 gives
        /// the low label, lower alignment and a rate of (0 + 1) * 0.25 = 0.25; step 1 gives 0.5 and
        /// step 2 gives 0.75.
        /// </summary>
        private void OnDistributeValueChanged(float value)
        {
            //價值判斷
            string valueText = string.Empty;
            TextAnchor anchorPos = TextAnchor.MiddleCenter;
            // The float is matched against exactly 0, 1 and 2. Any other value leaves the label
            // empty and centered but still writes a rate.
            switch (value)
            {
                case 0:
                    valueText = StringTable["UIGraphicsSettingVegetationPackageLow"];
                    anchorPos = TextAnchor.LowerCenter;
                    break;
                case 1:
                    valueText = StringTable["UIGraphicsSettingVegetationPackageMid"];
                    anchorPos = TextAnchor.MiddleCenter;
                    break;
                case 2:
                    valueText = StringTable["UIGraphicsSettingVegetationPackageHigh"];
                    anchorPos = TextAnchor.UpperCenter;
                    break;
            }

            sliderDistribute.SetSubTitle(valueText);
            sliderDistribute.SubTitle.alignment = anchorPos;
            float newValue = ((value + 1) * 0.25f);
            Game.PlayData.SkillExpDistributionRate = newValue;
        }

        /// <summary>
        /// Only toggles the tip image; the transform passed on select is not used.
        /// </summary>
        private void ShowDistributeTip(RectTransform trnasform, bool active)
        {
            imgDistribute.gameObject.SetActive(active);
        }

        

        /// <summary>
        /// A book counts as mastered when the character has clicked as many nodes in that tree as
        /// the tree has. For a tree of 6 nodes, 6 clicked nodes return true and 5 return false. The
        /// character's SkillTree must hold an entry for the tree's Id.
        /// </summary>
        private bool IsSkillBookExpert(SkillTreeItem skillTreeItem)
        {
            int countAll = skillTreeItem.GetNodes().Count();
            int count = Model.SkillTree[skillTreeItem.Id].ClickedNodes.Count;
            return countAll == count;
        }

        /// <summary>
        /// Both slot setters pass the icon and label to the button and tint its yin-yang mark.
        /// Callers pass a clear color when there is no skill.
        /// </summary>
        public void SetNeigong(Sprite icon, string text,Color yinAndYangColor)
        {
            btnNeigongSkill.SetImage(icon, text);
            btnNeigongSkill.SetYinAndYang(yinAndYangColor);
        }

        public void SetCounterSkill(Sprite icon, string text, Color yinAndYangColor)
        {
            btnCounterSkill.SetImage(icon, text);
            btnCounterSkill.SetYinAndYang(yinAndYangColor);
        }
    }
}
