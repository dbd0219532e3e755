/*
 * Holds one tab-delimited nickname record that FileHelpers fills column by column in FieldOrder
 * order, leaving the FieldHidden members out of the columns. After parsing, OnAfterItemParse loads
 * the Lua script text named by luaFileId and snapshots the runtime flags isNew and isAvailable.
 * Reset later puts those two flags back to that snapshot. Every property setter returns early when
 * the new value equals the old one, so OnPropertyChanged fires only on a real change.
 */
using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;
using System;
using System.Collections.Generic;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class NicknameItem : Item, IResettable, IAfterItemParse, ILuaScript
    {
        public NicknameItem()
        {
        }

        [FieldOrder(5)]
        [DisplayName("稱號名稱")]
        public string Name
        {
            get => _Name;
            set
            {
                if (string.Equals(_Name, value))
                {
                    return;
                }
                _Name = value;
                OnPropertyChanged();
            }
        }
        private string _Name;

        [FieldOrder(10)]
        [DisplayName("稱號描述")]
        public string Description
        {
            get => _Description;
            set
            {
                if (string.Equals(_Description, value))
                {
                    return;
                }
                _Description = value;
                OnPropertyChanged();
            }
        }
        private string _Description;

        /// <summary>
        /// Converted from one column by EnumIntArrayConverter keyed on CharacterProperty. The
        /// setter notifies only when == reports a different value.
        /// </summary>
        [FieldOrder(15)]
        [DisplayName("稱號效果")]
        [FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
        public EnumArray<CharacterProperty, int> Effect
        {
            get => _Effect;
            set
            {
                if (_Effect == value)
                {
                    return;
                }
                _Effect = value;
                OnPropertyChanged();
            }
        }
        private EnumArray<CharacterProperty, int> _Effect;

        /// <value>專屬於誰，如果是空的，表示所有人都可以</value>
        [FieldOrder(20)]
        [DisplayName("稱號專屬 (不填表示共用稱號)")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> OnlyAvailableFor
        {
            get => _OnlyAvailableFor;
            set
            {
                // List<T> has no == overload, so this compares references. Assigning a new list
                // with the same names still notifies, while Add or Remove on the current list does
                // not.
                if (_OnlyAvailableFor == value)
                {
                    return;
                }
                _OnlyAvailableFor = value;
                OnPropertyChanged();
            }
        }
        private List<string> _OnlyAvailableFor;

        /// <summary>
        /// Names the script file for this record. OnAfterItemParse treats null, empty and "0"
        /// alike, as no script.
        /// </summary>
        [FieldOrder(40)]
        [DisplayName("事件檔案")]
        public string luaFileId;

        /// <summary>
        /// 不可以直接讀Lua Code
        /// </summary>
        [FieldHidden]
        public string LuaCode
        {
            get => _LuaCode;
            set
            {
                if (string.Equals(_LuaCode, value))
                {
                    return;
                }
                _LuaCode = value;
                OnPropertyChanged();
            }
        }
        private string _LuaCode;

        [FieldHidden]
        public List<string> LuaArgs
        {
            get => _LuaArgs;
            set
            {
                if (_LuaArgs == value)
                {
                    return;
                }
                _LuaArgs = value;
                OnPropertyChanged();
            }
        }
        private List<string> _LuaArgs;

        [FieldHidden]
        public BufferOrder Order
        {
            get => _Order;
            set
            {
                if (_Order == value)
                {
                    return;
                }
                _Order = value;
                OnPropertyChanged();
            }
        }
        private BufferOrder _Order;

        /// <summary>
        /// Hidden from the columns and initialised to true, so OnAfterItemParse snapshots true
        /// unless something sets it earlier.
        /// </summary>
        [FieldHidden]
        public bool isNew
        {
            get => _isNew;
            set
            {
                if (_isNew == value)
                {
                    return;
                }
                _isNew = value;
                OnPropertyChanged();
            }
        }
        private bool _isNew = true;

        [FieldHidden]
        public bool isAvailable
        {
            get => _isAvailable;
            set
            {
                if (_isAvailable == value)
                {
                    return;
                }
                _isAvailable = value;
                OnPropertyChanged();
            }
        }
        private bool _isAvailable;

        /// <summary>
        /// Must run before Reset. Until it does, both original fields hold false, and Reset would
        /// clear the flags.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            // Example: luaFileId "12" loads the text at GameConfig.NickNameScriptPath + "12.txt"
            // into LuaCode. For null, empty or "0", LuaCode keeps whatever it already held.
            if (!string.IsNullOrEmpty(luaFileId) && luaFileId != "0")
            {
                this.LuaCode = res.LoadString(GameConfig.NickNameScriptPath + luaFileId + ".txt");
            }
            originalIsNew = isNew;
            originalIsAvailable = isAvailable;
        }

        [FieldHidden]
        private bool originalIsNew;

        [FieldHidden]
        private bool originalIsAvailable;

        /// <summary>
        /// Restores only isNew and isAvailable; Name, Effect, LuaCode and the rest keep their
        /// current values. Because it goes through the setters, a listener hears only about a flag
        /// that actually changes back.
        /// </summary>
        public void Reset()
        {
            isNew = originalIsNew;
            isAvailable = originalIsAvailable;
        }
    }
}
