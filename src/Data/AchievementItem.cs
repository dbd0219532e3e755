/*
 * Describes one achievement as a row of a tab-separated table, where each column maps to a
 * property in FieldOrder order and the enum, dictionary and flow-graph columns are read through
 * converters. Every property setter skips a value equal to the current one and otherwise raises
 * OnPropertyChanged, so listeners hear only real changes. After a row is parsed, OnAfterItemParse
 * uses the resource provider to attach assets that the table only names: the icon sprite, a
 * background sprite keyed by Id, and, for Collection achievements, a node list read from a JSON
 * file keyed by Id.
 */
#define RELEASE

using System;
using System.Collections.Generic;
using System.Text;
using FileHelpers;
using Fenratro.Flow;
using Fenratro.Utility;
using UnityEngine;
using Newtonsoft.Json;
using Fenratro.Resource;

namespace Fenratro.Data
{
    /// <summary>
    /// The tab delimiter makes each line split on tabs, and columns are taken in ascending
    /// FieldOrder, so the numbers 5 to 200 set column positions and only their relative order
    /// matters.
    /// </summary>
    [DelimitedRecord("\t")]
    public class AchievementItem : Item, IAfterItemParse
    {
        /// <summary>
        /// 成就名稱。
        /// </summary>
        [FieldOrder(5), DisplayName("成就名稱")]
        public string Name
        {
            get { return name; }
            set
            {
                // The comparison uses the current culture and ignores case, so assigning "GOLD"
                // over "Gold" keeps "Gold" and raises no notification; Description, ImageName and
                // RewardDescription follow the same rule.
                if (string.Equals(name, value, StringComparison.CurrentCultureIgnoreCase)) return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        private string name;
        /// <summary>
        /// 成就描述。
        /// </summary>
        [FieldOrder(10), DisplayName("成就描述")]
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.CurrentCultureIgnoreCase)) return;
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        private string description;

        /// <summary>
        /// 成就圖片名稱。
        /// </summary>
        [FieldOrder(15), DisplayName("成就圖片名稱")]
        public string ImageName
        {
            get { return imageName; }
            set
            {
                if (string.Equals(imageName, value, StringComparison.CurrentCultureIgnoreCase)) return;
                imageName = value;
                OnPropertyChanged(nameof(ImageName));
            }
        }
        private string imageName;

        /// <summary>
        /// 成就機制。
        /// </summary>
        [FieldOrder(20), DisplayName("成就機制"), FieldConverter(typeof(EnumConverter<AchievementMode>))]
        public AchievementMode Mode
        {
            get { return mode; }
            set
            {
                if (mode == value) return;
                mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }
        private AchievementMode mode;

        /// <summary>
        /// 成就類型。
        /// </summary>
        [FieldOrder(25), DisplayName("成就類型"), FieldConverter(typeof(EnumConverter<AchievementType>))]
        public AchievementType Type
        {
            get { return type; }
            set
            {
                if (type == value) return;
                type = value;
                OnPropertyChanged(nameof(Type));
            }
        }
        private AchievementType type;

        /// <summary>
        /// 成就難度。
        /// </summary>
        [FieldOrder(30), DisplayName("成就難易度")]
        public int Difficulty
        {
            get { return difficulty; }
            set
            {
                if (difficulty == value) return;
                difficulty = value;
                OnPropertyChanged(nameof(Difficulty));
            }
        }
        private int difficulty;

        /// <summary>
        /// 完成條件前隱藏成就。
        /// </summary>
        [FieldOrder(35), DisplayName("是否隱藏內容(用問號顯示)")]
        public bool HideContent
        {
            get { return hideContent; }
            set
            {
                if (hideContent == value) return;
                hideContent = value;
                OnPropertyChanged(nameof(HideContent));
            }
        }
        private bool hideContent;

        /// <summary>
        /// 顯示基底值(旗標值大於等於此值才會顯示在介面)
        /// </summary>
        [FieldOrder(40), DisplayName("顯示基底值(旗標值大於等於此值才會顯示在介面)")]
        public int ShownBaseValue
        {
            get { return shownBaseValue; }
            set
            {
                if (shownBaseValue == value) return;
                shownBaseValue = value;
                OnPropertyChanged(nameof(ShownBaseValue));
            }
        }
        private int shownBaseValue;

        /// <summary>
        /// 限制達成天數 (不限制請填-1)
        /// </summary>
        [FieldOrder(45), DisplayName("限制達成天數 (不限制請填-1)")]
        public int DayLimited
        {
            get { return dayLimited; }
            set
            {
                if (dayLimited == value) return;
                dayLimited = value;
                OnPropertyChanged(nameof(DayLimited));
            }
        }
        private int dayLimited;

        /// <summary>
        /// 所有條件。
        /// </summary>
        [FieldOrder(60), DisplayName("達成條件"), FieldConverter(typeof(StringDictionaryConverter))]
        public Dictionary<string, int> Condition
        {
            get { return condition; }
            set
            {
                // Dictionaries compare by reference, so a new dictionary with the same pairs still
                // counts as a change, while editing the stored dictionary in place raises no
                // notification.
                if (condition == value) return;
                condition = value;
                OnPropertyChanged(nameof(Condition));
            }
        }
        private Dictionary<string, int> condition;

        private Fenratro.Flow.BaseFlowGraph startCondition;

        /// <summary>
        /// 開始條件設置(條件過了才會出現和計算)
        /// </summary>
        [FieldOrder(80), DisplayName("開始條件(條件過了才會出現和計算)"), FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph StartCondition
        {
            get { return startCondition; }
            set
            {
                if (startCondition == value) return;
                startCondition = value;
                OnPropertyChanged(nameof(StartCondition));
            }
        }

        /// <summary>
        /// 獎勵描述
        /// </summary>
        [FieldOrder(100), DisplayName("獎勵描述")]
        public string RewardDescription
        {
            get { return rewardDescription; }
            set
            {
                if (string.Equals(rewardDescription, value, StringComparison.CurrentCultureIgnoreCase)) return;
                rewardDescription = value;
                OnPropertyChanged(nameof(RewardDescription));
            }
        }
        private string rewardDescription;

        private BaseFlowGraph rewardEvent;

        /// <summary>
        /// 獎勵事件(領取時觸發)。
        /// </summary>
        [FieldOrder(105), DisplayName("獎勵事件(領取時觸發)"), FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph RewardEvent
        {
            get { return rewardEvent; }
            set
            {
                if (rewardEvent == value) return;
                rewardEvent = value;
                OnPropertyChanged(nameof(RewardEvent));
            }
        }

        private BaseFlowGraph triggerEvent;

        [FieldOrder(200), DisplayName("達成事件(達成時觸發)"), FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph TriggerEvent
        {
            get { return triggerEvent; }
            set
            {
                if (triggerEvent == value) return;
                triggerEvent = value;
                OnPropertyChanged(nameof(TriggerEvent));
            }
        }

        /// <summary>
        /// 頭像圖片。
        /// </summary>
        [FieldHidden]
        public Sprite Image
        {
            get { return image; }
            // Only this class and its subclasses can assign Image; OnAfterItemParse fills it from
            // ImageName, and FieldHidden keeps it out of the columns.
            protected set
            {
                // ReferenceEquals bypasses UnityEngine.Object's overloaded equality, which treats
                // a destroyed sprite as equal to null, so only the very same instance counts as
                // unchanged.
                if (ReferenceEquals(image, value)) return;
                image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        private Sprite image;

        [FieldHidden, Flow.Filter]
        public Sprite GraphBackground;

        /// <summary>
        /// Assigned only by OnAfterItemParse, and only when Type is Collection and the JSON file is
        /// found and deserializes.
        /// </summary>
        [FieldHidden, Flow.Filter]
        public List<AchievementNodeInfo> Graph;

        /// <summary>
        /// Runs after a row has been parsed and turns the names in its columns into loaded assets
        /// through res, in a fixed order: icon, background, then tree nodes. A missing JSON file or
        /// a parse failure is logged rather than thrown, so the item keeps its parsed column
        /// values.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            // 成就圖示。
            if (!ImageName.IsNullOrEmpty())
            {
                var path = "UI/Sprite/Achievement/" + ImageName;
                Image = res.Load<Sprite>(path);
            }
            // 成就樹底圖
            var imagePath = $"UI/Sprite/Achievement/Graph/" + Id + ".png";
            GraphBackground = res.Load<Sprite>(imagePath);
            // 成就樹圖檔
            if (Type == AchievementType.Collection) 
            {
                // With Id "A01" this reads Config/Achievement/A01.json; the bytes are decoded as
                // UTF-8 and must hold a JSON array of node objects.
                byte[] textJson = res.LoadBytes("Config/Achievement/" + Id + ".json");
                if (textJson != null) 
                {
                    try
                    {
                        Graph = JsonConvert.DeserializeObject<List<AchievementNodeInfo>>(Encoding.UTF8.GetString(textJson));
                    }
                    catch (Exception ex) 
                    {
                        // Only the exception message is logged, and Graph keeps its previous value
                        // (null on a fresh item).
                        Logger.LogError(ex.Message);
                    }
                }
                else
                {
                    // The missing file is reported with the Id, and Graph keeps its previous
                    // value.
                    Logger.LogError("找不到成就樹Json檔案 : " + Id);
                }
            }
        }
    }
}
