/*
 * Drives a quest map screen that pairs a pannable, zoomable map with four collapsible quest lists:
 * in-progress main, in-progress side, completed and failed. Awake builds the controllers and
 * index-aligned tab, parent and cell lists. Start must run LoadQuest before CreateIcons, because
 * icon creation reads the QuestController that LoadQuest builds. Input reaches the map only while
 * the form is in the MapBrowser state; the tab and cell callbacks move between states. Map icons
 * and quest cells are linked both ways by quest id: clicking an icon selects its cell, and
 * tracking a cell highlights its icons. The map also places a single user tag marker and asks for
 * confirmation before a teleport.
 */
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// 任務地圖瀏覽
    /// </summary>
    public class UIQuestMap : UIForm, INewHintView
    {
        /// <summary>
        /// Played once each time MarkQuestCell marks a quest as tracked.
        /// </summary>
        [SerializeField] private SoundEffect TrackQuestSound = new SoundEffect("TrackQuest");

        [DisplayName("是否顯示玩家")]
        [SerializeField] private bool playerVisible = false;

        [DisplayName("是否顯示地區")]
        [SerializeField] private bool areaVisible = false;

        [DisplayName("是否顯示任務")]
        [SerializeField] private bool questVisible = false;

        [DisplayName("是否顯示傳送點")]
        [SerializeField] private bool teleporterVisible = false;

        /// <summary>
        /// Holds the map view: it centers, zooms and pans, registers icons and raises the teleport
        /// request handled by ShowTransfer.
        /// </summary>
        [DisplayName("區塊：地圖")]
        [SerializeField] private WgMapBrowser wgMapBrowser = default;

        [DisplayName("Icon的父物件")]
        [SerializeField]private Transform iconsParent=default;

        [DisplayName("準心與Icon作用的有效距離(Viewport)")]
        [SerializeField] private float centerTriggerRadius = 0.05f;

        [DisplayName("玩家Icon Prefab")]
        [SerializeField] private WgMapIcon playerIconPrefab = default;

        [DisplayName("區域Icon Prefab")]
        [SerializeField] private WgMapIcon areaIconPrefab = default;

        [DisplayName("任務Icon Prefab")]
        [SerializeField] private WgMapIcon questIconPrefab = default;

        [DisplayName("傳送Icon prefab")]
        [SerializeField] private WgMapIcon transferIconPrefab = default;

        /// <summary>
        /// Instantiated at most once at a time and kept in currentTagIcon until CancelTagIcon
        /// destroys it.
        /// </summary>
        [DisplayName("標記Icon Prefab")]
        [SerializeField] private WgMapIcon taggedIconPrefab = default;

        [DisplayName("區塊：進行中主線任務")]
        [SerializeField] private WgQuestTab wgInprogressMain = default;
        [DisplayName("區塊：進行中支線任務")]
        [SerializeField] private WgQuestTab wgInprogressSide = default;
        [DisplayName("區塊：完成的任務")]
        [SerializeField] private WgQuestTab wgCompleted = default;
        [DisplayName("區塊：失敗的任務")]
        [SerializeField] private WgQuestTab wgFailed = default;

        [DisplayName("進行中主線任務的父物件")]
        [SerializeField] private Transform inprogressMainParent = default;
        [DisplayName("進行中支線任務的父物件")]
        [SerializeField] private Transform inprogressSideParent = default;
        [DisplayName("已完成任務的父物件")]
        [SerializeField] private Transform completedParent = default;
        [DisplayName("失敗的任務的父物件")]
        [SerializeField] private Transform failedParent = default;

        [DisplayName("任務提示視窗")]
        [SerializeField] private WgQuestTip questTip = default;

        [DisplayName("QuestCell Prefab")]
        [SerializeField] private WgQuestCell questCellPrefeb = default;

        [SerializeField] private Sprite iconDefaultSprite = default;
        /// <summary>
        /// Passed to MapController.SetIconSprite in Awake together with iconDefaultSprite to fill
        /// iconSprites.
        /// </summary>
        [SerializeField] private MappingIconSprite[] sprites = default;


        /// <summary>
        /// Looked up by icon type in CreateIcon and CreateCubeIcon, so every type that gets an icon
        /// needs an entry here, or the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<QuestMapIconType, Sprite> iconSprites = new Dictionary<QuestMapIconType, Sprite>();
        /// <summary>
        /// Groups the created icons by type so that DestroyCubeIcon can later find and remove every
        /// icon of one kind.
        /// </summary>
        private Dictionary<QuestMapIconType, List<IMapIcon>> TypeMappingIconObject = new Dictionary<QuestMapIconType, List<IMapIcon>>();

        /// <summary>
        /// Replaced with a new MapInfo on each CreateIcons call; the player icon reads its position
        /// from it.
        /// </summary>
        private IMapInfo mapInfo = default;

        private MapController mapController = default;
        private StringTableController stringTableController = default;
        private QuestController questController = default;
        /// <summary>
        /// Set in Awake, so it reads the screen height once when the component wakes. For
        /// example, a 720-pixel-high screen gives 0.667, and a 1080-pixel-high screen gives 1.
        /// </summary>
        private float screenRatio = 1f;

        [DisplayName("任務列表ScrollRect")]
        [SerializeField] private ScrollRect scrollRect = default;

        /// <summary>
        /// The single tag marker on the map, or null when no tag is shown; ShowTagIcon and
        /// CancelTagIcon toggle it.
        /// </summary>
        WgMapIcon currentTagIcon = null;

        /// <summary>
        /// Header-plus-cell total from OnListCountChanged; it sets the size of each scroll step.
        /// </summary>
        int listCount = 0;
        /// <summary>
        /// Amount NeedScroll adds to or subtracts from the normalized scroll position per call; it
        /// stays 0 until OnListCountChanged finds 19 or more rows.
        /// </summary>
        float scrollValue = 0;
        /// <summary>
        /// Screen-space y limits, scaled by screenRatio in Awake, beyond which NeedScroll scrolls
        /// the list.
        /// </summary>
        float maxHeight = 0;
        float minHeight = 0;

        /// <summary>
        /// Callback from OnViewExit, run once in OnDestroy.
        /// </summary>
        private Action clearNewHint = default;

        /// <summary>
        /// These three lists are index-aligned: 0 in-progress main, 1 in-progress side, 2
        /// completed, 3 failed. AddCell, OnTabClick and ExpandTabAndClickQuestCell rely on that
        /// order.
        /// </summary>
        private List<WgQuestTab> QuestTabList = default;
        private List<Transform> QuestParentList = default;
        private List<List<WgQuestCell>> QuestCellsList = default;
        private List<WgQuestCell> inprogressMainCells = new List<WgQuestCell>();
        private List<WgQuestCell> inprogressSideCells = new List<WgQuestCell>();
        private List<WgQuestCell> completedCells = new List<WgQuestCell>();
        private List<WgQuestCell> failedCells = new List<WgQuestCell>();

        protected override void Awake()
        {
            base.Awake();
            mapController = new MapController();
            stringTableController = new StringTableController();
            screenRatio = Screen.height / 1080f;
            // On a 1080-pixel screen the limits are 950 and 120; on a 720-pixel screen they become
            // about 633 and 80.
            maxHeight = 950 * screenRatio;
            minHeight = 120 * screenRatio;
            mapController.SetIconSprite(iconDefaultSprite, sprites, this.iconSprites);

            // The order here fixes the meaning of the index that QuestController passes to AddCell
            // and that OnTabClick receives.
            QuestTabList = new List<WgQuestTab>() { wgInprogressMain, wgInprogressSide, wgCompleted, wgFailed };
            QuestParentList = new List<Transform>() { inprogressMainParent, inprogressSideParent, completedParent, failedParent };
            QuestCellsList = new List<List<WgQuestCell>>() { inprogressMainCells, inprogressSideCells, completedCells, failedCells };
        }

        /// <summary>
        /// The order of steps matters. LoadQuest creates questController and the list cells,
        /// CreateIcons then reads questController, and OnListCountChanged runs last so it counts
        /// cells that already exist.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            LoadQuest();
            CreateIcons();
            StartCoroutine(LoadTrackedQuestIconSprite());

            // Each tab and the map browser switch the form into their own state when their block
            // is entered.
            wgInprogressMain.EnterBlock += () => EnterInprogressMain();
            wgInprogressSide.EnterBlock += () => EnterInprogressSide();
            wgCompleted.EnterBlock += () => EnterCompleted();
            wgFailed.EnterBlock += () => EnterFailed();
            wgMapBrowser.EnterBlock += () => EnterMap();

            // Binds each form state to the selectable that gets input focus in that state.
            SetInput((int)ADStyleType.InProgressMain, wgInprogressMain.InputSelectable);
            SetInput((int)ADStyleType.InProgressSide, wgInprogressSide.InputSelectable);
            SetInput((int)ADStyleType.Completed, wgCompleted.InputSelectable);
            SetInput((int)ADStyleType.Failed, wgFailed.InputSelectable);
            SetInput((int)ADStyleType.MapBrowser, wgMapBrowser.InputSelectable);
            // The map browser is the initial state, with its view recentred.
            EnterMap();

            // Teleport requests from the map browser go through a confirmation dialog before
            // anything moves.
            wgMapBrowser.showTransferEvent = ShowTransfer;

            // Every tab gets the same click, scroll and string-table handlers; OnTabClick receives
            // the tab's index in QuestTabList.
            for (int i = 0; i < QuestTabList.Count; i++)
            {
                QuestTabList[i].onCkick = OnTabClick;
                QuestTabList[i].needScroll = NeedScroll;
                QuestTabList[i].getStringTable = stringTableController.GetValue;
            }

            questTip.getStringTable = stringTableController.GetValue;

            // Computed once here; scrollValue is not recalculated if cells are added later.
            OnListCountChanged();
        }

        protected override void OnDestroy()
        {
            // Runs the callback stored by OnViewExit, if any, before the base teardown.
            clearNewHint?.Invoke();
            base.OnDestroy();
        }

        /// <summary>
        /// In the map state, right mouse or X stores the current map point as the tag position and
        /// toggles the tag marker, then falls through to the base handler. Left mouse is consumed
        /// by a map click and skips the base handler.
        /// </summary>
        public override void OnKeyDown(InputEventArgs e)
        {
            if (NowState == (int)ADStyleType.MapBrowser)
            {
                if (e.Key == Key.MouseRight || e.Key == Key.X)
                {
                    var position = this.wgMapBrowser.GetMapPosition();
                    this.mapController.TaggedPosition = position;
                    ShowTagIcon(position);
                }
                if (e.Key == Key.MouseLeft)
                {
                    this.wgMapBrowser.CenterClick();
                    return;
                }
                base.OnKeyDown(e);
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// LT and RT zoom the map in opposite directions at a rate scaled by frame time. At 60 fps,
        /// deltaTime is about 0.0167, so each held frame passes about ±0.0083 to Zoom. Base
        /// handling runs in every state.
        /// </summary>
        public override void OnKeyHeld(InputEventArgs e)
        {
            if (NowState == (int)ADStyleType.MapBrowser)
            {
                var ratio = 0.5f;
                if (e.Key == Key.LT)
                {
                    this.wgMapBrowser.Zoom(ratio * Time.deltaTime);
                }

                if (e.Key == Key.RT)
                {
                    this.wgMapBrowser.Zoom(ratio * -Time.deltaTime);
                }
            }
            base.OnKeyHeld(e);
        }

        public override void OnMove(Vector2 diretion)
        {
            base.OnMove(diretion);

            // A zero vector is ignored so the map is not moved when the stick is idle.
            if (NowState == (int)ADStyleType.MapBrowser && diretion != Vector2.zero)
            {
                wgMapBrowser.ControlMap(diretion);
            }
        }

        public override void OnRightStickMove(Vector2 direction)
        {
            base.OnRightStickMove(direction);
        }

        /// <summary>
        /// Each frame in the map state, the center crosshair follows the input device and the map's
        /// main icon is refreshed when the crosshair has moved.
        /// </summary>
        private void Update()
        {
            if (NowState == (int)ADStyleType.MapBrowser)
            {
                var centerText = this.wgMapBrowser.center.GetComponent<Text>();
                var color = centerText.color;

                // For non-mouse input the crosshair is shown and takes raycasts. With a mouse it
                // is hidden, stops taking raycasts and is moved to the pointer, so the pointer
                // acts as the crosshair.
                if (this.mapController.GetNowInputType() != InputType.Mouse)
                {
                    if (color.a != 255f)
                    {
                        centerText.color = new Color(255f, 255f, 255f, 255f);
                        centerText.raycastTarget = true;
                    }
                }
                else
                {
                    this.wgMapBrowser.center.transform.position = Input.mousePosition;
                    if (color.a != 0f)
                    {
                        centerText.color = new Color(255f, 255f, 255f, 0f);
                        centerText.raycastTarget = false;
                    }
                }

                // The crosshair's screen position is turned into viewport coordinates (0 to 1)
                // before it is compared with the browser's stored centerPosition; a shift of 0.005
                // or more triggers GetMainIcon.
                var viewportPosition = (Vector2)Camera.main.ScreenToViewportPoint(this.wgMapBrowser.center.transform.position);
                if (Vector2.Distance(viewportPosition, this.wgMapBrowser.centerPosition) >= 0.005f)
                {
                    this.wgMapBrowser.GetMainIcon();
                }
            }
        }

        #region Map

        /// <summary>
        /// testBlock, the three toggles and the herb, mineral and bug prefabs are used only by
        /// ShowEventCubes, CreateCubeIcon and DestroyCubeIcon.
        /// </summary>
        [SpaceAttribute]
        [SerializeField] private GameObject testBlock = default;
        [SerializeField] private Toggle tg_herb = default;
        [SerializeField] private Toggle tg_mineral = default;
        [SerializeField] private Toggle tg_bug = default;

        [SerializeField] private WgMapIcon herbIconPrefab = default;
        [SerializeField] private WgMapIcon mineralIconPrefab = default;
        [SerializeField] private WgMapIcon bugIconPrefab = default;

        private void EnterInprogressMain()
        {
            EnterState((int)ADStyleType.InProgressMain);
        }

        private void EnterInprogressSide()
        {
            EnterState((int)ADStyleType.InProgressSide);
        }

        private void EnterCompleted()
        {
            EnterState((int)ADStyleType.Completed);
        }

        private void EnterFailed()
        {
            EnterState((int)ADStyleType.Failed);
        }

        /// <summary>
        /// Besides switching state, entering the map resets the view through ResetCenter.
        /// </summary>
        private void EnterMap()
        {
            EnterState((int)ADStyleType.MapBrowser);
            this.wgMapBrowser.ResetCenter();
        }

        /// <summary>
        /// Builds all map markers. The player, area and teleporter icons depend on serialized
        /// flags, quest icons depend on the game setting, and the tag marker depends on the stored
        /// tag position.
        /// </summary>
        private void CreateIcons()
        {
            mapInfo = new Data.MapInfo();

            if (playerVisible)
            {
                this.wgMapBrowser.CenterAlign(mapInfo.Player.Position);
                CreateIcon<IPlayerInfo>(mapInfo.Player, QuestMapIconType.Player);
            }

            // The serialized questVisible value is overwritten by the game setting here;
            // IconTracked later reads the same field.
            this.questVisible = Game.Setting.MapQuestIcon;
            if (questVisible)
            {
                var itemList = this.questController[QuestState.InProgress];
                if (itemList != null && itemList.Count > 0)
                {
                    foreach (var item in itemList)
                    {
                        // A main quest gets an icon only when it has no side quests. Any other
                        // in-progress quest gets one when it has a position. A position of
                        // Vector3.zero counts as no position and gets no icon.
                        if (item.Type == QuestType.Main)
                        {
                            if (item.SideQuests == null ||item.SideQuests.Count <= 0 )
                            {
                                if (item.Position != Vector3.zero)
                                {
                                    CreateIcon<QuestItem>(item, QuestMapIconType.Quest);
                                }
                            }
                        }
                        else
                        {
                            if (item.Position != Vector3.zero)
                            {
                                CreateIcon<QuestItem>(item, QuestMapIconType.Quest);
                            }
                        }
                    }
                }
            }

            if (areaVisible && this.mapController.GetAreas.Count > 0)
            {
                foreach (var item in this.mapController.GetAreas)
                {
                    CreateIcon<AreaItem>(item, QuestMapIconType.Area);
                }
            }

            // Restores the tag marker from the position stored in mapController, unless it holds
            // the cleared value (5000, 5000).
            var pos = this.mapController.TaggedPosition;
            ShowTagIcon(pos);

            if (teleporterVisible)
            {
                var teleporterItems = Game.Data.Get<TeleporterItem>();
                if (teleporterItems.Count > 0)
                {
                    foreach (var item in teleporterItems)
                    {
                        CreateIcon<TeleporterItem>(item.Value, QuestMapIconType.Teleporter);
                    }
                }
            }
        }

        /// <summary>
        /// 產生指定類型的Icon
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="mapInfo"></param>
        /// <param name="type"></param>
        public void CreateIcon<T>(T mapInfo, QuestMapIconType type) where T : IMapInfoBase
        {
            WgMapIcon mapIcon = new WgMapIcon();

            string parentID = string.Empty;

            // The prefab and parentID depend on the type. Player uses the fixed id "Player", Area
            // and Quest ask their controllers for a parent id, and Teleporter keeps an empty id.
            // The player icon is also rotated to the player's facing.
            switch (type)
            {
                case QuestMapIconType.Player:
                    mapIcon = Instantiate(this.playerIconPrefab, this.iconsParent, false);
                    parentID = "Player";
                    PlayerIconRotate(mapIcon);
                    break;
                case QuestMapIconType.Area:
                    mapIcon = Instantiate(this.areaIconPrefab, this.iconsParent, false);
                    parentID = this.mapController.GetAreaId(mapInfo.Name);
                    break;
                case QuestMapIconType.Quest:
                    mapIcon = Instantiate(this.questIconPrefab, this.iconsParent, false);
                    parentID = this.questController.GetParentId(mapInfo.Id);
                    break;
                case QuestMapIconType.Teleporter:
                    mapIcon = Instantiate(this.transferIconPrefab, this.iconsParent, false);
                    break;
            }

            // iconSprites must contain the type, or this indexer throws.
            mapIcon.SetData(parentID, mapInfo, this.iconSprites[type], type);
            mapIcon.gameObject.SetActive(true);

            // Clicking a quest icon on the map selects the matching cell in the quest list through
            // ClickQuestCell.
            mapIcon.clickQuestCell += ClickQuestCell;

            // Creates the type's list the first time that type appears.
            if (!this.TypeMappingIconObject.ContainsKey(type))
            {
                List<IMapIcon> IconList = new List<IMapIcon>();
                this.TypeMappingIconObject.Add(type, IconList);
            }
            this.TypeMappingIconObject[type].Add(mapIcon);

            // Registration is a coroutine on this form, so it is started here rather than called
            // directly.
            this.StartCoroutine(this.wgMapBrowser.RegisterIcon(mapIcon));
        }

        private IEnumerator LoadTrackedQuestIconSprite()
        {
            //等一幀，才保證有任務在追蹤
            yield return new WaitForEndOfFrame();

            // An empty or null tracked id makes IconTracked return without change.
            var trackedQuestId = this.questController.TrackedQuestID;
            IconTracked(trackedQuestId, true);

            yield break;
        }

        /// <summary>
        /// Sets or clears the tracked look on every icon under iconsParent, including inactive
        /// ones, whose parentQuestID equals parentID. Icons at Vector3.zero are skipped. Nothing
        /// happens when quest icons are hidden or the id is null or empty.
        /// </summary>
        private void IconTracked(string parentID, bool isTracked)
        {
            if (!questVisible)
            {
                return;
            }

            if (parentID.IsNullOrEmpty())
            {
                return;
            }

            if (isTracked)
            {
                // Matching on parentQuestID highlights every icon that shares the parent id, not
                // only one icon.
                var tracked = iconsParent.GetComponentsInChildren<WgMapIcon>(true).Where(x => x.parentQuestID == parentID).ToList();
                if (tracked.HasData())
                {
                    foreach (var item in tracked)
                    {
                        if (item.Position == Vector3.zero)
                        {
                            continue;
                        }
                        item.SetTracked(true);
                    }
                }
            }
            else
            {
                var tracked = iconsParent.GetComponentsInChildren<WgMapIcon>(true).Where(x => x.parentQuestID == parentID).ToList();
                if (tracked.HasData())
                {
                    foreach (var item in tracked)
                    {
                        if (item.Position == Vector3.zero)
                        {
                            continue;
                        }
                        item.SetTracked(false);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the GameObject tagged "Player" and gives the icon the negated yaw; a player yaw of
        /// 90° gives an image rotation of -90°.
        /// </summary>
        private void PlayerIconRotate(WgMapIcon playerIcon)
        {
            var playerTransform = GameObject.FindWithTag("Player").transform;

            var eulerAngles = -playerTransform.eulerAngles.y;
            playerIcon.SetImageRotation(eulerAngles);
        }

        /// <summary>
        /// Toggles the tag marker. With no marker, one is created at pos and registered. With an
        /// existing marker, the marker is removed instead, so a second tag press clears the tag
        /// rather than moving it.
        /// </summary>
        private void ShowTagIcon(Vector3 pos)
        {
            // CancelTagIcon stores (5000, 5000), which fails this check. A cleared tag therefore
            // neither creates nor removes a marker here.
            if (pos.x < 5000 || pos.y < 5000)
            {
                if (this.currentTagIcon == null)
                {
                    this.currentTagIcon = Instantiate(this.taggedIconPrefab, iconsParent, false);
                    this.currentTagIcon.parentQuestID = "Tag";
                    this.currentTagIcon.Position = pos;
                    this.currentTagIcon.gameObject.SetActive(true);
                    this.StartCoroutine(this.wgMapBrowser.RegisterIcon(this.currentTagIcon));
                    this.wgMapBrowser.UpdateIcons();
                }
                else
                {
                    CancelTagIcon();
                }
            }
        }

        /// <summary>
        /// Resets the stored tag position to the cleared value, unregisters the marker from the
        /// browser and destroys it. It returns at once when no marker exists.
        /// </summary>
        private void CancelTagIcon()
        {
            if (this.currentTagIcon == null)
            {
                return;
            }
            this.mapController.TaggedPosition = new Vector3(5000, 5000);
            this.wgMapBrowser.UnregisterIcon(this.currentTagIcon);
            Destroy(this.currentTagIcon.gameObject);
            this.currentTagIcon = null;
        }
        #endregion

        #region Quest
        /// <summary>
        /// Every callback is assigned before LoadAllQuest, so any of them that AddCells invokes,
        /// such as AddCell, are already set.
        /// </summary>
        private void LoadQuest()
        {
            this.questController = new QuestController(Game.PlayData.Quest);
            this.questController.UpdateTip = this.UpdateTip;

            this.questController.iconCenterAlign = this.wgMapBrowser.CenterAlign;
            this.questController.resetCenter = this.wgMapBrowser.ResetCenter;

            this.questController.showTip = this.questTip.Show;
            this.questController.hideTip = this.questTip.Hide;

            this.questController.AddCell = this.AddCell;
            this.questController.MarkTrackedQuest = this.MarkQuestCell;
            this.questController.unMarkTrackedQuest = this.UnmarkQuestCell;

            LoadAllQuest();
        }

        /// <summary>
        /// After the controller adds the cells, each tab redraws its cells to match its current
        /// expanded state.
        /// </summary>
        private void LoadAllQuest()
        {
            this.questController.AddCells();

            foreach (var item in QuestTabList)
            {
                item.ShowCells(item.ExpandState);
            }
        }

        /// <summary>
        /// index picks both the parent transform and the cell list from the lists built in Awake; 0
        /// is in-progress main and 3 is failed. Cell click and select go back to the controller
        /// with the same QuestItem, and deselect hides the tip.
        /// </summary>
        private void AddCell(int index, QuestItem item, bool isTracked, bool isNew)
        {
            WgQuestCell cell = null;
            cell = Instantiate(this.questCellPrefeb, this.QuestParentList[index], false);
            this.QuestCellsList[index].Add(cell);

            cell.Initialized(item.Id, item.Name, item.GetTextColor(), item.IsMain(), isTracked);
            cell.SetCellActive(true);
            cell.SetAsNewQuest(isNew);
            cell.SetNewQuestText(stringTableController.GetValue("UIQuestMapCellNew"));

            cell.onClick = () => questController.OnCellClick(item);
            cell.onSelect = () => questController.OnCellEnter(item);
            cell.onDeselect = questTip.Hide;
            cell.needScroll = NeedScroll;
        }

        /// <summary>
        /// The tip is shown before its contents are updated.
        /// </summary>
        private void UpdateTip(string[] datas, List<QuestItem> sideQuest)
        {
            questTip.Show();
            questTip.UpdateTips(datas, sideQuest);
        }

        /// <summary>
        /// Looks the id up among in-progress main cells first, then side cells. It marks that cell,
        /// highlights the quest's map icons and plays the track sound.
        /// </summary>
        private void MarkQuestCell(string id)
        {
            WgQuestCell cell;
            cell = this.inprogressMainCells.Find(x => x.id == id);
            if (cell == null)
            {
                cell = this.inprogressSideCells.Find(x => x.id == id);
            }

            cell.MarkQuest(true);
            this.IconTracked(id, true);
            this.TrackQuestSound.PlayOnce();
        }

        /// <summary>
        /// Mirrors MarkQuestCell without the sound: it clears the cell mark and the icons' tracked
        /// look.
        /// </summary>
        private void UnmarkQuestCell(string id)
        {
            WgQuestCell cell;
            cell = this.inprogressMainCells.Find(x => x.id == id);
            if (cell == null)
            {
                cell = this.inprogressSideCells.Find(x => x.id == id);
            }

            cell.MarkQuest(false);
            this.IconTracked(id, false);
        }
        #endregion

        #region Block
        /// <summary>
        /// Ignores indexes outside QuestTabList. Otherwise it shows the selection image only on the
        /// clicked tab.
        /// </summary>
        private void OnTabClick(int idx)
        {
            if (idx >= QuestTabList.Count || idx < 0)
            {
                return;
            }

            foreach (var item in QuestTabList)
            {
                item.ShowSelectImage(false);
            }
            QuestTabList[idx].ShowSelectImage(true);

            // Passes through state 0 first, then enters the state for the tab at idx + 1.
            EnterState(0);
            EnterState(idx + 1);
        }

        /// <summary>
        /// Scrolls the quest list when a selected item's screen y passes maxHeight (up) or
        /// minHeight (down), by one scrollValue step. Mouse input is ignored because the mouse
        /// scrolls the list directly.
        /// </summary>
        private void NeedScroll(Vector3 position)
        {
            if (Game.Input.CurrentInput.InputType == InputType.Mouse)
            {
                return;
            }

            if (position.y >= maxHeight)
            {
                scrollRect.verticalNormalizedPosition += scrollValue;
            }

            if (position.y <= minHeight)
            {
                scrollRect.verticalNormalizedPosition -= scrollValue;
            }

            // Keeps the position inside ScrollRect's 0 to 1 range after a step overshoots it.
            scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0f, 1f);
        }

        /// <summary>
        /// Counts active cells under each of the four parents plus one row per section header. For
        /// example, 10 main, 5 side, 6 completed and 2 failed cells give 23 + 4 = 27 rows, so
        /// scrollValue = 1 / (27 - 19) = 0.125.
        /// </summary>
        private void OnListCountChanged()
        {
            listCount = 0;

            int MainDetailCount = inprogressMainParent.GetComponentsInChildren<WgQuestCell>().Length;
            listCount += MainDetailCount + 1;

            int sideDetailCount = inprogressSideParent.GetComponentsInChildren<WgQuestCell>().Length;
            listCount += sideDetailCount + 1;

            int completeDetailCount = completedParent.GetComponentsInChildren<WgQuestCell>().Length;
            listCount += completeDetailCount + 1;

            int FailedDetailCount = failedParent.GetComponentsInChildren<WgQuestCell>().Length;
            listCount += FailedDetailCount + 1;

            //列表數量小於能移動的範圍
            //19 是介於兩種螢幕解析度的折衷方案
            if (listCount < 19)
            {
                return;
            }

            // The early return above keeps this divisor at 1 or more.
            scrollValue = 1f / (listCount - 19);
        }
        #endregion

        #region 傳送

        /// <summary>
        /// Asks the player to confirm a teleport with a dialog that has an empty title and a
        /// message built from the string table entry, the location name and a question mark.
        /// </summary>
        private void ShowTransfer(string locationName)
        {
            var ui = Game.UI;
            string title = string.Empty;
            string context = this.stringTableController.GetValue("UITransferMessage") + locationName + "?";
            // The dialog's answer picks between ConfirmTransfer and CancelTransfer.
            Action<bool> action = (boolean) =>
              {
                  if (boolean)
                  {
                      ConfirmTransfer(locationName);
                      return;
                  }

                  CancelTransfer();
              };

            ui.ShowDialog(title, context, action, false);
        }

        /// <summary>
        /// Teleports through mapController and then closes this form.
        /// </summary>
        private void ConfirmTransfer(string locationName)
        {
            this.mapController.TransferTo(locationName);
            this.Close();
        }

        private void CancelTransfer()
        {
        }
        #endregion

        /// <summary>
        /// Stores the hint-clearing callback, which runs when the form is destroyed.
        /// </summary>
        public void OnViewExit(Action callback)
        {
            this.clearNewHint = callback;
        }

        /// <summary>
        /// Shows the test block, switches each toggle off, then adds a listener so that turning a
        /// toggle on or off creates or removes the matching event cube icons.
        /// </summary>
        private void ShowEventCubes()
        {
            testBlock.gameObject.SetActive(true);

            tg_herb.isOn = false;
            tg_herb.onValueChanged.AddListener((on) =>
            {
                if (on)
                {
                    CreateCubeIcon(MouseClickType.Collect);
                }
                else
                {
                    DestroyCubeIcon(MouseClickType.Collect);
                }
            });

            tg_mineral.isOn = false;
            tg_mineral.onValueChanged.AddListener((on) =>
            {
                if (on)
                {
                    CreateCubeIcon(MouseClickType.Dig);
                }
                else
                {
                    DestroyCubeIcon(MouseClickType.Dig);
                }
            });

            tg_bug.isOn = false;
            tg_bug.onValueChanged.AddListener((on) =>
            {
                if (on)
                {
                    CreateCubeIcon(MouseClickType.Catch);
                }
                else
                {
                    DestroyCubeIcon(MouseClickType.Catch);
                }
            });
        }

        /// <summary>
        /// Makes one icon for each event cube of the given click type, skipping cubes at
        /// Vector3.zero. The cube's id is used as the icon's parent id.
        /// </summary>
        private void CreateCubeIcon(MouseClickType type)
        {
            var eventCube = Game.Data.Get<EventCubeItem>().Values.Where(c => c.ClickType == type).ToList();
            foreach (var cube in eventCube)
            {
                if (cube.Position != Vector3.zero)
                {
                    WgMapIcon mapIcon = new WgMapIcon();

                    // Collect maps to Herb, Dig to Minaeral and Catch to Bug; each uses its own
                    // prefab.
                    QuestMapIconType iconType = QuestMapIconType.Herb;
                    switch (type)
                    {
                        case MouseClickType.Collect:
                            mapIcon = Instantiate(this.herbIconPrefab, this.iconsParent, false);
                            iconType = QuestMapIconType.Herb;
                            break;
                        case MouseClickType.Dig:
                            mapIcon = Instantiate(this.mineralIconPrefab, this.iconsParent, false);
                            iconType = QuestMapIconType.Minaeral;
                            break;
                        case MouseClickType.Catch:
                            mapIcon = Instantiate(this.bugIconPrefab, this.iconsParent, false);
                            iconType = QuestMapIconType.Bug;
                            break;
                        default:
                            break;
                    }

                    mapIcon.SetData(cube.Id, string.Empty, cube.Position, this.iconSprites[iconType], iconType);
                    mapIcon.gameObject.SetActive(true);

                    if (!this.TypeMappingIconObject.ContainsKey(iconType))
                    {
                        List<IMapIcon> IconList = new List<IMapIcon>();
                        this.TypeMappingIconObject.Add(iconType, IconList);
                    }
                    this.TypeMappingIconObject[iconType].Add(mapIcon);

                    this.StartCoroutine(this.wgMapBrowser.RegisterIcon(mapIcon));
                }
            }
        }

        /// <summary>
        /// Maps the click type to the same icon type that CreateCubeIcon used. It returns when no
        /// icons of that type were recorded.
        /// </summary>
        private void DestroyCubeIcon(MouseClickType type)
        {
            QuestMapIconType iconType = QuestMapIconType.Herb;

            switch (type)
            {
                case MouseClickType.Collect:
                    iconType = QuestMapIconType.Herb;
                    break;
                case MouseClickType.Dig:
                    iconType = QuestMapIconType.Minaeral;
                    break;
                case MouseClickType.Catch:
                    iconType = QuestMapIconType.Bug;
                    break;
                default:
                    break;
            }

            if (!this.TypeMappingIconObject.ContainsKey(iconType))
            {
                return;
            }

            List<IMapIcon> icons = this.TypeMappingIconObject[iconType];
            if (icons.Count <= 0)
            {
                return;
            }

            foreach (IMapIcon icon in icons)
            {
                // A failure on one icon is swallowed, so the remaining icons are still
                // unregistered and destroyed.
                try
                {
                    WgMapIcon ic = icon as WgMapIcon;
                    this.wgMapBrowser.UnregisterIcon(ic);
                    Destroy(ic.gameObject);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Searches in-progress main cells, then side cells, for the clicked icon's id, and acts on
        /// the first match. Completed and failed cells are not searched.
        /// </summary>
        private void ClickQuestCell(string id)
        {
            foreach (var item in inprogressMainCells)
            {
                if (item.id == id)
                {
                    ExpandTabAndClickQuestCell(item, true);
                    return;
                }
            }

            foreach (var item in inprogressSideCells)
            {
                if (item.id == id)
                {
                    ExpandTabAndClickQuestCell(item, false);
                    return;
                }
            }
        }

        /// <summary>
        /// Opens the quest's tab if it is collapsed, then clicks and selects the cell, so the tip
        /// and controller react as for a direct selection.
        /// </summary>
        private void ExpandTabAndClickQuestCell(WgQuestCell cell, bool isMain)
        {
            // Index 0 is the in-progress main tab and 1 the side tab, following QuestTabList's
            // order.
            var idx = isMain ? 0 : 1;
            // OnClick runs only when the tab is collapsed, because clicking an expanded tab could
            // close it.
            if (!QuestTabList[idx].ExpandState)
                QuestTabList[idx].OnClick();
            
            cell.Click();
            cell.OnSelect( );
        }
    }
}
