/*
 * Lists the three concrete node types that InheritedClassJsonConverter is given, through
 * GetClassTypes, for AnimatorEventNode values in JSON.
 */
using Fenratro.Utility;
using System;

namespace Fenratro.Animation
{
    [Obsolete("已經被 ObjectJsonConverter 取代")]
    public class AnimatorEventJsonConverter : InheritedClassJsonConverter<AnimatorEventNode>
    {
        private static readonly Type[] convertibleType = new Type[]
        {
            typeof(DebugEventNode), typeof(AudioEventNode), typeof(EffectEventNode)
        };

        protected override Type[] GetClassTypes()
        {
            return convertibleType;
        }
    }
}
