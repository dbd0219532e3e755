/*
 * Draws a skill tree as node and edge widgets and sends button presses back to a
 * WgSkillTreeController. Assigning Controller subscribes the view's handlers to the controller's
 * events. The controller then drives the view: CreateNode and CreateEdge carry positional object
 * arrays that become widgets stored by id in WgNodes and WgEdges, and ClearNode wipes both. Node,
 * confirm, use-neigong and transfer inputs call straight back into the controller. NodeClicked
 * records the clicked node's transform, which ShowLearnedEffect reads, so a node must be clicked
 * before the learned effect plays.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Fenratro.GameInput;

namespace Fenratro.UI.Skill
{
    public class UISkillTree : WgTree
    {
        private WgSkillTreeController controller;

        [SerializeField]
        private GameObject passiveNodePrefab;

        [SerializeField]
        private GameObject propertyAddNodePrefab;

        [SerializeField]
        private Text txtTitle;

        [SerializeField]
        [DisplayName("強化效果組件")]
        private WgSkillBoostEffect boostEffect = default;

        [SerializeField]
        private WgButton confirm;

        [SerializeField]
        private Image confirmSelectImage;

        [SerializeField]
        private Text confirmText;

        [SerializeField]
        private WgButton useNeigong;

        [SerializeField]
        private Image useNeigongSelectImage;

        [SerializeField]
        private Text useNeigongText;

        [SerializeField]
        private WgButton transferSkillExp;

        [SerializeField]
        private Text transferSkillExpText;

        [SerializeField]
        private Image learnedEffectImage;

        [SerializeField]
        private float learnedEffectTime;

        [SerializeField]
        private float learnedEffectEndSize;

        private Transform _currentClickedNode;

        public override Controller<Character> Controller {
            get => controller;
            // The setter detaches every handler from the previous controller before attaching to
            // the new one, so reassigning, even the same instance, never leaves a handler
            // subscribed twice. A value that is not a WgSkillTreeController makes the cast yield
            // null, leaving the view with no controller and no subscriptions.
            set {
                if (controller != null)
                {
                    controller.CreateNode -= CreateWgNode;
                    controller.CreateEdge -= CreateWgEdge;
                    controller.ClearNode -= ClearAll;
                    controller.NodeClicked -= NodeClicked;
                    controller.UpdateCurrentExp -= UpdatePoint;
                    controller.EdgeChangeOpen -= WgEdgeChange;
                    controller.UpdateTitle -= UpdateTitle;
                    controller.ShowConfirmButton -= ShowConfirmButton;
                    controller.ShowUseNeigongButton -= ShowUseNeigongButton;
                    controller.SetUseNiegongButtonState -= SetUseNiegongButtonState;
                    controller.ShowLearnedEffect -= ShowLearnedEffect;
                    controller.PlayAffectedEffect -= PlayAffectedEffect;
                }

                controller = value as WgSkillTreeController;

                if (controller != null)
                {
                    controller.CreateNode += CreateWgNode;
                    controller.CreateEdge += CreateWgEdge;
                    controller.ClearNode += ClearAll;
                    controller.NodeClicked += NodeClicked;
                    controller.UpdateCurrentExp += UpdatePoint;
                    controller.EdgeChangeOpen += WgEdgeChange;
                    controller.UpdateTitle += UpdateTitle;
                    controller.ShowConfirmButton += ShowConfirmButton;
                    controller.ShowUseNeigongButton += ShowUseNeigongButton;
                    controller.SetUseNiegongButtonState += SetUseNiegongButtonState;
                    controller.ShowLearnedEffect += ShowLearnedEffect;
                    controller.PlayAffectedEffect += PlayAffectedEffect;
                }
            }
        }

        /// <summary>
        /// Button labels come from the string table at startup; a missing UISkillUseNeigongButton
        /// entry gives a null label through the ?. operator. Confirm and use-neigong act on their
        /// Confrim.UpEvent and toggle their highlight image on select and deselect.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            string useNeigongText = Game.Data.Get<StringTableItem>("UISkillUseNeigongButton")?.StringValue;
            SetUseNeigongButtonText(useNeigongText);
            useNeigong.Confrim.UpEvent.AddListener(UseNeigongButtonClick);
            useNeigong.SelectEvent.AddListener(() => UseNeigongButtonSelected(true));
            useNeigong.DeselectEvent.AddListener(() => UseNeigongButtonSelected(false));
            confirm.Confrim.UpEvent.AddListener(ConfirmClick);
            confirm.SelectEvent.AddListener(() => ConfirmButtonSelected(true));
            confirm.DeselectEvent.AddListener(() => ConfirmButtonSelected(false));
            string transferSkillExpStr = Game.Data.GetString("UISkillTransfer");
            transferSkillExpText.text = transferSkillExpStr;
            // Unlike the other two buttons, transfer listens on DownEvent.
            transferSkillExp.Confrim.DownEvent.AddListener(TransferExp);
        }

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// controller is used without a null check, so a WgSkillTreeController must have been
        /// assigned before the view is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            controller.Remove();
            controller.RemoveView(this);
        }

        /// <summary>
        /// Destroys every node and edge widget and empties both dictionaries. The clearing matters
        /// because CreateWgNode and CreateWgEdge skip any id already present, so stale entries
        /// would block the tree from being rebuilt.
        /// </summary>
        private void ClearAll()
        {
            foreach (KeyValuePair<string, WgTreeNode> node in WgNodes)
            {
                node.Value.gameObject.DestoryImmediate();
            }
            WgNodes.Clear();
            foreach (KeyValuePair<string, WgTreeEdge> node in WgEdges)
            {
                node.Value.gameObject.DestoryImmediate();
            }
            WgEdges.Clear();
        }

        private void UpdateTitle(string name)
        {
            txtTitle.text = name;
        }

        /// <summary>
        /// Expects obj as: [0] SkillNode, [1] icon Sprite, [2] string[] descriptions, [3]
        /// eSkillNodeType, [4] SkillNodeType choosing the prefab, [5] optional start-node flag.
        /// Nothing is created if slot 0 is not a SkillNode, the id is already in WgNodes, or slot 4
        /// is not a SkillNodeType.
        /// </summary>
        private void CreateWgNode(object[] obj)
        {
            if (obj[0] is SkillNode node)
            {
                if (WgNodes.ContainsKey(node.Id)) return;
                if (!(obj[4] is SkillNodeType nodeType)) return;

                WgSkillNode wgNode = null;
                switch (nodeType)
                {
                    case SkillNodeType.Active:
                        {
                            wgNode = CreateUIWidget<WgSkillNode>(nodeLayer, wgNodePrefab, node.Id, node.Postion);
                            break;
                        }
                    case SkillNodeType.Passive:
                        {
                            wgNode = CreateUIWidget<WgSkillNode>(nodeLayer, passiveNodePrefab, node.Id, node.Postion);
                            break;
                        }
                    case SkillNodeType.PropertyAdd:
                        {
                            wgNode = CreateUIWidget<WgSkillNode>(nodeLayer, propertyAddNodePrefab, node.Id, node.Postion);
                            break;
                        }
                    // Operative nodes reuse the passive prefab.
                    case SkillNodeType.Operative:
                        {
                            wgNode = CreateUIWidget<WgSkillNode>(nodeLayer, passiveNodePrefab, node.Id, node.Postion);
                            break;
                        }
                }
                // A SkillNodeType with no case above leaves wgNode null, so nothing is registered.
                if (wgNode == null) return;
                WgNodes.Add(node.Id, wgNode);
                string[] des = obj[2] as string[];
                // Without an eSkillNodeType in slot 3 the widget is still stored in WgNodes, but
                // it gets no Ini call, select colour or input listeners.
                if (obj[3] is Data.Graph.eSkillNodeType eType)
                {
                    // Only the first description string is read, so slot 2 must hold at least one
                    // entry.
                    wgNode.Ini(obj[1] as Sprite, node.Item.Name, des[0], eType, node.Item.YinYangColor);
                    wgNode.SetSelectImageColor(eType);

                    if (obj[5] is bool isStart)
                    {
                        wgNode.SetAsStartNode(isStart);
                    }
                    // The lambdas capture this node and widget. A press reports the node to
                    // controller.NodeClick, and selection passes the widget's RectTransform and
                    // eType to OnSelectNode.
                    wgNode.Confrim.DownEvent.AddListener(() => controller.NodeClick(node));
                    wgNode.SelectEvent.AddListener(() => controller.OnSelectNode(wgNode.GetComponent<RectTransform>(), node, eType));
                    wgNode.DeselectEvent.AddListener(controller.OnDeselectNode);
                    InputSelectable.SetInputButton(wgNode);
                }
            }
        }

        /// <summary>
        /// Expects obj as: [0] string key, [1] and [2] Vector3 endpoints, [3] open flag, [4] arrow
        /// flag, and ignores a key already present. The widget starts at the origin and is placed
        /// by Calculate only when both endpoints are given.
        /// </summary>
        private void CreateWgEdge(object[] obj)
        {
            if (obj[0] is string key)
            {
                if (WgEdges.ContainsKey(key)) return;

                WgSkillEdge wgEdge = CreateUIWidget<WgSkillEdge>(edgeLayer, wgEdgePrefab, key,
                    Vector3.zero);
                WgEdges.Add(key, wgEdge);
                // Every edge gets the same nodeSize, a quarter of the property-add prefab's width,
                // whatever its endpoints are; a width of 80 gives 20.
                wgEdge.nodeSize = propertyAddNodePrefab.GetComponent<RectTransform>().sizeDelta.x * 0.25f;
                if (obj[1] is Vector3 itempSelf)
                {
                    if (obj[2] is Vector3 itempTar)
                    {
                        wgEdge.Calculate(itempSelf, itempTar);
                    }
                }
                if (obj[3] is bool isOpen)
                {
                    wgEdge.ChangeOpen(isOpen);
                }
                if (obj[4] is bool isShowArrow)
                {
                    wgEdge.ShowArrow(isShowArrow);
                }
            }
        }

        /// <summary>
        /// Unknown ids are ignored. For a known id the widget's image and select colour switch to
        /// e, and its transform is kept for ShowLearnedEffect.
        /// </summary>
        private void NodeClicked(string id, Fenratro.Data.Graph.eSkillNodeType e)
        {
            if (WgNodes.ContainsKey(id))
            {
                WgNodes[id].ChangeImage(e);
                _currentClickedNode = WgNodes[id].transform;
                WgNodes[id].SetSelectImageColor(e);
            }
        }

        public void SetData(Character data, SkillTreeItem item)
        {
            controller.SetData(data, item);
        }

        public void ChangeTree(SkillTreeItem item)
        {
            controller.ChangeTree(item);
        }

        #region Event

        /// <summary>
        /// Each call adds another anonymous handler that passes the int on as a float. RemoveEvent
        /// clears only OnSkillPointChanged, so these handlers stay attached.
        /// </summary>
        public void CurrentExpEvent(Action<float> action)
        {
            controller.UpdateCurrentExp += (int value) => action?.Invoke(value);
        }

        public void AddEvent(Action<int> action)
        { 
            controller.OnSkillPointChanged += action;
        }

        /// <summary>
        /// Assigning null drops every OnSkillPointChanged subscriber at once, including any not
        /// added through AddEvent.
        /// </summary>
        public void RemoveEvent()
        {
            if (controller != null)
            {
                controller.OnSkillPointChanged = null;
            }
        }

        /// <summary>
        /// Plays a boost effect on each affected node that has a widget. Nothing plays when the
        /// source id has no widget, and list items without widgets are skipped.
        /// </summary>
        private void PlayAffectedEffect(string id, List<SkillNodeItem> list)
        {
            if (!WgNodes.ContainsKey(id)) return;

            foreach (SkillNodeItem item in list)
            {
                if (WgNodes.ContainsKey(item.Id))
                {
                    WgTreeNode node = WgNodes[item.Id];

                    Vector3 currentPosition = node.transform.position;

                    // An unassigned boostEffect ends the whole method, not just this item.
                    if (boostEffect == null) return;
                    // The effect is parented to the node widget and then moved to the node's world
                    // position.
                    WgSkillBoostEffect effect = Instantiate(boostEffect, node.transform, false);
                    effect.SetPosition(currentPosition);
                    effect.Play();
                }
            }
        }

        private void SetConfirmText(string text)
        {
            confirmText.text = text;
        }

        private void ConfirmButtonSelected(bool isSelected)
        {
            confirmSelectImage.gameObject.SetActive(isSelected);
        }

        private void ConfirmClick()
        {
            controller.ConfirmClick();
        }

        /// <summary>
        /// A newly shown button is handed to InputSelectable.SetInputButton; hiding it makes no
        /// input call here.
        /// </summary>
        private void ShowConfirmButton(bool enabled)
        {
            confirm.gameObject.SetActive(enabled);
            if (enabled) InputSelectable.SetInputButton(confirm.gameObject);
        }

        private void SetUseNeigongButtonText(string text)
        {
            useNeigongText.text = text;
        }

        private void UseNeigongButtonSelected(bool isSelected)
        {
            useNeigongSelectImage.gameObject.SetActive(isSelected);
        }
        private void UseNeigongButtonClick()
        {
            controller.UseNeigongClick();
        }

        /// <summary>
        /// Same pattern as ShowConfirmButton, for the use-neigong button.
        /// </summary>
        private void ShowUseNeigongButton(bool enabled)
        {
            useNeigong.gameObject.SetActive(enabled);
            if (enabled) InputSelectable.SetInputButton(useNeigong.gameObject);
        }

        /// <summary>
        /// When isNotCurrentNeigong is false, the button shows the UISkillTreeNodeState2 label and
        /// is disabled whatever canLearn says. Otherwise it shows the UISkillUseNeigongButton label
        /// and is interactable only if canLearn. For example, (true, false) gives the normal label
        /// on a grey, non-interactable button.
        /// </summary>
        private void SetUseNiegongButtonState(bool isNotCurrentNeigong, bool canLearn)
        {
            bool state = true;
            string text = string.Empty;
            if (!isNotCurrentNeigong)
            {
                text = Game.Data.Get<StringTableItem>("UISkillTreeNodeState2")?.StringValue;
                state = false;
            }
            else
            {
                text = Game.Data.Get<StringTableItem>("UISkillUseNeigongButton")?.StringValue;
                state = canLearn;
            }

            useNeigong.Interactable = state;
            useNeigong.GetComponent<InputNavigation>().enabled = state;
            useNeigongText.text = text;
            useNeigongText.color = state ? Color.white : Color.gray;

            // ResetInputNavations runs after InputNavigation has been switched, so it sees the
            // button's new enabled state.
            InputSelectable.ResetInputNavations();
        }

        private void TransferExp()
        {
            controller.TransferExp();
        }
        /// <summary>
        /// Moves the effect image onto the node last recorded by NodeClicked and scales it to
        /// learnedEffectEndSize over learnedEffectTime seconds; _currentClickedNode must already be
        /// set.
        /// </summary>
        private void ShowLearnedEffect()
        {
            learnedEffectImage.transform.position = _currentClickedNode.position;
            Tweener tweening = learnedEffectImage.transform.DOScale(learnedEffectEndSize, learnedEffectTime).OnComplete(() => {
                // On completion the image is hidden and its position and scale are reset, so the
                // next run starts again from scale 1.
                learnedEffectImage.gameObject.SetActive(false);
                learnedEffectImage.transform.position = new Vector3(5000, 5000, 0);
                learnedEffectImage.transform.localScale = new Vector3(1, 1, 1);
            });
            learnedEffectImage.gameObject.SetActive(true);
            tweening.Play();
        }
        #endregion

        private enum UISkillTreeType
        {
            None,
            Select
        }
    }
}
