using System.Collections.Generic;
using FileHelpers;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// How an NPC without a schedule walks about (NpcItem.MoveStrategyId): the kind of walk, its
    /// way points in order, and how far from its first position it may wander.
    /// </summary>
    [DelimitedRecord("\t")]
    public class MoveTypeItem : Item
    {
        [FieldOrder(5), DisplayName("移動方式")]
        [FieldConverter(typeof(EnumConverter<NpcMoveType>))]
        public NpcMoveType Type;

        /// <summary>
        /// E.g. "(1,0,2),(5,0,2)".
        /// </summary>
        [FieldOrder(10), DisplayName("路徑點")]
        [FieldConverter(typeof(Vector3ListConverter))]
        public List<Vector3> Points;

        [FieldOrder(15), DisplayName("範圍")]
        public float Range;
    }
}
