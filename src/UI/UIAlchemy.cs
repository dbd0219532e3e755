using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// Alchemy, a tab of the main menu: SmeltController's formulas in a list. Confirming one shows
    /// its material slots and the hint of what they take; a slot confirmed takes the first fitting
    /// material of the bag, cancelled gives it back, and selected shows its tip. Auto fill fills
    /// every empty slot; Smelt makes the product once every slot is filled. Closing gives back
    /// what the slots still hold.
    /// </summary>
    public class UIAlchemy : UIForm
    {
        /// <summary>The material slots of the view; a formula shows as many as it takes.</summary>
        public const int MaterialSlots = 10;

        [SerializeField]
        private UILoopScrollRect formulas;

        [SerializeField]
        private GameObject materialPage;

        [SerializeField]
        private Text materialTitle;

        [SerializeField]
        private Text materialHint;

        [SerializeField]
        private List<WgImageButton> materials = new List<WgImageButton>();

        [SerializeField]
        private WgButton autoFill;

        [SerializeField]
        private WgButton smelt;

        [SerializeField]
        private WgInventoryTip tip;

        private SmeltController controller;

        private bool chosen;

        protected override void Start()
        {
            base.Start();
            controller = new SmeltController(Game.Data, Game.PlayData.PlayerInventory)
            {
                ResetScroll = () => formulas.CurrentIndex = 0,
                OnUpdateView = count =>
                {
                    formulas.totalCount = count;
                    formulas.RefillCells();
                },
                SetMaterialIcon = (i, sprite) => materials[i].SetImage(sprite),
                ShowMaterialCell = (i, show) => materials[i].gameObject.SetActive(show),
                ShowMaterialPage = show => materialPage.SetActive(show),
                OpenInventory = FillSlot,
                ShowMaterialTip = ShowTip,
                SetMaterialHint = (title, hint) =>
                {
                    materialTitle.text = title;
                    materialHint.text = hint;
                },
            };
            formulas.OnUpdateCell = controller.UpdateCell;
            formulas.OnClickCell = ChooseFormula;
            for (int i = 0; i < materials.Count; i++)
            {
                int index = i;
                var slot = materials[i];
                slot.Confrim.DownEvent.AddListener(() => controller.OnMaterialClick(index));
                slot.Cancel.DownEvent.AddListener(() => controller.OnMaterialCancel(index));
                slot.SelectEvent.AddListener(() => controller.OnMaterialSelect(index, slot.transform as RectTransform));
                slot.DeselectEvent.AddListener(() => tip.Hide());
            }
            autoFill.Confrim.DownEvent.AddListener(() => controller.AutoFill());
            smelt.Confrim.DownEvent.AddListener(Smelt);
            materialPage.SetActive(false);
            controller.UpdateView();
        }

        public override void Close()
        {
            if (chosen && !IsClosed)
            {
                controller.ReturnAllMaterials();
            }
            base.Close();
        }

        private void ChooseFormula(int index)
        {
            controller.OnCellClicked(index);
            chosen = true;
            formulas.RefreshCells();
        }

        /// <summary>The first material of the bag that the formula takes goes into the slot.</summary>
        private void FillSlot(int index, SmeltFormulaItem item)
        {
            var material = Game.PlayData.PlayerInventory.FindAll(e => e?.Item != null && e.Count > 0
                && (item.AssignedMaterials.HasData()
                    ? item.AssignedMaterials.Exists(m => m.Id == e.ItemId)
                    : e.Item.Type == item.Type && e.Level == item.MaterialLevel)).FirstOrDefault();
            if (material != null)
            {
                controller.SetMaterial(index, material);
            }
        }

        private void ShowTip(object[] args)
        {
            var itemEx = args[1] as InventoryEx;
            if (itemEx == null)
            {
                tip.Hide();
                return;
            }
            tip.ShowTip(args[0] as RectTransform, itemEx);
        }

        private void Smelt()
        {
            if (!chosen || !controller.CheckMaterials())
            {
                return;
            }
            controller.SmeltFinish();
        }
    }
}
