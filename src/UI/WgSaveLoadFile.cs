/*
 * A button for one save slot, picked out by type, number and the current mod path, which together
 * give the file path. Display reads the slot's file header through platform and fills the labels,
 * difficulty colour and party icons, or blanks them when no file exists. SaveFile asks before
 * overwriting, then saves through Game.Save and shows the result. Remove and OnClickDelete delete
 * the file. The slot passes clicks, selection and content changes to its owner through the action
 * fields. platform must be assigned before Display, SaveFile or Remove run.
 */
using System;
using Fenratro.Data;
using Fenratro.Platform;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Ninject;
using Fenratro.GameInput;
using System.Collections.Generic;

namespace Fenratro.UI {
    [RequireComponent(typeof(InputNavigation))]
    public class WgSaveLoadFile : WgButton {
        public SaveType type = SaveType.Manual;

        /// <summary>
        /// Together with type and the mod path, this picks the file. It is shown as three digits
        /// only for manual slots.
        /// </summary>
        public int number = -1;

        [Inject]
        public IDataProvider Data { protected get; set; }

        internal IPlatform platform;

        [SerializeField] private Text numberText;
        [SerializeField] private Text difficulttText;
        [SerializeField] private Text titleText;
        [SerializeField] private Text fileDateText;
        [SerializeField] private Text fileTimeText;

        [SerializeField] private Text playTimeLabel;
        [SerializeField] private Text playTimeText;
        [SerializeField] private Text gameDayText;
        [SerializeField] private Text saveTypeText;

        [SerializeField] private Image[] teammateIcons;
        /// <summary>
        /// The number of party icons filled by the last Display. OnClickDelete clears only that
        /// many.
        /// </summary>
        public int teamTotal = 0;
        [SerializeField] private Sprite PlayerPicture;
        [SerializeField] public Transform DestoryButtom;
        [SerializeField] public Transform UisaveLoad;
        [SerializeField] public Text UiNameLevel;
        [SerializeField] public Image UiScreenShot;
        [SerializeField] public Transform hightlight;

        /// <summary>
        /// InSaveing and InLoading decide what OnClickDelete does after deleting. Both can be true.
        /// </summary>
        [SerializeField] public bool InSaveing;

        [SerializeField] public bool InLoading;

        /// <summary>
        /// Indexed 0 to 3 for Easy, Normal, Hard and Master. It needs four entries whenever a slot
        /// with one of those difficulties is displayed.
        /// </summary>
        [SerializeField] private List<Color> difficultyColor;

        private string modPath;


        /// <summary>
        /// 當存檔檔案被選中時
        /// </summary>
        public Action<ISimpleSaveData, RectTransform> onSelected;

        /// <summary>
        /// 當存檔檔案取消選中時
        /// </summary>
        public Action<ISimpleSaveData, RectTransform> onDeselected;

        /// <summary>
        /// 當存檔檔案被點擊時
        /// </summary>
        public Action<WgSaveLoadFile> onClick;

        /// <summary>
        /// 當存檔檔案變更時
        /// </summary>
        public Action<WgSaveLoadFile> onChanged;

        /// <summary>
        /// Header of the save now shown. It is null when the slot has no file or after Remove.
        /// </summary>
        internal TitleSave gameData;

        private string filePath {
            // Worked out again on every read, so a change to type or number takes effect at once.
            get => GameConfig.GetSaveFilePath(type, number, modPath);
        }

        private StringTableController StringTable;

        protected override void Awake()
        {
            StringTable = new StringTableController();
            // The slot stays non-interactable until Display finishes.
            Interactable = false;
            Confrim.DownEvent.AddListener(() => {
                onClick?.Invoke(this);
            });
            SelectEvent.AddListener(() => { 
                // onSelected passes gameData, which is still null if the slot hasn't been
                // displayed or has no file.
                onSelected?.Invoke(gameData,GetComponent<RectTransform>());
            });
            DeselectEvent.AddListener(OnDeselected);
            // modPath is read once here, so the file path uses the mod that was active when the
            // slot was created.
            modPath = Game.Mod.GetCurrentModPath();
            base.Awake();
        }

        protected override void OnDestroy() {
            Confrim.DownEvent.RemoveAllListeners();
            SelectEvent.RemoveAllListeners();
            base.OnDestroy();
        }
        void OnDeselected() {
        }



        /// <summary>
        /// 滑鼠離開反白時會取消反白，所以設定覆寫，避免滑鼠離開反白時失去反白的狀態
        /// </summary>
        /// <param name="eventData">EventData.</param>
        public override void OnPointerExit(PointerEventData eventData) {
        }
        /// <summary>
        /// Selects this slot when nothing is selected or the selected object is not a save slot. If
        /// this slot is already selected and no selection is under way, the selection is cleared
        /// and this slot is selected again, which raises its select event anew. If another save
        /// slot is selected, nothing happens.
        /// </summary>
        public void SelectMe() {
            GameObject current = EventSystem.current.currentSelectedGameObject;
            if (current == null) {
                Select();
                return;
            }
            WgSaveLoadFile selected = current.GetComponent<WgSaveLoadFile>();
            // 切換到外面時取消反白
            if (selected == this && !EventSystem.current.alreadySelecting) {
                EventSystem.current.SetSelectedGameObject(null);
                selected = null;
            }
            // 未反白時可反白
            if (selected == null) {
                Select();
            }
        }
        /// <summary>
        /// 顯示於存檔表格上
        /// </summary>
        /// <param name="title">Title.</param>
        public async void Display(TitleSave title = null)
        {
            // Every party icon is made fully transparent first, so icons from an earlier call
            // don't show through.
            teamTotal=0;
            for(int n=0;n<teammateIcons.Length;n++){
                teammateIcons[n].color=new Color32(255,255,255,0); 
                
            }
            if(type!=SaveType.Manual)
            {
                DestoryButtom.gameObject.SetActive(false);
            }
            if(numberText!=null && type==SaveType.Manual){
                // For example, number 7 shows as "007".
                numberText.text=number.ToString("000");
                
            }
            else if(numberText!=null){
                numberText.text=string.Empty;
            }
            

            // A header passed in is used as given; otherwise it is read from the file.
            if (platform.IsSaveFileExist(filePath)) {
                if (title == null) {
                    title = platform.GetFileInfo(filePath);
                }
                gameData = title;
                var totalTime = gameData.TotalTime;
                var daysFromBeginning = gameData.DaysFromBeginning;
                var mainQuest = default(QuestItem);
                var trackedQuestID = gameData.TrackedQuestID;
                // The title label changes only when a tracked quest resolves; otherwise it keeps
                // its earlier text.
                if (!string.IsNullOrEmpty(trackedQuestID))
                {
                    mainQuest = Game.Data.Get<QuestItem>(trackedQuestID);
                }

                if(difficulttText != null)
                {
                    string text = string.Empty;
                    var difficulity = gameData.Difficulty;
                    if (difficulity != GameDifficulty.None)
                    {
                        // The string table key is "GameDifficulty" followed by the difficulty's
                        // numeric enum value.
                        var id = $"GameDifficulty{(int)difficulity}";
                        text = StringTable[id];
                    }
                    difficulttText.text = text;

                    switch (difficulity)
                    {
                        case GameDifficulty.Easy:
                            difficulttText.color = difficultyColor[0];
                            break;
                        case GameDifficulty.Normal:
                            difficulttText.color = difficultyColor[1];
                            break;
                        case GameDifficulty.Hard:
                            difficulttText.color = difficultyColor[2];
                            break;
                        case GameDifficulty.Master:
                            difficulttText.color = difficultyColor[3];
                            break;
                        default:
                            difficulttText.color = Color.white;
                            break;
                    }
                }

                // One file timestamp fills both the date label and the time label.
                var saveTime = platform.GetFileTimeStamp(filePath);

                if (titleText != null && mainQuest != null) {
                    titleText.text = mainQuest.Name;
                }

                if (fileDateText != null) {
                    fileDateText.text = saveTime.ToString("yyyy/MM/dd");
                }
                if (fileTimeText != null) {
                    fileTimeText.text =saveTime.ToString("HH:mm:ss");
                }
                if (playTimeLabel != null) {
                    var playTimeLabelItem = Game.Data.Get<StringTableItem>("TotalPlayTime");
                    if(playTimeLabelItem != null)
                    {
                        playTimeLabel.text = playTimeLabelItem.StringValue;
                    }
                }
                if (playTimeText != null)
                {
                    // Days are folded into hours: 1 day, 3 hours, 5 minutes shows as "27：05".
                    playTimeText.text = $"{(totalTime.Days * 24 + totalTime.Hours).ToString("00")}：{totalTime.Minutes.ToString("00")}";
                }
                if (gameDayText != null) {
                    var gameDay = Game.Data.Get<StringTableItem>("DayFromBeginning")?.StringValue;
                    // The localized pattern receives the day count through string.Format.
                    gameDayText.text = string.Format(gameDay, daysFromBeginning);
                }
                if (saveTypeText != null)
                {
                    if (type == SaveType.Manual)
                    {
                        saveTypeText.text =string.Empty;
                    }
                    else
                    {
                        // The "g" format gives the enum member's name, so the key is "SaveType"
                        // followed by that name.
                        var saveTypeLabelItem = Game.Data.Get<StringTableItem>("SaveType" + type.ToString("g"));
                        if (saveTypeLabelItem != null)
                        {
                            saveTypeText.text = saveTypeLabelItem.StringValue;
                        }

                    }
                }
                // The first icon is always the player picture. After it comes one icon per
                // teammate id that resolves to an NpcItem. Ids that don't resolve are skipped and
                // leave no gap, and the array needs room for the player plus every resolved
                // teammate.
                if(title.Teammates != null)
                {
                    teammateIcons[teamTotal].sprite=PlayerPicture;
                    teammateIcons[teamTotal].color=new Color32(255,255,255,255);
                    teamTotal++;
                    for(int c=0;c<title.Teammates.Count;c++)
                    {
                        var npcdata = Game.Data.Get<NpcItem>(title.Teammates[c]);
                        if(npcdata != null)
                        {
                            var playerFace = string.Format(GameConfig.HeadImagePath, npcdata.ImageBigHeadId);
                            Sprite image = Game.Resource.Load<Sprite>(playerFace);
                            teammateIcons[teamTotal].sprite=image;
                            teammateIcons[teamTotal].color=new Color32(255,255,255,255);
                            teamTotal++;
                        }
                    }
                }
                else if(teammateIcons[0].sprite==null)
                {
                    teammateIcons[teamTotal].sprite=PlayerPicture;
                    teammateIcons[teamTotal].color=new Color32(255,255,255,255);
                    teamTotal++;
                }
                // This assumes exactly six party icons. Any icon without a sprite is kept
                // transparent.
                for(int c=0 ;c<6 ;c++)
                {
                    if(teammateIcons[c].gameObject.GetComponent<Image>().sprite==null)
                    {
                        teammateIcons[c].color=new Color32(255,255,255,0); 
                    }
                }

            } else {
                gameData = null;
                Empty();
            }

            // Unity's overloaded comparison makes this false once the object has been destroyed.
            if (this != null) {
                Interactable = true;
                gameObject.SetActive(true);
                onChanged?.Invoke(this);
            }
        }
        /// <summary>
        /// 儲存檔
        /// </summary>
        public void SaveFile() {
            // The overwrite dialog calls Save with the user's answer. A new slot saves without
            // asking.
            if (platform.IsSaveFileExist(filePath))
            {
                var keepSaveDialog = Game.Data.Get<StringTableItem>("OverwriteFile")?.StringValue;
                Game.UI.ShowDialog(String.Empty, keepSaveDialog, Save);
            }
            else
            {
                Save(true);
            }
        }
        /// <summary>
        /// This blocks a second save while Game.Save is still running.
        /// </summary>
        private bool isSaving = false;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="ok">If set to <c>true</c> ok.</param>
        private async void Save(bool ok) {
            if (isSaving) {
                return;
            }
            isSaving = true;
            if (ok) {
                var titles = Game.Save(number,type);
                await titles;
                Display(titles.Result);
            }
            else {
                onChanged?.Invoke(this);
            }
            isSaving = false;
        }
        /// <summary>
        /// 移除儲存檔
        /// </summary>
        public void Remove() {
            // gameData is cleared before the file is deleted, so selection callbacks stop carrying
            // the old header.
            gameData = null;
            platform.DeleteFile(filePath);
            Empty();
        }

        /// <summary>
        /// Only the text labels are blanked. The number, difficulty text and party icons keep what
        /// they showed.
        /// </summary>
        private void Empty() {
            if (titleText != null) {
                titleText.text = String.Empty;
            }
            if (fileDateText != null) {
                fileDateText.text = String.Empty;
            }
            if (fileTimeText != null) {
                fileTimeText.text = String.Empty;
            }
            if (playTimeLabel != null) {
                playTimeLabel.text = String.Empty;
            }
            if (playTimeText != null){
                playTimeText.text = String.Empty;
            }
            if(gameDayText != null) {
                gameDayText.text = String.Empty;
            }
            if(saveTypeText != null) {
                saveTypeText.text = String.Empty;
            }
        }
        public async void OnClickDelete()
        {
            var deleteFileUI = Data.Get<StringTableItem>("DeleteFile")?.StringValue ?? string.Empty;
            string slot = string.Empty;
            // The message pattern is formatted with an empty slot argument.
            deleteFileUI = string.Format(deleteFileUI, slot);

            if (await Game.UI.ShowDialogAsync(string.Empty, deleteFileUI))
            {
                var saveloadFile =transform.GetComponent<WgSaveLoadFile>();
                // The path is built again from SaveType.Manual and this slot's number.
                // GetComponent on this object returns this same component.
                var saveGameFilePath = GameConfig.GetSaveFilePath(SaveType.Manual, saveloadFile.number);
                Game.Platform.DeleteFile(saveGameFilePath);
                if(InLoading)
                {
                    this.gameObject.SetActive(false);
                }
                if(InSaveing)
                {
                    difficulttText.text=null;
                    titleText.text=null;
                    fileDateText.text=null;
                    fileTimeText.text=null;
                    playTimeLabel.text=null;
                    playTimeText.text=null;
                    gameDayText.text=null;
                    saveTypeText.text=null;
                    // These two lines drop the widget's references to the name/level text and
                    // screenshot image. They don't change what those elements display.
                    UiNameLevel=null;
                    UiScreenShot=null;
                    DestoryButtom.gameObject.SetActive(false);
                    UisaveLoad.gameObject.SetActive(false);
                    // Only the first teamTotal icons are cleared, which matches what the last
                    // Display filled.
                    for(int n=0;n<teamTotal;n++){
                        teammateIcons[n].sprite=null; 
                        teammateIcons[n].color=new Color32(255,255,255,0); 
                    }
                    teamTotal=0;
                }
            }
        }
    }

}
