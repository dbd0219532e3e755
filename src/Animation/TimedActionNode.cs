/*
 * Base for nodes with a Length, which defaults to 1. Its parameterless Execute spawns a plane
 * primitive and destroys it after one second; track playback calls Execute(GameObject), which
 * stays the base no-op here.
 */
using UnityEngine;

namespace Fenratro.Animation
{
    public abstract class TimedActionNode : AnimatorEventNode
    {
        public float Length { get; set; }

        public TimedActionNode()
        {
            Length = 1;
        }

        public override void Execute()
        {
            GameObject TimedEffectObject = GameObject.CreatePrimitive(PrimitiveType.Plane);
            GameObject.Destroy(TimedEffectObject, 1);
        }
        private static GUIStyle Style;
    }
}
