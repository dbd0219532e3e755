/*
 * Base list view for learned skills: a looping vertical scroll whose cell updates, clicks, drags
 * and selection are handled by a WgLearnedSkillController. Assigning Controller moves all these
 * handlers from the old controller to the new one. The controller drives redraws through
 * UpdateView and RefreshNavigation.
 */
using System;
using UnityEngine;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// 可成為內功、反擊技、技能、傳承技能的 block
    /// </summary>
    public class WgLearnedSkill : UIBlock, IView<Character>
    {
        [SerializeField]
        protected UILoopVerticalScrollRect scroll = default;
        /// <summary>
        /// The scroll subscribes the delegate this field holds at the moment Controller is
        /// assigned, so a later assignment here does not reach the scroll.
        /// </summary>
        public Action OnCellCountChange;

        protected WgLearnedSkillController controller;

        public Controller<Character> Controller
        {
            get
            {
                return controller;
            }
            set
            {
                if (controller != null)
                {
                    controller.UpdateView -= UpdateView;
                    controller.RefreshNavigation -= RefreshNavigation;
                    scroll.OnUpdateCell -= controller.UpdateCell;
                    scroll.OnClickCell -= controller.ClickCell;
                    scroll.OnBeginDragCell -= controller.OnBeginDragItem;
                    scroll.OnDragCell -= controller.OnDragItem;
                    scroll.OnEndDragCell -= controller.OnEndDragItem;
                    scroll.OnCellCountChange -= OnCellCountChange;
                    scroll.OnSelectCell -= controller.SelectCell;
                    scroll.OnDeselectCell -= controller.DeselectCell;
                }

                // A controller of any other type becomes null here and leaves the scroll unwired.
                controller = value as WgLearnedSkillController;

                if (controller != null)
                {
                    controller.UpdateView += UpdateView;
                    controller.RefreshNavigation += RefreshNavigation;
                    scroll.OnUpdateCell += controller.UpdateCell;
                    scroll.OnClickCell += controller.ClickCell;
                    scroll.OnBeginDragCell += controller.OnBeginDragItem;
                    scroll.OnDragCell += controller.OnDragItem;
                    scroll.OnEndDragCell += controller.OnEndDragItem;
                    scroll.OnCellCountChange += OnCellCountChange;
                    scroll.OnSelectCell += controller.SelectCell;
                    scroll.OnDeselectCell += controller.DeselectCell;
                }
            }
        }

        /// <summary>
        /// The character argument is ignored; the controller redraws from its own model.
        /// </summary>
        public void UpdateView(Character model)
        {
            controller.UpdateModelView();
        }

        /// <summary>
        /// Sets the number of cells and redraws the visible ones. Subclasses adjust the layout
        /// before calling this.
        /// </summary>
        public virtual void UpdateView(int count)
        {
            scroll.totalCount = count;
            scroll.RefreshCells();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            controller?.RemoveView(this);
        }

        public void RefreshNavigation()
        {
            InputSelectable?.ResetInputNavations();
        }

        public void ResetScroll()
        {
            scroll.RefillCells();
        }

        /// <summary>
        /// Empty hook for subclasses that react to a clicked item.
        /// </summary>
        protected virtual void NodeClicked(Item item)
        {
        }
    }
}
