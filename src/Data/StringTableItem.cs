/*
 * Stores one text entry in a single StringValue column and raises PropertyChanged only when the
 * text changes.
 */
using Fenratro.Resource;

namespace Fenratro.Data
{
    public class StringTableItem : Item
    {
        private string stringValueField;

        [FileHelpers.FieldOrder(5)]
        public string StringValue
        {
            get { return stringValueField; }
            set
            {
                if (string.Equals(stringValueField, value))
                {
                    return;
                }
                stringValueField = value;
                OnPropertyChanged(nameof(StringValue));
            }
        }
    }
}
