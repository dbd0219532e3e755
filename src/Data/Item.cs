using System.ComponentModel;
using System.Runtime.CompilerServices;
using FileHelpers;
using UnityEngine;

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

        /// <summary>
        /// The colour of a martial art's yin-yang value (IBaseData.YinAndYang): blue for yin (-1),
        /// white when balanced, red for yang (1); clear for rows without one.
        /// </summary>
        public Color YinYangColor
        {
            get
            {
                var data = this as IBaseData;
                if (data == null)
                {
                    return Color.clear;
                }
                var value = Mathf.Clamp(data.YinAndYang, -1f, 1f);
                return value < 0f
                    ? Color.Lerp(Color.white, YinColor, -value)
                    : Color.Lerp(Color.white, YangColor, value);
            }
        }

        /// <summary>
        /// The yin-yang value as text, e.g. -0.3 gives "陰30", 0.5 gives "陽50" and 0 gives "陰陽";
        /// empty for rows without one.
        /// </summary>
        public string YinYangText
        {
            get
            {
                var data = this as IBaseData;
                if (data == null)
                {
                    return string.Empty;
                }
                var percent = Mathf.RoundToInt(Mathf.Clamp(data.YinAndYang, -1f, 1f) * 100f);
                if (percent == 0)
                {
                    return "陰陽";
                }
                return (percent < 0 ? "陰" : "陽") + Mathf.Abs(percent);
            }
        }

        private static readonly Color YinColor = new Color(0.25f, 0.45f, 1f, 1f);
        private static readonly Color YangColor = new Color(1f, 0.35f, 0.2f, 1f);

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
