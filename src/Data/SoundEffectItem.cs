/*
 * Holds one sound-effect entry, a Path column from the data table, and raises PropertyChanged only
 * when the path changes.
 */
using Fenratro.Resource;

namespace Fenratro.Data
{
    public class SoundEffectItem : Item
    {
        private string pathField;

        [DisplayName("音效路徑")]
        [FileHelpers.FieldOrder(5)]
        public string Path
        {
            get { return pathField; }
            set
            {
                if (string.Equals(pathField, value))
                {
                    return;
                }
                pathField = value;
                OnPropertyChanged(nameof(Path));
            }
        }

    }
}
