namespace Fenratro.Data
{
    /// <summary>
    /// An item type: a group below 100, or a type code whose hundreds digit is its group.
    /// </summary>
    public enum InventoryType
    {
        None = 0,

        // Groups: an item type divided by 100 gives its group.
        Weapon = 1,
        Armor = 2,
        Book = 3,
        Medicine = 4,
        Poison = 5,
        Food = 6,
        Forge = 7,
        Stuff = 8,

        // Inventory tabs that show two groups, or the quest items.
        Medicine_Food = 9,
        Poison_Forge = 10,
        QuestStuff = 11,

        // Weapons, in the order of the weapon sub-tabs (TypePlayerInventoryController.Filter).
        Fist_Weapon = 101,
        Leg_Weapon = 102,
        Sword_Weapon = 103,
        Blade_Weapon = 104,
        Spear_Weapon = 105,
        Stick_Weapon = 106,
        Bow_Weapon = 107,
        Dagger_Weapon = 109,

        Jewelry_Armor = 202,
        Fashion_Armor = 203,

        // Books 301 to 307 follow BookFilter (All to Neigong); the "Other" tab takes the range from
        // Qinggong_Book to Narrative_Words_Book.
        Fight_Book = 301,
        Sword_Book = 302,
        Blade_Book = 303,
        Spear_Book = 304,
        Arrow_Book = 305,
        Short_Book = 306,
        Neigong_Book = 307,
        Qinggong_Book = 308,
        Bladeweapon_Book = 309,
        Polearmweapon_Book = 310,
        Specialweapon_Book = 311,
        Hiddenweapon_Book = 312,
        Narrative_Words_Book = 318,

        Drug_Medicine = 401,
        Herbs_Medicine = 402,

        Smear_Poison = 502,
        Grass_Poison = 503,
    }
}
