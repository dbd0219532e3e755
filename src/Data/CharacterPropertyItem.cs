using System.Collections.Generic;
using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// The template a character is made from (CharacterFactory): stats, level, starting skill
    /// books, equipment, bag and talents, and the values an NPC's character takes from it.
    /// </summary>
    [DelimitedRecord("\t")]
    public class CharacterPropertyItem : Item, IAfterItemParse
    {
        [FieldOrder(5), DisplayName("描述")]
        public string Desc;

        [FieldOrder(10), DisplayName("預設稱號")]
        public string DefaultNicknameID;

        [FieldOrder(15), DisplayName("持武器方式")]
        [FieldConverter(typeof(EnumConverter<TakeWeaponMode>))]
        public TakeWeaponMode TakeWeaponMode;

        /// <summary>
        /// The battle AI script, GameConfig.BattleAIScriptPath + id + ".txt".
        /// </summary>
        [FieldOrder(20), DisplayName("戰鬥特性")]
        public string BattleCharacteristicId;

        [FieldOrder(25), DisplayName("等級")]
        public int Level = 1;

        /// <summary>
        /// Starting stats, e.g. "(MaxHP,300)(HP,300)(Physique,20)".
        /// </summary>
        [FieldOrder(30), DisplayName("數值")]
        [FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
        public EnumArray<CharacterProperty, int> Property;

        /// <summary>
        /// DefaultSkillItem ids, e.g. "ds001,ds002"; the last inner-art book becomes the current
        /// inner art.
        /// </summary>
        [FieldOrder(35), DisplayName("預設武學")]
        [LinkTo(nameof(DefaultSkill))]
        public string DefaultSkillId;

        [FieldHidden]
        public List<DefaultSkillItem> DefaultSkill;

        /// <summary>
        /// Item id per slot, e.g. "(MajorWeapon,wp001)(Cloth,ar001)".
        /// </summary>
        [FieldOrder(40), DisplayName("裝備")]
        [FieldConverter(typeof(EquipDictionaryConverter))]
        public Dictionary<EquipType, string> Equip;

        /// <summary>
        /// Item id to count, e.g. "(it001,2)(it002,1)".
        /// </summary>
        [FieldOrder(45), DisplayName("背包")]
        [FieldConverter(typeof(StringDictionaryConverter))]
        public Dictionary<string, int> Inventory;

        [FieldOrder(50), DisplayName("預設天賦")]
        [LinkTo(nameof(DefaultTalent))]
        public string DefaultTalentId;

        [FieldHidden]
        public DefaultTalentItem DefaultTalent;

        /// <summary>
        /// Hours before a defeated NPC comes back, a random value in min to max, e.g. "24,48".
        /// </summary>
        [FieldOrder(55), DisplayName("重生時間")]
        [FieldConverter(typeof(ValueTupleIntConverter))]
        public (int min, int max) ResetRange;

        /// <summary>
        /// Hours before an item taken from this character is restocked.
        /// </summary>
        [FieldOrder(60), DisplayName("補貨間隔")]
        public int ReplenushInterval;

        [FieldOrder(65), DisplayName("動作對應")]
        [LinkTo(nameof(AnimationMapping))]
        public string AnimationMappingId;

        [FieldHidden]
        public AnimationMappingItem AnimationMapping;

        [FieldOrder(70), DisplayName("生物種類")]
        [FieldConverter(typeof(EnumConverter<CreatureType>))]
        public CreatureType CreatureType;

        /// <summary>
        /// The level-up, experience and weight formulas of characters made from this template.
        /// </summary>
        [FieldHidden]
        public CharacterFormulas LevelFormula;

        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            LevelFormula = new CharacterFormulas(data);
        }
    }
}
