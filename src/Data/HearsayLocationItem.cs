using FileHelpers;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// A place a rumour can lead to: an area (0 for no fixed place) and the spot in it.
    /// </summary>
    [DelimitedRecord("\t")]
    public class HearsayLocationItem : Item
    {
        [FieldOrder(5), DisplayName("區域")]
        [FieldConverter(typeof(EnumConverter<Area>))]
        public Area Area;

        [FieldOrder(10), DisplayName("位置")]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Location;
    }
}
