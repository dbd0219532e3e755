/*
 * Holds one skill record read from a data table and adapts it at runtime. Each setter below raises
 * a change notification only when the value differs. After the table is parsed, OnAfterItemParse
 * turns ID columns into linked items, loads the skill's Lua script text and icon sprite, and keeps
 * the data provider for later buffer lookups. The class is registered as MoonSharp user data, so
 * Lua code can call its public methods such as AddBuffer, RemoveBuffer and ChangeSelector.
 * GetNodeAfterLua clones the item and fires BeginBattle on a temporary BattleUnit that carries the
 * clone in a BattleBuffer, then returns that clone.
 */
using FileHelpers;
using Fenratro.Battle;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.Data
{
    /// <summary>
    /// 技能表
    /// </summary>
    [MoonSharp.Interpreter.MoonSharpUserDataAttribute]
    public class SkillNodeItem : Item, ISkillNode, IBaseData, IAfterItemParse, ILuaScript, ICloneable
    {
        #region --- Field ---
        [Segment("共通")]
        [FieldOrder(10), DisplayName("名稱")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // The static string.Equals accepts null on either side, so a null-to-null
                // assignment returns here and raises no change event; the other string setters
                // follow the same rule.
                if (string.Equals(name, value))
                {
                    return;
                }
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        private string name;

        [FieldOrder(11), DisplayName("描述")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (string.Equals(description, value))
                {
                    return;
                }
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        private string description;

        [FieldOrder(12), DisplayName("所需經驗")]
        public int NeedExp { get { return needExp; } set { if (needExp == value) { return; } needExp = value; OnPropertyChanged(nameof(NeedExp)); } }
        /// <summary>
        /// Starts at 1 for instances built in code, such as the new item in Clone, until a value is
        /// copied or assigned.
        /// </summary>
        private int needExp = 1;

        [FieldOrder(13), DisplayName("圖片名稱")]
        public string IconName
        {
            get
            {
                return iconName;
            }
            set
            {
                if (string.Equals(iconName, value))
                {
                    return;
                }
                iconName = value;
                OnPropertyChanged(nameof(IconName));
            }
        }
        private string iconName;

        /// <summary>
        /// Stored as a JSON list. After parsing, Talent conditions are linked through Value2 and
        /// InventoryItem conditions through Value1. This is a plain field, so replacing it raises
        /// no change event.
        /// </summary>
        [FieldOrder(14)]
        [Comment("人物數值 (武功 數值)\r\n擁有的天賦點 (天賦, 0, 天賦點ID)")]
        [DisplayName("學習條件")]
        [FieldConverter(typeof(JsonConverter<List<Condition>>))]
        public List<Condition> LearningCondition;

        [FieldOrder(15), DisplayName("技能類型")]
        public SkillNodeType Type { get { return type; } set { if (type == value) { return; } type = value; OnPropertyChanged(nameof(Type)); } }
        private SkillNodeType type;

        /// <summary>
        /// Parsed by an enum-to-int converter, so each key is a CharacterProperty and each value is
        /// the amount for that property.
        /// </summary>
        [FieldOrder(16), DisplayName("升級時所要加的數值")]
        [FieldConverter(typeof(EnumIntDictionaryConverter<CharacterProperty>))]
        public Dictionary<CharacterProperty, int> PropertyAddValue;

        [Segment("主動技")]
        [FieldOrder(20), DisplayName("擊退距離")]
        public float PushDistance { get { return pushDistance; } set { if (pushDistance == value) { return; } pushDistance = value; OnPropertyChanged(nameof(PushDistance)); } }
        private float pushDistance;

        [FieldOrder(21), DisplayName("動畫名稱")]
        public string AnimationName
        {
            get
            {
                return animationName;
            }
            set
            {
                if (string.Equals(animationName, value))
                {
                    return;
                }
                animationName = value;
                OnPropertyChanged(nameof(AnimationName));
            }
        }
        private string animationName;

        [FieldOrder(22), DisplayName("消耗 AP")]
        public int ActionPointCost { get { return actionPointCost; } set { if (actionPointCost == value) { return; } actionPointCost = value; OnPropertyChanged(nameof(ActionPointCost)); } }
        private int actionPointCost;

        [FieldOrder(23), DisplayName("消耗內力")]
        public int ManaCost { get { return manaCost; } set { if (manaCost == value) { return; } manaCost = value; OnPropertyChanged(nameof(ManaCost)); } }
        private int manaCost;

        [FieldOrder(24), DisplayName("影響單位")]
        public Affected AffectedType { get { return affectedType; } set { if (affectedType == value) { return; } affectedType = value; OnPropertyChanged(nameof(AffectedType)); } }
        /// <summary>
        /// Enemy is the target side when nothing else is assigned.
        /// </summary>
        private Affected affectedType = Affected.Enemy;

        [FieldOrder(25), DisplayName("傷害範圍")]
        [FieldConverter(typeof(SelectorConverter))]
        public UnitSelector Selector
        {
            get
            {
                return selector;
            }
            set
            {
                // The object casts force a reference comparison, so only a different selector
                // instance passes, even when an equality operator is defined for the selector
                // type.
                if ((object)selector == (object)value)
                {
                    return;
                }
                selector = value;
                // Range is read through Selector, so listeners of Range are notified whenever the
                // selector instance changes.
                OnPropertyChanged(nameof(Range));
                OnPropertyChanged(nameof(Selector));
            }
        }
        private UnitSelector selector;

        [FieldOrder(26), DisplayName("傷害公式 ID")]
        public string AttackFormulaId
        {
            get
            {
                return attackFormulaId;
            }
            set
            {
                if (string.Equals(attackFormulaId, value))
                {
                    return;
                }
                attackFormulaId = value;
                OnPropertyChanged(nameof(AttackFormulaId));
            }
        }
        private string attackFormulaId;

        /// <summary>
        /// Hidden from the table and filled by OnAfterItemParse from AttackFormulaId. It stays null
        /// when the ID is empty.
        /// </summary>
        [FieldHidden, Filter]
        public FormulaItem AttackFormula
        {
            get
            {
                return attackFormula;
            }
            set
            {
                if (attackFormula == value)
                {
                    return;
                }
                attackFormula = value;
                OnPropertyChanged(nameof(AttackFormula));
            }
        }
        private FormulaItem attackFormula;

        [FieldOrder(27), DisplayName("仇恨作用目標")]
        public AggroType AggroTarget { get { return aggroTarget; } set { if (aggroTarget == value) { return; } aggroTarget = value; OnPropertyChanged(nameof(AggroTarget)); } }
        [FieldOrder(28), DisplayName("仇恨值")]
        public int AggroValue { get { return aggroValue; } set { if (aggroValue == value) { return; } aggroValue = value; OnPropertyChanged(nameof(AggroValue)); } }

        private int aggroValue;
        private AggroType aggroTarget;

        /// <summary>
        /// The LinkTo attribute ties this buffer ID column to the buffer field below.
        /// </summary>
        [DisplayName("狀態效果")]
        [LinkTo(nameof(buffer))]
        [FieldOrder(29)]
        public string AttackBufferId;

        [FieldHiddenAttribute, Filter]
        public List<BufferItem> Buffer
        {
            get
            {
                return buffer;
            }
            set
            {
                if (buffer == value)
                {
                    return;
                }
                buffer = value;
                OnPropertyChanged(nameof(Buffer));
            }
        }
        /// <summary>
        /// This public field backs Buffer. AddBuffer, RemoveBuffer and Clone write to it directly,
        /// so those changes raise no Buffer notification.
        /// </summary>
        [FieldHidden, Filter]
        public List<BufferItem> buffer;

        [FieldOrder(30), DisplayName("是反擊")]
        [FieldConverter(typeof(IgnoreCastBoolConverter))]
        public bool IsCounter
        {
            get
            {
                return isCounter;
            }
            set
            {
                if (isCounter == value)
                {
                    return;
                }
                isCounter = value;
                OnPropertyChanged(nameof(IsCounter));
            }
        }
        private bool isCounter;

        [FieldOrder(31), DisplayName("基礎傷害")]
        public int BasicAttack { get { return basicAttack; } set { if (basicAttack == value) { return; } basicAttack = value; OnPropertyChanged(nameof(BasicAttack)); } }
        private int basicAttack;

        [FieldOrder(35), DisplayName("傷害類型")]
        public HurtType HurtType { get { return hurtType; } set { if (hurtType == value) { return; } hurtType = value; OnPropertyChanged(nameof(HurtType)); } }
        private HurtType hurtType;


        /// <summary>
        /// The display name gives the range as -1 (yin) to 1 (yang). The setter also notifies
        /// YinYangColor and YinYangText, which depend on this value.
        /// </summary>
        [FieldOrder(38), DisplayName("陰陽屬性值(陰(-1) ~ 陽(1))")]
        public float YinAndYang
        {
            get { return yinAndYang; }
            set
            {
                if (yinAndYang == value)
                {
                    return;
                }
                yinAndYang = value;
                OnPropertyChanged(nameof(YinYangColor));
                OnPropertyChanged(nameof(YinYangText));
                OnPropertyChanged(nameof(YinAndYang));
            }
        }
        private float yinAndYang;


        /// <summary>
        /// An empty value makes OnAfterItemParse load the script named after the item's own Id. "0"
        /// means no script is loaded. Any other value is used as the file name.
        /// </summary>
        [FieldOrder(40), DisplayName("強化檔案")]
        public string luaFileId;

        [FieldHiddenAttribute, Filter]
        public string LuaCode {
            get
            {
                return luaCode;
            }

            // The setter is protected, so the script text comes only from OnAfterItemParse, Clone
            // or subclasses.
            protected set
            {
                if (string.Equals(luaCode, value))
                {
                    return;
                }
                luaCode = value;
                OnPropertyChanged(nameof(LuaCode));
            }
        }

        private string luaCode;

        [FieldHiddenAttribute, Filter]
        public List<string> LuaArgs
        {
            get
            {
                return luaArgs;
            }

            private set
            {
                if (luaArgs == value)
                {
                    return;
                }
                luaArgs = value;
                OnPropertyChanged(nameof(LuaArgs));
            }
        }

        private List<string> luaArgs = new List<string>();

        /// <summary>
        /// The display name says this is filled only for passive skills. It links to the
        /// affectedSkill list below.
        /// </summary>
        [FieldOrder(50), DisplayName("影響招式(被動技才要填)")]
        [LinkTo(nameof(affectedSkill))]
        public string AffectedSkill;
        [FieldHidden, Filter]
        public List<SkillNodeItem> affectedSkill;
        #endregion

        [FieldHiddenAttribute, Filter]
        public float Range
        {
            // Reads through Selector, so Selector must be set before Range is read.
            get
            {
                return Selector.Range;
            }
        }

        /// <summary>
        /// Returns default(T) for any propName, for example 0 when T is int or null when T is a
        /// class.
        /// </summary>
        public T GetEventValue<T>(string propName)
        {
            return default(T);
        }

        #region --- Filter ---
        [FieldHiddenAttribute, Filter, DisplayName("隸屬於哪本書")]
        public SkillTreeItem Parent
        {
            get
            {
                return parent;
            }
            set
            {
                if (parent == value)
                {
                    return;
                }
                parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }
        private SkillTreeItem parent;
        
        /// <summary>
        /// Set in OnAfterItemParse and copied by Clone. AddBuffer needs it to resolve buffer IDs,
        /// so it only works on a parsed item or a clone of one.
        /// </summary>
        [Filter, FieldHidden]
        protected IDataProvider data;

        [FieldHiddenAttribute, Filter]
        Dictionary<string, object> eventValue;

        [FieldHiddenAttribute, Filter]
        public Sprite Icon
        {
            get
            {
                return icon;
            }

            private set
            {
                if (icon == value)
                {
                    return;
                }
                icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        private Sprite icon;

        [FieldHiddenAttribute, Filter]
        public BufferOrder Order => BufferOrder.Zero;
        #endregion

        /// <summary>
        /// Must run after the whole table set is loaded, since it looks up talents, inventory items
        /// and formulas by ID through data.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            this.data = data;
            // A null or empty condition list skips all linking.
            if (this.LearningCondition != null && this.LearningCondition.Count > 0)
            {
                foreach (var cond in LearningCondition)
                {
                    if (cond.Type == ConditionType.Talent)
                    {
                        // Talent conditions keep the talent ID in Value2.
                        var talent = data.Get<TalentItem>(cond.Value2);
                        cond.SetItem(talent);
                    }
                    if (cond.Type == ConditionType.InventoryItem)
                    {
                        // Inventory conditions keep the item ID in Value1.
                        var item = data.Get<InventoryItem>(cond.Value1);
                        cond.SetItem(item);
                    }
                }
            }

            if (!AttackFormulaId.IsNullOrEmpty())
            {
                AttackFormula = data.Get<FormulaItem>(AttackFormulaId);
            }


            // Example: with luaFileId empty and Id "S01", fileId becomes "S01". With luaFileId
            // "0", fileId stays empty and no script is loaded. With "S99", that file is used.
            var fileId = string.Empty;
            if (luaFileId.IsNullOrEmpty())
            {
                fileId = Id;
            }
            else
            {
                if (!luaFileId.Equals("0"))
                {
                    fileId = luaFileId;
                }
            }
            if (!fileId.IsNullOrEmpty())
            {
                // The path is GameConfig.SkillScriptPath followed by fileId and ".txt". For fileId
                // "S01" it ends in "S01.txt".
                LuaCode = res.LoadString(GameConfig.SkillScriptPath + fileId + ".txt");
            }

            // Returning here ends the method, so any later step must be placed before this check
            // or it will be skipped for items without an icon.
            if (IconName.IsNullOrEmpty())
            {
                return;
            }

            // SkillIconPath is used as a format string, with IconName substituted for its
            // placeholder.
            Icon = res.Load<Sprite>(string.Format(GameConfig.SkillIconPath, IconName));
        }

        /// <summary>
        /// CopyMemberTo handles the general members. Icon, Id, LuaCode and data are then assigned
        /// explicitly, since their setters are private or protected or they are kept in a protected
        /// field.
        /// </summary>
        public object Clone()
        {
            SkillNodeItem clone = new SkillNodeItem();
            this.CopyMemberTo(clone);
            clone.Icon = this.Icon;
            clone.Id = this.Id;
            clone.LuaCode = this.LuaCode;
            // A non-empty list is duplicated, so AddBuffer and RemoveBuffer on the clone do not
            // change this item's list. The BufferItem elements themselves are not copied.
            // Otherwise clone.buffer keeps whatever CopyMemberTo left in it.
            if (buffer.HasData())
            {
                clone.buffer = new List<BufferItem>(buffer);
            }
            clone.data = this.data;
            return clone;
        }

        /// <summary>
        /// Always returns a new list, which is empty when there are no conditions of the given
        /// type. The Condition objects in it are the same instances held in LearningCondition.
        /// </summary>
        public List<Condition> GetLearn(ConditionType type)
        {
            List<Condition> condItem = new List<Condition>();
            if (LearningCondition != null && LearningCondition.Count > 0)
            {
                foreach (var cond in LearningCondition.Where(condition => condition.Type.Equals(type)).ToList())
                {
                    condItem.Add(cond);
                }
            }     
            return condItem;
        }

        public bool HasBuffer()
        {
            // Null and empty lists both count as having no buffer.
            return Buffer != null && Buffer.Count > 0;
        }

        public override string ToString()
        {
            // Returns Name as it is, including null when no name was set.
            return Name;
        }

        /// <summary>
        /// 新增BUFF
        /// </summary>
        /// <param name="id"></param>
        public void AddBuff(string id)
        {
            // Another name for AddBuffer, so Lua scripts can call either one.
            AddBuffer(id);
        }

        /// <summary>
        /// 新增BUFF
        /// </summary>
        /// <param name="id"></param>
        public void AddBuffer(string id)
        {

            // An empty ID is logged together with luaFileId so the script that sent it can be
            // found, and nothing is added.
            if (id.IsNullOrEmpty())
            {
                Logger.Log(GetType().Name + "Lua  " + luaFileId + "  空BUFF?", Logger.LogLevel.MESSAGE, "white");
                return;
            }
            // Creates a fresh list when buffer holds no data, so the Add below never runs on null.
            if (!buffer.HasData()) {
                buffer = new List<BufferItem>();
            }

            // data is null unless OnAfterItemParse ran on this item or it was cloned from one that
            // did.
            var _buff = data.Get<BufferItem>(id);
            // An ID that resolves to nothing is ignored without a log entry.
            if (_buff != null) {
                // Duplicates are checked by Id, so AddBuffer("B1") called twice leaves a single B1
                // entry.
                if (buffer.FindIndex((b) => { return b.Id.Equals(_buff.Id); }) == -1) {
                    buffer.Add(_buff);
                }
            } 
        }

        /// <summary>
        /// 移除BUFF
        /// </summary>
        /// <param name="buffId"></param>
        public void RemoveBuffer(string buffId)
        {
            if (buffId.IsNullOrEmpty())
            {
                Logger.Log("SkillNodeItem(" + Id + ") Lua  " + luaFileId + " 空 BUFF ??", Logger.LogLevel.MESSAGE, "white");
                return;
            }
            if (buffer.HasData())
            {
                // Only the first entry whose Id matches is removed. Since AddBuffer rejects
                // duplicates, that is normally the only one.
                var index = buffer.FindIndex((buff) => { return buff.Id == buffId; });

                if (index >= 0)
                {
                    buffer.RemoveAt(index);
                    Logger.Log("移除 BuffId = " + buffId, Logger.LogLevel.MESSAGE, "white");
                }
            }
        }

        /// <summary>
        /// 切換技能(試專用)
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="range"></param>
        /// <param name="radius"></param>
        /// <param name="direction"></param>
        /// <param name="degree"></param>
        public void ChangeSelector(string selector, float range, float radius = 0f, float direction = 0f, float degree = 0f)
        {
            // Each selector accepts a long and a short name, for example "circle" or
            // "CircleSelector". The meaning of the numeric arguments depends on the selector type.
            // Example: ChangeSelector("rect", 1, 5, 90, 2) gives MinLength 1, MaxLength 5,
            // Direction 90 and Width 2. An unknown name falls through to default and leaves
            // Selector unchanged.
            switch (selector)
            {
                case "UnitSelector":
                case "single":
                    // Assigning through the Selector property raises both the Range and Selector
                    // notifications.
                    this.Selector = new UnitSelector()
                    {
                        Range = range,
                        MinRange = radius
                    };
                    break;

                case "UnitAirSelector":
                case "air":
                    this.Selector = new UnitAirSelector()
                    {
                        Range = range,
                        MinRange = radius
                    };
                    break;

                case "CircleSelector":
                case "circle":
                    // For a circle, range becomes MinRange and radius becomes MaxRadius, so the
                    // argument roles differ from the single-target case above.
                    this.Selector = new CircleSelector()
                    {
                        MinRange = range,
                        MaxRadius = radius
                    };
                    break;

                case "SegmentSelector":
                case "segment":
                    this.Selector = new SegmentSelector()
                    {
                        MinRange = range,
                        MaxRadius = radius,
                        Direction = direction,
                        Degree = degree
                    };
                    break;

                case "RectangleSelector":
                case "rect":
                    this.Selector = new RectangleSelector()
                    {
                        MinLength = range,
                        MaxLength = radius,
                        Direction = direction,
                        Width = degree
                    };
                    break;

                case "MoveSelector":
                case "move":
                    // Only range is used here. radius, direction and degree are ignored.
                    this.Selector = new MoveSelector()
                    {
                        Range = range,
                    };
                    break;

                case "ChargeSelector":
                case "charge":
                    this.Selector = new ChargeSelector()
                    {
                        MinLength = range,
                        MaxLength = radius,
                        Direction = direction,
                        Width = degree
                    };
                    break;
                case "MovableCircleSelector":
                case "moveCircle":
                    this.Selector = new MovableCircleSelector()
                    {
                        MinRadius = range,
                        MaxRadius = radius
                    };
                    break;
                case "BlinkSelector":
                case "blink":
                    this.Selector = new BlinkSelector()
                    {
                        Range = range,
                        MinRange = radius
                    };
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Lua 增幅
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public SkillNodeItem GetNodeAfterLua(Character model)
        {
            // Works on a clone so script changes to buffers or the selector land on the copy and
            // not on the shared table item. The clone's buffer list is separate only when this
            // item's list was non-empty.
            SkillNodeItem skill = this.Clone() as SkillNodeItem;
            // Without script text, the plain clone is returned and no BattleUnit is built.
            if (skill.LuaCode.IsNullOrEmpty() == false)
            {
                // A temporary unit built from the character, with the character's inventory
                // assigned to it.
                BattleUnit buttleModel = new BattleUnit(model)
                {
                    Inventory = model.Inventory,
                };

                // The cloned skill is wrapped in a BattleBuffer and added to the temporary unit
                // before the event is fired.
                var luaBuffer = new BattleBuffer(skill);
                buttleModel.Buffer.Add(luaBuffer);
                // Fires BeginBattle on the temporary unit. The clone, with whatever changes that
                // event made, is then returned.
                buttleModel.OnEvent(BattleEventType.BeginBattle);
            }
            return skill;
        }


    }
}
