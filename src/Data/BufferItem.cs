/*
 * Defines a battle buff record read from a data table: most properties are columns ordered by
 * FieldOrder, while FieldHidden ones such as Duration, Icon, LuaCode and LuaArgs are not read from
 * the row. After parsing, OnAfterItemParse loads the icon sprite and the buff's Lua script text
 * and makes sure Property is non-null. In battle, OnStartEvent and OnEndEvent add and then remove
 * Property's stat changes for Continued buffs, while OnEvent applies them on each call for other
 * timings and counts Duration down. All three share UnitValueChange, which turns each Property
 * entry into a flat or percent-based delta.
 */
using Fenratro.Battle;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// MoonSharpUserData exposes instances of this class to MoonSharp Lua scripts as userdata.
    /// </summary>
    [MoonSharpUserData]
    public class BufferItem : Item, IAfterItemParse, ILuaScript, ICloneable
    {
        [DisplayName("名稱")]
        [FileHelpers.FieldOrder(5)]
        public string Name
        {
            get { return nameField; }
            set
            {
                // Comparing first means that assigning the same value raises no PropertyChanged;
                // every setter in this class follows the same pattern.
                if (string.Equals(nameField, value))
                {
                    return;
                }
                nameField = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        [DisplayName("描述")]
        [FileHelpers.FieldOrder(10)]
        public string Desc
        {
            get { return descField; }
            set
            {
                if (string.Equals(descField, value))
                {
                    return;
                }
                descField = value;
                OnPropertyChanged(nameof(Desc));
            }
        }
        [DisplayName("優先度")]
        [FileHelpers.FieldOrder(12)]
        [FileHelpers.FieldConverter(typeof(EnumConverter<BufferOrder>))]
        public BufferOrder Order
        {
            get { return orderField; }
            set
            {
                if (orderField == value)
                {
                    return;
                }
                orderField = value;
                OnPropertyChanged(nameof(Order));
            }
        }
        [DisplayName("圖片")]
        [FileHelpers.FieldOrder(15)]
        public string IconName
        {
            get { return iconNameField; }
            set
            {
                if (string.Equals(iconNameField, value))
                {
                    return;
                }
                iconNameField = value;
                OnPropertyChanged(nameof(IconName));
            }
        }
        /// <summary>
        /// Timimg picks the path in the battle hooks: Continued buffs change stats only in
        /// OnStartEvent and OnEndEvent, any other value changes them in OnEvent, and only Unlimited
        /// keeps Duration from counting down.
        /// </summary>
        [DisplayName("狀態持續類別")]
        [FileHelpers.FieldOrder(20)]
        [FileHelpers.FieldConverter(typeof(EnumConverter<BufferTimimg>))]
        public BufferTimimg Timimg
        {
            get { return timimgField; }
            set
            {
                if (timimgField == value)
                {
                    return;
                }
                timimgField = value;
                OnPropertyChanged(nameof(Timimg));
            }
        }
        [DisplayName("隱藏BUFF")]
        [FileHelpers.FieldOrder(25)]
        public bool Visible
        {
            get { return visibleField; }
            set
            {
                if (visibleField == value)
                {
                    return;
                }
                visibleField = value;
                OnPropertyChanged(nameof(Visible));
            }
        }
        [DisplayName("次數")]
        [FileHelpers.FieldOrder(30)]
        public int Times
        {
            get { return timesField; }
            set
            {
                if (timesField == value)
                {
                    return;
                }
                timesField = value;
                OnPropertyChanged(nameof(Times));
            }
        }
        [DisplayName("可堆疊回合 沒有就覆蓋")]
        [FileHelpers.FieldOrder(35)]
        public bool Stackable
        {
            get { return stackableField; }
            set
            {
                if (stackableField == value)
                {
                    return;
                }
                stackableField = value;
                OnPropertyChanged(nameof(Stackable));
            }
        }
        [DisplayName("堆疊最大最大次數")]
        [FileHelpers.FieldOrder(40)]
        public int MaxTimes
        {
            get { return maxTimesField; }
            set
            {
                if (maxTimesField == value)
                {
                    return;
                }
                maxTimesField = value;
                OnPropertyChanged(nameof(MaxTimes));
            }
        }
        /// <summary>
        /// Decides in UnitValueChange whether each Property value is a flat amount or a percentage
        /// of a base value.
        /// </summary>
        [DisplayName("計算方法")]
        [FileHelpers.FieldOrder(45)]
        [FileHelpers.FieldConverter(typeof(EnumConverter<ArithmeticType>))]
        public ArithmeticType Arithmetic
        {
            get { return arithmeticField; }
            set
            {
                if (arithmeticField == value)
                {
                    return;
                }
                arithmeticField = value;
                OnPropertyChanged(nameof(Arithmetic));
            }
        }
        /// <summary>
        /// Per-stat amounts parsed by EnumIntArrayConverter; entries of zero are skipped when
        /// effects are computed.
        /// </summary>
        [DisplayName("戰鬥數值")]
        [FileHelpers.FieldOrder(50)]
        [FileHelpers.FieldConverter(typeof(EnumIntArrayConverter<BattleProperty>))]
        public EnumArray<BattleProperty, int> Property
        {
            get { return propertyField; }
            set
            {
                if (propertyField == value)
                {
                    return;
                }
                propertyField = value;
                OnPropertyChanged(nameof(Property));
            }
        }
        /// <summary>
        /// Controls which script OnAfterItemParse loads: empty means the Id is used, "0" means no
        /// script is loaded, and any other text is the file name.
        /// </summary>
        [DisplayName("事件檔案")]
        [FileHelpers.FieldOrder(60)]
        public string LuafileId
        {
            get { return luafileIdField; }
            set
            {
                if (string.Equals(luafileIdField, value))
                {
                    return;
                }
                luafileIdField = value;
                OnPropertyChanged(nameof(LuafileId));
            }
        }

        /// <summary>
        /// Not read from the table; OnEvent lowers it by one per call unless Timimg is Unlimited,
        /// and Clone copies it.
        /// </summary>
        [FileHelpers.FieldHidden]
        [Filter]
        public int Duration
        {
            get { return durationField; }
            set
            {
                if (durationField == value)
                {
                    return;
                }
                durationField = value;
                OnPropertyChanged(nameof(Duration));
            }
        }
		
		/// <summary>
		/// The private setter means it is assigned only inside this class, by OnAfterItemParse from
		/// IconName or by Clone.
		/// </summary>
		[FileHelpers.FieldHidden]
        [Filter]
        public Sprite Icon
        {
            get { return iconField; }
            private set
            {
                if (iconField == value)
                {
                    return;
                }
                iconField = value;
                OnPropertyChanged(nameof(Icon));
            }
        }
		
		
        /// <summary>
        /// Holds the script text read in OnAfterItemParse; it keeps its previous value when no
        /// script file name is chosen.
        /// </summary>
        [FileHelpers.FieldHidden]
        [Filter]
        public string LuaCode
        {
            get { return luaCodeField; }
            set
            {
                if (string.Equals(luaCodeField, value))
                {
                    return;
                }
                luaCodeField = value;
                OnPropertyChanged(nameof(LuaCode));
            }
        }
        /// <summary>
        /// The private setter stops outside code from replacing the list, though its contents can
        /// still be changed through the getter; Clone hands the same instance to the copy.
        /// </summary>
        [FileHelpers.FieldHidden]
        [Filter]
        [FileHelpers.FieldConverter(typeof(StringListConverter))]
        public List<string> LuaArgs
        {
            get { return luaArgsField; }
            private set
            {
                if (luaArgsField == value)
                {
                    return;
                }
                luaArgsField = value;
                OnPropertyChanged(nameof(LuaArgs));
            }
        }

        /// <summary>
        /// Builds a new BufferItem by copying every table and runtime property through the setters.
        /// Property gets a new EnumArray built from the current one, while Icon and LuaArgs refer
        /// to the same objects as the source, so adding to the copy's LuaArgs also shows in the
        /// original. The buffevent field is not set on the copy.
        /// </summary>
        public object Clone()
        {
            BufferItem bufferItem = new BufferItem
            {
                Id = Id,
                Name = Name,
                Desc = Desc,
                Order = Order,
                IconName = IconName,
                Timimg = Timimg,
                Visible = Visible,
                Times = Times,
                Stackable = Stackable,
                MaxTimes = MaxTimes,
                Arithmetic = Arithmetic,
                Property = new EnumArray<BattleProperty, int>(Property),
                LuafileId = LuafileId,
                Duration = Duration,
                Icon = Icon,
                LuaCode = LuaCode,
                LuaArgs = LuaArgs,
            };
            return bufferItem;
        }

        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
			// load icon
			if (!IconName.IsNullOrEmpty())
            {
                // The sprite path is GameConfig.BufferIconPath with IconName formatted into it;
                // with no IconName, Icon keeps its current value.
                Icon = res.Load<Sprite>(string.Format(GameConfig.BufferIconPath, IconName));
            }
            // Choose the script name: for Id "B01" and an empty LuafileId this becomes "B01", so
            // the text is read from GameConfig.BattleBuffScriptPath + "B01.txt"; a LuafileId of
            // "0" leaves it empty and nothing is read.
            string luaFileName = string.Empty;
            if (LuafileId.IsNullOrEmpty())
            {
                luaFileName = Id;
            }
            else if (!LuafileId.Equals("0"))
            {
                luaFileName = LuafileId;
            }
            // 讀取Lua檔案
            if (!luaFileName.IsNullOrEmpty())
            {
                LuaCode = res.LoadString(GameConfig.BattleBuffScriptPath + luaFileName + ".txt");
            }
            // If Property ended up null after parsing, the foreach in UnitValueChange would throw,
            // so an empty EnumArray is put in place.
            if (Property == null)
            {
                Property = new EnumArray<BattleProperty, int>();
            }
        }

        private string nameField;
        private string descField;
        private BufferOrder orderField;
        private string iconNameField;
        private BufferTimimg timimgField;
        private bool visibleField;
        private int timesField;
        private bool stackableField;
        private int maxTimesField;
        private ArithmeticType arithmeticField;
        /// <summary>
        /// Starts as an empty EnumArray so Property is non-null even before parsing.
        /// </summary>
        private EnumArray<BattleProperty, int> propertyField = new EnumArray<BattleProperty, int>();
        private string luafileIdField;
        private int durationField;
        private Sprite iconField;
        private string luaCodeField;
        /// <summary>
        /// Starts as an empty list so LuaArgs is never null on a new item.
        /// </summary>
        private List<string> luaArgsField = new List<string>();

        /// <summary>
        /// For Continued buffs, adds each computed delta to the unit's matching stat through its
        /// indexer; other timings do nothing here.
        /// </summary>
        public void OnStartEvent(BattleUnit unit)
        {
            if (Timimg == BufferTimimg.Continued)
            {
                UnitValueChange(unit, out var change);
                foreach (var pair in change)
                {
                    unit[pair.Key] += pair.Value;
                }
            }
        }

        /// <summary>
        /// Undoes a Continued buff by computing the deltas again with reverse set and adding the
        /// negated values. The amounts are recomputed from the unit's values at this moment, not
        /// stored from OnStartEvent.
        /// </summary>
        public void OnEndEvent(BattleUnit unit)
        {
            if (Timimg == BufferTimimg.Continued)
            {
                UnitValueChange(unit, out var change, true);
                foreach (var pair in change)
                {
                    unit[pair.Key] += pair.Value;
                }
            }
        }

        /// <summary>
        /// Per-tick hook: non-Continued buffs apply their deltas now and return them, while
        /// Continued buffs return an empty dictionary because their stats were applied in
        /// OnStartEvent. Duration then drops by one unless the timing is Unlimited, for example
        /// from 3 to 2.
        /// </summary>
        public Dictionary<BattleProperty, int> OnEvent(BattleUnit unit)
        {
            Dictionary<BattleProperty, int> res = new Dictionary<BattleProperty, int>();
            if (Timimg != BufferTimimg.Continued)
            {
                UnitValueChange(unit, out res);
                foreach (var ret in res)
                {
                    unit[ret.Key] += ret.Value;
                }
            }
            if (Timimg != BufferTimimg.Unlimited)
            {
                Duration -= 1;
            }
            return res;
        }

        private void UnitValueChange(BattleUnit unit, out Dictionary<BattleProperty, int> dic, bool reverse = false)
        {
            // A fresh dictionary is built on every call, with one entry per non-zero Property
            // value.
            dic = new Dictionary<BattleProperty, int>();
            foreach (KeyValuePair<BattleProperty, int> keyValuePair in Property)
            {
                if (keyValuePair.Value == 0)
                {
                    continue;
                }
                int effect = keyValuePair.Value;

                // Percent mode scales by a base value: HP 10 with MaxHP 250 gives round(250 * 10 *
                // 0.01) = 25. Any other mode returns the value unchanged.
                Func<int, int, int> calc = (curValue, maxVaue) 
                    => Arithmetic == ArithmeticType.Percent ? Mathf.RoundToInt(maxVaue * curValue * 0.01f) : curValue;
                // HP, MP and AP take their percentage from the unit's maximum; any other stat uses
                // its own current value on the unit, so 10 percent of a stat at 80 gives 8.
                if (keyValuePair.Key == BattleProperty.HP)
                {
                    effect = calc(keyValuePair.Value, unit.MaxHP);
                }
                else if (keyValuePair.Key == BattleProperty.MP)
                {
                    effect = calc(keyValuePair.Value, unit.MaxMP);
                }
                else if (keyValuePair.Key == BattleProperty.AP)
                {
                    effect = calc(keyValuePair.Value, unit.MaxAP);
                }
                else
                {
                    effect = calc(keyValuePair.Value, unit[keyValuePair.Key]);
                }

                // reverse flips the sign so OnEndEvent applies the opposite change.
                int result = reverse ? -effect : effect;
                dic.Add(keyValuePair.Key, result);
            }
        }

		[FileHelpers.FieldHidden]
        [Filter]
        public Delegate buffevent;
    }
}
