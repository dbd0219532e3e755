using System.ComponentModel;
using System.Runtime.CompilerServices;
using FileHelpers;

namespace Fenratro.Data
{
    /// <summary>
    /// A row of a data table: the file Config/TextFiles/{type name}.txt, tab-separated, a header
    /// line first, then the columns in FieldOrder with the Id first.
    /// </summary>
    [DelimitedRecord("\t"), IgnoreFirst(1)]
    public abstract class Item : IItem, INotifyPropertyChanged
    {
        private string idField;

        [FieldOrder(0)]
        public string Id
        {
            get { return idField; }
            set
            {
                if (string.Equals(idField, value))
                {
                    return;
                }
                idField = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return GetType().Name + " " + Id;
        }
    }
}
