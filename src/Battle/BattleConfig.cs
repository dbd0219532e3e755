/*
 * Plain data classes describe a battle setup: they are serialized with Json.NET and labelled for
 * an editor through the DisplayName, Filter and Segment attributes. BattleConfig holds the whole
 * battle and refers to BattleUnitInfo for each listed unit and DropItemSetting for each drop
 * entry. The types hold no logic, and every list starts empty rather than null.
 */
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    public class BattleConfig
    {
        [Filter]
        public string Id { get; set; }

        [DisplayName("我方隊伍類型")]
        public PlayerUnitSettingType PlayerUnitSettingType { get; set; }

        [DisplayName("我方參戰腳色設定")]
        public List<BattleUnitInfo> PlayerUnitSetting = new List<BattleUnitInfo>();

        
        [DisplayName("手動設定掉落物")]
        public bool IsDropItemManually { get; set; } = false;


        [DisplayName("掉落物設定")]
        public List<DropItemSetting> DropItemSetting { get; set; } = new List<DropItemSetting>();

        [DisplayName("拉周圍 NPC 加入戰鬥")]
        public bool IncludeAroundUnit { get; set; } = true;

        [Filter]
        public bool IsAmbush { get; set; }

        /// <summary>
        /// Position is written through ShortVector3Converter instead of the default Vector3 layout.
        /// </summary>
        [JsonConverter(typeof(Data.Converter.ShortVector3Converter)), DisplayName("戰鬥發生點 (目前不用填)")]
        public Vector3 Position { get; set; }

        /// <summary>
        /// JsonIgnore keeps Forward out of the JSON, so a deserialized config leaves it at the zero
        /// vector until it is set at runtime.
        /// </summary>
        [JsonIgnore, DisplayName("戰鬥面向 (不用填)")]
        public Vector3 Forward { get; set; }

        /// <summary>
        /// By its label, 0 means no range limit; a config that omits the value keeps 50.
        /// </summary>
        [DisplayName("戰鬥範圍 (0 = 無限)")]
        public float Radius { get; set; } = 50f;

        [DisplayName("是否可撤退")]
        public bool CanEscape { get; set; }

        [DisplayName("背景音樂 ID")]
        public string BGM { get; set; }

        [Segment("戰鬥勝利 / 失敗相關"), DisplayName("戰鬥勝利 Movie 編號")]
        public string AfterMovieId { get; set; }

        [DisplayName("戰鬥失敗 Movie 編號")]
        public string LoseMovieId { get; set; }

        [DisplayName("戰鬥失敗後是否繼續進行遊戲")]
        public bool ContinueGameWhenLose { get; set; }

        [DisplayName("是否指定陣營")]
        public List<Area> AreaLimitation { get; set; } = new List<Area>();

        [DisplayName("參戰腳色設定")]
        public List<BattleUnitInfo> CreateUnitInfo = new List<BattleUnitInfo>();

        [DisplayName("是否指定陣營協助")]
        public List<Area> AreaAssistance { get; set; } = new List<Area>();

        [DisplayName("預先定義的位置")]
        public Dictionary<string, Vector3> PredefinedPosition { get; set; } = new Dictionary<string, Vector3>();

        [DisplayName("戰鬥事件")]
        public string LuaId { get; set; }

        /// <summary>
        /// Units holds live scene components, and JsonIgnore keeps it out of saved data.
        /// </summary>
        [Filter, JsonIgnore]
        public List<NpcObjectComponent> Units { get; set; } = new List<NpcObjectComponent>();
    }

    public class BattleUnitInfo
    {
        public string NpcId { get; set; }

        [DisplayName("陣營")]
        public Party UnitParty { get; set; } = Party.Enemy;

        [DisplayName("使用自訂位置")]
        public bool UseCustomPosition { get; set; }

        [JsonConverter(typeof(Data.Converter.ShortVector3Converter)), DisplayName("出現位置")]
        public Vector3 Position { get; set; }
    }

    public class DropItemSetting
    {
        [DisplayName("物品 ID")]
        public string itemId;
        /// <summary>
        /// An omitted count or probability deserializes as 0, because these fields have no
        /// initializer; the labels read 0 as one item and 100 percent.
        /// </summary>
        [DisplayName("數量 (不填視為 1 個)")]
        public int count;
        [DisplayName("機率 (1 ~ 100，不填 = 100)")]
        public int probability;
    }
}
