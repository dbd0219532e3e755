using System.Collections.Generic;
using FileHelpers;
using Fenratro.Battle;
using Fenratro.Resource;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// A food buff: eating starts it for TotalTime hours (GameData.NormalBuffers counts them
    /// down). With TriggerTime 1 it adds Property to the character every hour; in battle its Lua
    /// script (GameConfig.NormalBuffScriptPath) runs as one of the unit's buffers.
    /// </summary>
    [DelimitedRecord("\t")]
    public class NormalBufferItem : Item, IAfterItemParse, ILuaScript
    {
        [FieldOrder(5), DisplayName("名稱")]
        public string Name;

        /// <summary>
        /// The text shown, with {0} for the amount, e.g. "每時辰回復{0}點生命".
        /// </summary>
        [FieldOrder(10), DisplayName("描述")]
        public string Description;

        [FieldOrder(15), DisplayName("圖片")]
        public string IconName;

        [FieldOrder(20), DisplayName("數值")]
        [FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
        public EnumArray<CharacterProperty, int> Property = new EnumArray<CharacterProperty, int>();

        /// <summary>
        /// Hours the buff lasts.
        /// </summary>
        [FieldOrder(25), DisplayName("持續時間")]
        public int TotalTime;

        /// <summary>
        /// 1: Property is added every hour the buff lasts.
        /// </summary>
        [FieldOrder(30), DisplayName("觸發時機")]
        public int TriggerTime;

        [FieldOrder(35), DisplayName("優先度")]
        [FieldConverter(typeof(EnumConverter<BufferOrder>))]
        public BufferOrder Order { get; set; }

        /// <summary>
        /// The script file; empty means the Id, "0" means none.
        /// </summary>
        [FieldOrder(40), DisplayName("事件檔案")]
        public string luaFileId;

        [FieldHidden]
        public Sprite Icon { get; private set; }

        [FieldHidden]
        public string LuaCode { get; private set; }

        [FieldHidden]
        public List<string> LuaArgs { get; private set; } = new List<string>();

        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            if (!IconName.IsNullOrEmpty())
            {
                Icon = res.Load<Sprite>(string.Format(GameConfig.BufferIconPath, IconName));
            }
            var fileId = luaFileId.IsNullOrEmpty() ? Id : luaFileId;
            if (fileId != "0")
            {
                LuaCode = res.LoadString(GameConfig.NormalBuffScriptPath + fileId + ".txt");
            }
            if (Property == null)
            {
                Property = new EnumArray<CharacterProperty, int>();
            }
        }

        /// <summary>
        /// Adds Property once to the character (the unit's character when none is given), twice
        /// over when opposite.
        /// </summary>
        public void OnEvent(Character character, BattleUnit unit, bool opposite)
        {
            character = character ?? unit?.Character;
            if (character == null)
            {
                return;
            }
            foreach (var pair in Property)
            {
                if (pair.Value != 0)
                {
                    character.AddProperty(pair.Key, opposite ? pair.Value * 2 : pair.Value);
                }
            }
        }

        public override string ToString()
        {
            return Id + " " + Name;
        }
    }
}
