/*
 * Shows interaction prompts beside the entity the player is pointing at, and runs the matching
 * action when it is used. Initialize caches a label and sprite for each MouseClickType, plus the
 * keyboard and joystick key mappings. Show(entity) then stores the entity, makes the form visible
 * and builds prompt nodes from the entity's NPC or event cube data through SetTarget. While an
 * entity is held, Update keeps the form at the entity's screen position; Hide clears it.
 * ExecuteAction is separate from the display: it picks a flow graph for the entity and evaluates
 * it with the entity bound to "Entity".
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Artemis;

using Ninject;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Resource;
using Fenratro.Controller;
using Fenratro.Flow;
using Fenratro.Utility;
using EnumsNET;

namespace Fenratro.UI
{
    /// <summary>
    /// 指向的實體透明圖
    /// </summary>
    public class UITargetEntity : UIForm, IInitializable
    {
        #region View
        [SerializeField]
        private Text entityNameText;
        #endregion

        #region Utility
        [SerializeField]
        private WgTargetEntityNode nodePrefab;
        [SerializeField]
        private Transform nodeParent;
        [SerializeField]
        private Sprite stealSprite;
        [SerializeField]
        private Sprite ambushSprite;
        /// <summary>
        /// Prompt nodes in display order: the primary click prompt at index 0, then steal and
        /// ambush when present. SetTween lays them out by count.
        /// </summary>
        private List<WgTargetEntityNode> nodeList = new List<WgTargetEntityNode>();
        /// <summary>
        /// Reference point for the node layout; every SlideTo target is an offset from it.
        /// </summary>
        private Vector3 centerPosition = Vector3.zero;

        private List<InputEventArgs> keyboardMapping;
        private List<InputEventArgs> joystickMapping;

        /// <summary>
        /// Shared graph for ordinary NPC talk, used by ExecuteAction when the NPC is not solely a
        /// 獵物 or 家畜.
        /// </summary>
        private BaseFlowGraph talkGraph = new BaseFlowGraph { Output = new TalkAction() };
        /// <summary>
        /// Label and sprite per MouseClickType, filled by Initialize and read by SetTarget for the
        /// primary prompt.
        /// </summary>
        private Dictionary<MouseClickType, (string name, Sprite sprite)> defaultResource =
            new Dictionary<MouseClickType, (string name, Sprite sprite)>(EnumComparer<MouseClickType>.Instance);
        private Entity entity;
        #endregion

        #region Injection
        [Inject]
        public IDataProvider Data { internal get; set; }
        [Inject]
        public IResourceProvider Resource { internal get; set; }
        [Inject]
        public InputManager Input { internal get; set; }
        [Inject]
        public IAudioManager Audio { internal get; set; }
        #endregion

        /// <summary>
        /// Keys are built from each enum value as two digits: a value of 3 gives "Interactive03"
        /// for the label and Img_point_03.png for the sprite. Dictionary.Add throws on a repeated
        /// key, so this must run only once.
        /// </summary>
        public void Initialize()
        {
            var v = EnumCacheFor<MouseClickType>.Members;
            for (int i = 0; i < v.Count; i++)
            {
                var index = ((int)v[i].value).ToString("00");
                var name = Data.Get<StringTableItem>($"Interactive{ index }")?.StringValue;
                Sprite sprite = Resource.Load<Sprite>($"UI/Sprite/Point/Img_point_{ index }.png");
                defaultResource.Add(v[i].value,(name, sprite));
            }

            // Cached for GetKeyCodeName, so SetTarget needs Initialize to have run first.
            keyboardMapping = Input.GetMapping<KeyboardControl>();
            joystickMapping = Input.GetMapping<JoystickControl>();
        }

        /// <summary>
        /// Shows only while an entity is held; otherwise Hide also clears the reference.
        /// </summary>
        public override void Show()
        {
            if (entity != null)
            {
                base.Show();
                return;
            }

            Hide();
        }

        /// <summary>
        /// The entity is set before Show, which would otherwise hide the form. SetTarget runs
        /// afterwards so the nodes are built for the new entity.
        /// </summary>
        public void Show(Entity entity)
        {
            this.entity = entity;
            Show();
            SetTarget(entity);
        }

        public override void Hide()
        {
            entity = null;
            base.Hide();
        }

        /// <summary>
        /// Follows the entity every frame while one is held; Hide sets it to null, which stops
        /// this.
        /// </summary>
        private void Update()
        {
            if (entity != null)
            {
                SetPosition();
            }
        }

        /// <summary>
        /// Works from the entity passed in, not from the one held for display. At most one graph is
        /// picked, and it is evaluated once.
        /// </summary>
        public void ExecuteAction(Entity entity)
        {
            var position = entity.GetComponent<PositionComponent>();

            var target = entity.GetBaseComponent<ObjectComponent>();

            BaseFlowGraph node = null;

            switch (target)
            {
                case NpcObjectComponent npcTarget: // npc
                    {
                        var npc = npcTarget.Npc;
                        // A dead NPC or one with no TalkItem leaves node null, so nothing runs.
                        if (npc.CurrentStatus == NpcStatus.Dead ||
                            npc.TalkItem == null)
                        {
                            break;
                        }
                        // 狩獵／家畜 點了是殺掉
                        if (npc.Area != null && npc.Area.Count == 1)
                        {
                            // An NPC whose only Area is 獵物 or 家畜 runs its own TalkItem.Action. Any
                            // other NPC, including one with several areas, gets talkGraph.
                            if (npc.Area[0] == Area.獵物 || npc.Area[0] == Area.家畜)
                            {
                                node = npc.TalkItem.Action;
                                break;
                            }
                        }
                        node = talkGraph;
                    }
                    break;

                case EventCubeObjectComponent eventTarget: // event cube
                    {
                        //點擊會切換存在的狀態
                        var eventCube = eventTarget.EventCube;
                        if (eventCube.ClickType != MouseClickType.None)
                        {
                            // A click on a cube with no click type does nothing; otherwise the
                            // player first turns toward the cube's position.
                            Game.PlayerFSM.FaceTo(position.Position);
                            switch (eventCube.ClickType)
                            {
                                //搜刮／攀爬／坐下
                                case MouseClickType.Over:
                                case MouseClickType.Climb:
                                case MouseClickType.Sitdown:
                                case MouseClickType.Touch:
                                    {
                                        // 播音效
                                        var soundName = Enums.GetName(eventCube.ClickType);
                                        // The sound effect is looked up by the enum member's name,
                                        // so MouseClickType.Climb plays "Climb".
                                        Audio.PlaySoundEffect(soundName);
                                    }
                                    break;
                            }

                            if (eventCube.Event != null)
                            {
                                eventTarget.CheckRepeat();
                                node = eventCube.Event;
                            }
                        }
                    }
                    break;

                default:
                    break;
            }

            if (node != null)
            {
                // The graph reads its target through the "Entity" variable, so the variable is set
                // before GetValue evaluates it.
                node.SetVariable("Entity", entity);
                node.GetValue();
            }
        }

        private void SetTarget(Entity entity)
        {
            // Nodes from the previous target are destroyed first. If the new entity has no
            // ObjectComponent, the method returns with no nodes, leaving the name text and
            // position as they were.
            if (nodeList.HasData())
            {
                nodeList.ForEach(n =>
                {
                    Destroy(n.gameObject);
                });
                nodeList.Clear();
            }

            // Each node shows the bound key's display name, a label and a sprite.
            WgTargetEntityNode CreateNode(Fenratro.Controller.Key key, string name, Sprite sprite)
            {
                var node = Instantiate(nodePrefab, nodeParent, false);
                node.SetNode(GetKeyCodeName(key), name, sprite);
                return node;
            }

            var baseComponent = entity.GetBaseComponent<ObjectComponent>();
            var clickType = MouseClickType.None;

            if (baseComponent == null)
            {
                return;
            }

            switch (baseComponent)
            {
                case NpcObjectComponent npcTarget: //natural or npc
                    {
                        // Primary prompt for a living NPC with a TalkItem: Poaching for 獵物,
                        // Livestock for 家畜, Poaching for a 野獸 with Gender 無, otherwise NpcTalk.
                        var npc = npcTarget.Npc;
                        // 條件(默認都可以點擊）
                        if (npc.CurrentStatus != NpcStatus.Dead &&
                            npc.TalkItem != null)
                        {
                            // 是否為狩獵／家畜
                            if (npc.Area.HasData() && npc.Area.Count == 1 &&
                                (npc.Area[0] == Area.獵物 || npc.Area[0] == Area.家畜))
                            {
                                clickType = npc.Area[0] == Area.獵物 ? MouseClickType.Poaching : MouseClickType.Livestock;
                            }
                            else
                            {
                                // 野獸可攻擊
                                clickType = (npc.Area.HasData() && npc.Area[0] == Area.野獸 && npc.Gender == Gender.無) ? MouseClickType.Poaching : MouseClickType.NpcTalk;
                            }
                        }
                        // 可搜刮
                        var cd = entity.GetComponent<CharacterData>();
                        // Steal needs CharacterData, a living NPC not listed in
                        // GameConfig.InvulnerableNpcId, and a CreatureType outside the inclusive
                        // range Jialuo to Monto.
                        if (cd != null)
                        {
                            if (npc.CurrentStatus != NpcStatus.Dead && !GameConfig.InvulnerableNpcId.Contains(npc.Id))
                            {
                                if ((CreatureType)cd.CreatureType < CreatureType.Jialuo || (CreatureType)cd.CreatureType > CreatureType.Monto)
                                {
                                    var node = CreateNode(Fenratro.Controller.Key.Steal, GetKeyName(Fenratro.Controller.Key.Steal), stealSprite);
                                    nodeList.Add(node);
                                    // Ambush follows steal only from Hard difficulty up, and only
                                    // when the NPC's f_TodayDontAmbush flag exists and equals 0; a
                                    // missing flag gives no ambush prompt.
                                    if ((Difficult)Game.PlayData.Difficulty >= Difficult.Hard && npc.Flag.ContainsKey("f_TodayDontAmbush") && npc.Flag["f_TodayDontAmbush"] == 0)
                                    {
                                        //伏擊
                                        node = CreateNode(Fenratro.Controller.Key.Ambush, GetKeyName(Fenratro.Controller.Key.Ambush), ambushSprite);
                                        nodeList.Add(node);
                                    }
                                }
                            }
                        }
                        entityNameText.text = npc.Name;
                    }
                    break;

                case EventCubeObjectComponent eventTarget: // event cube
                    {
                        var cube = eventTarget.EventCube;
                        // An event cube gets a primary prompt only in MouseEventBox mode with a
                        // click type set; its name is shown either way.
                        if (cube.EventMode == EventCubeMode.MouseEventBox && cube.ClickType != MouseClickType.None)
                        {
                            clickType = cube.ClickType;
                        }

                        entityNameText.text = cube.Name;
                    }
                    break;

                default:
                    break;

            }

            // Inserted at index 0 so the primary prompt leads the list. An NpcTalk NPC that can be
            // robbed and ambushed ends up as [NpcTalk, Steal, Ambush] and gets the three-node
            // layout.
            if (clickType != MouseClickType.None)
            {
                var node = CreateNode(Fenratro.Controller.Key.Confrim, defaultResource[clickType].name, defaultResource[clickType].sprite);
                nodeList.Insert(0, node);
            }

            // Position is set before the slides start, so the form already sits at the entity when
            // the nodes move out.
            SetPosition();
            SetTween();
        }

        /// <summary>
        /// 設定位移動畫
        /// </summary>
        private void SetTween()
        {
            if (!nodeList.HasData())
            {
                return;
            }

            // Offsets from centerPosition by count. One node sits at the centre; two sit at x -60
            // and 60. Three put the first above at y 60 and the others at x -80 and 80; four or
            // more use an arc for the first four nodes.
            var count = nodeList.Count;
            if (count == 1)
            {
                nodeList[0].SlideTo(centerPosition);
            }
            else if (count == 2)
            {
                nodeList[0].SlideTo(centerPosition + new Vector3(-60f, 0, 0));
                nodeList[1].SlideTo(centerPosition + new Vector3(60f, 0, 0));
            }
            else if (count == 3)
            {
                nodeList[0].SlideTo(centerPosition + new Vector3(0f, 60f, 0));
                nodeList[1].SlideTo(centerPosition + new Vector3(-80f, 0, 0));
                nodeList[2].SlideTo(centerPosition + new Vector3(80f, 0, 0));
            }
            else
            {
                nodeList[0].SlideTo(centerPosition + new Vector3(-80f, 0, 0));
                nodeList[1].SlideTo(centerPosition + new Vector3(-30f, 50f, 0));
                nodeList[2].SlideTo(centerPosition + new Vector3(30f, 50f, 0));
                nodeList[3].SlideTo(centerPosition + new Vector3(80f, 0, 0));
            }
        }

        /// <summary>
        /// Passes the flag to every node, which switches between showing its key text and its key
        /// image.
        /// </summary>
        public void OnEntityClose(bool isClose)
        {
            if (!nodeList.HasData())
            {
                return;
            }

            for (int i = 0; i < nodeList.Count; i++)
            {
                nodeList[i].OnEntityClose(isClose);
            }
        }

        /// <summary>
        /// Looks up "KeyDesc_" plus the key's enum name, such as "KeyDesc_Steal", and falls back to
        /// the enum name when the table has no text.
        /// </summary>
        private string GetKeyName(Fenratro.Controller.Key key)
        {
            var keyName = Data.GetString($"KeyDesc_{ Enums.GetName(key) }");
            if (keyName.IsNullOrEmpty())
            {
                keyName = key.ToString();
            }

            return keyName;
        }

        private string GetKeyCodeName(Fenratro.Controller.Key key)
        {
            // The mapping list follows the current input device, so the same Key shows a joystick
            // button or a keyboard key. A key code named Space is looked up as "KeyName_Space" and
            // returned as is when there is no entry.
            var mapping = ((Input.CurrentInput is JoystickControl) ? joystickMapping : keyboardMapping).Find(k => k.Key == key);
            var mappingKey = Enums.GetName(mapping.KeyCode);
            var stringData = Data.Get<StringTableItem>($"KeyName_{ mappingKey }");
            return stringData != null ? stringData.StringValue : mappingKey;
        }

        /// <summary>
        /// 設置位置
        /// </summary>
        private void SetPosition()
        {
            PositionComponent position = entity.GetComponent<PositionComponent>();
            Vector3 entityPosition = Camera.main.WorldToScreenPoint(position.GetTopPoint());
            // A negative z from WorldToScreenPoint means the point is behind the camera, so the
            // form is made invisible and left where it was instead of being moved.
            if (entityPosition.z < 0f)
            {
                if (GetComponent<CanvasGroup>() != null)
                {
                    GetComponent<CanvasGroup>().alpha = 0f;
                }
            }
            else
            {
                // The screen point is assigned directly to transform.position; alpha is restored
                // in case an earlier frame hid the form.
                transform.position = entityPosition;
                if (GetComponent<CanvasGroup>() != null)
                {
                    GetComponent<CanvasGroup>().alpha = 1f;
                }
            }
        }
    }
}
