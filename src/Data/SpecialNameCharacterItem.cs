/*
 * Maps a specially named character, given by surname and given name, to a Character template id
 * and a collection number read from a tab-delimited table. Setters raise PropertyChanged only on
 * real changes.
 */
using Fenratro.Resource;
using Fenratro.Utility;

namespace Fenratro.Data
{
    [FileHelpers.DelimitedRecord("\t")]
    public class SpecialNameCharacterItem : Item
    {
        private string surnameField;
        private string lastnameField;
        private int collectionIDField;

        [DisplayName("姓氏")]
        [FileHelpers.FieldOrder(5)]
        public string Surname
        {
            get { return surnameField; }
            set
            {
                if (string.Equals(surnameField, value))
                {
                    return;
                }
                surnameField = value;
                OnPropertyChanged(nameof(Surname));
            }
        }
        [DisplayName("名字")]
        [FileHelpers.FieldOrder(10)]
        public string Lastname
        {
            get { return lastnameField; }
            set
            {
                if (string.Equals(lastnameField, value))
                {
                    return;
                }
                lastnameField = value;
                OnPropertyChanged(nameof(Lastname));
            }
        }

        /// <summary>
        /// Columns follow FieldOrder, not declaration order, so this field at 20 is read after
        /// CollectionID at 15 even though it is declared first; LinkTo names "Character" as what
        /// the id points to.
        /// </summary>
        [DisplayName("使用的Character模板")]
        [FileHelpers.FieldOrder(20)]
        [LinkTo("Character")]
        public string CharacterID;

        [DisplayName("問題集編號出現")]
        [FileHelpers.FieldOrder(15)]
        public int CollectionID
        {
            get { return collectionIDField; }
            set
            {
                if (collectionIDField == value)
                {
                    return;
                }
                collectionIDField = value;
                OnPropertyChanged(nameof(CollectionID));
            }
        }
    }
}
