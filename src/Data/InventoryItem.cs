using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// What every item row has: name, description, type, quality level and icon. The rows live in
    /// the tables of the subclasses (EquipInventoryItem, NormalInventoryItem, SkillTreeItem), and
    /// Get&lt;InventoryItem&gt; finds an id in any of them.
    /// </summary>
    [Hidden]
    [DelimitedRecord("\t")]
    public abstract class InventoryItem : Item, IAfterItemParse
    {
        private string name;
        private string description;
        private InventoryType type;
        private InventoryLevel level;
        private string imageName;
        private Sprite icon;

        [FieldOrder(5), DisplayName("名稱")]
        public string Name
        {
            get { return name; }
            set
            {
                if (string.Equals(name, value))
                {
                    return;
                }
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        [FieldOrder(10), DisplayName("描述")]
        public string Description
        {
            get { return description; }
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

        /// <summary>
        /// The hundreds digit is the group (ParentType), e.g. 104 is a kind of weapon.
        /// </summary>
        [FieldOrder(15), DisplayName("類型")]
        [FieldConverter(typeof(EnumConverter<InventoryType>))]
        public InventoryType Type
        {
            get { return type; }
            set
            {
                if (type == value)
                {
                    return;
                }
                type = value;
                OnPropertyChanged(nameof(ParentType));
                OnPropertyChanged(nameof(Type));
            }
        }

        [FieldOrder(20), DisplayName("品級")]
        [FieldConverter(typeof(EnumConverter<InventoryLevel>))]
        public InventoryLevel Level
        {
            get { return level; }
            set
            {
                if (level == value)
                {
                    return;
                }
                level = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        /// <summary>
        /// The icon file, GameConfig.IconPath with this name.
        /// </summary>
        [FieldOrder(25), DisplayName("圖片名稱")]
        public string ImageName
        {
            get { return imageName; }
            set
            {
                if (string.Equals(imageName, value))
                {
                    return;
                }
                imageName = value;
                OnPropertyChanged(nameof(ImageName));
            }
        }

        /// <summary>
        /// The group of Type: its hundreds digit, e.g. 104 gives 1.
        /// </summary>
        [FieldHidden]
        public InventoryType ParentType => (InventoryType)((int)Type / 100);

        [FieldHidden]
        public Sprite Icon
        {
            get { return icon; }
            protected set
            {
                if (icon == value)
                {
                    return;
                }
                icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        /// <summary>
        /// Loads the icon named by ImageName.
        /// </summary>
        public virtual void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            if (!ImageName.IsNullOrEmpty())
            {
                Icon = res.Load<Sprite>(string.Format(GameConfig.IconPath, ImageName));
            }
        }

        public override string ToString()
        {
            return Id + " " + Name;
        }
    }
}
