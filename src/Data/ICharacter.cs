using System.ComponentModel;

namespace Fenratro.Data
{
    /// <summary>
    /// A character as the views, the flow nodes and Lua see it: who it is, how it looks, its stats,
    /// equipment and skills. Raises PropertyChanged with the name of the member that changed.
    /// </summary>
    public interface ICharacter : INotifyPropertyChanged
    {
        string Id { get; }

        string Name { get; }

        string AppearanceID { get; }

        Gender Gender { get; }

        TakeWeaponMode TakeWeaponMode { get; }

        CharacterPropertyArray Data { get; }

        CharacterEquipArray Equip { get; }

        LearnedSkillTree SkillTree { get; }

        /// <summary>
        /// The inner art in use, or null.
        /// </summary>
        ISkillTree CurrentNeiGong { get; }

        /// <summary>
        /// Adds value to a stat: to its Base, or to its Extra when isExtra.
        /// </summary>
        void AddProperty(CharacterProperty property, int value, bool isExtra = false);
    }
}
