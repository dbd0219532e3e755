namespace Fenratro.Data
{
    /// <summary>
    /// A property of a character; its number is shared with BattleProperty.
    /// </summary>
    public enum CharacterProperty
    {
        // Numbers are shared with BattleProperty and name the "CharacterProperty{n}" strings.
        HP = 1,
        MP = 2,
        MaxHP = 3,
        MaxMP = 4,

        Physique = 101,
        Intelligence = 102,
        Neigong = 103,
        Qinggong = 104,

        Friendship = 201,
        Moral = 202,
        Money = 203,
        CurrentNeiGongID = 204,
        Counter = 205,

        // The ten public properties that WgCharacterProperty lists from 301 (the same as
        // BattleProperty ATK to ATK+9). Only the names BattleProperty uses are known; the rest are
        // placeholders.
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

        // Debuffs kept between battles, at the numbers of the same BattleProperty debuffs.
        Injured = 400,
        Wounded = 401,
        Poisoned = 402,
        Sealed = 403,
    }
}
