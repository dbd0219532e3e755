namespace Fenratro.Battle
{
    /// <summary>
    /// A property of a battle unit; its number is shared with CharacterProperty.
    /// </summary>
    public enum BattleProperty
    {
        // Numbers are shared with CharacterProperty and name the "CharacterProperty{n}" strings.
        HP = 1,
        MP = 2,
        AP = 5,
        SkillRangeAdd = 6,

        // WgUnitInformation shows ten consecutive properties from ATK. Only the names used are
        // known; the rest are placeholders.
        ATK = 301,
        Reserved302 = 302,
        Reserved303 = 303,
        Reserved304 = 304,
        Critical = 305,
        Release = 306,
        Combo = 307,
        CounterAttack = 308,
        Reserved309 = 309,
        Reserved310 = 310,

        // Debuffs, the highest values: WgBuffers walks Injured to 410 and takes sprite (value - 400).
        // 409 and 410 are placeholders for the two that no file names.
        Injured = 400,
        Wounded = 401,
        Poisoned = 402,
        Sealed = 403,
        Frozen = 404,
        Dazed = 405,
        Sprained = 406,
        Confused = 407,
        Cramped = 408,
        Reserved409 = 409,
        Reserved410 = 410,
    }
}
