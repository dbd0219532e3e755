/*
 * Maps an AnimalAttachPoint value to one of four Transforms assigned in the Inspector, so effects
 * can be attached at a named spot on an animal.
 */
using UnityEngine;

namespace Fenratro.Animation
{
    public class AnimalEffectPoint : MonoBehaviour
    {
        public Transform Head;

        public Transform Body;

        public Transform Foot;

        public Transform Top;

        public Transform GetAttachPointTransform(AnimalAttachPoint point)
        {
            Transform trans = null;
            switch (point)
            {
                case AnimalAttachPoint.Head:
                    trans = Head;
                    break;
                case AnimalAttachPoint.Body:
                    trans = Body;
                    break;
                case AnimalAttachPoint.Foot:
                    trans = Foot;
                    break;
                case AnimalAttachPoint.Top:
                    trans = Top;
                    break;
            }
            // An unassigned slot, or a value outside the four cases, falls back to this object's
            // own transform rather than returning null.
            return trans != null ? trans : transform;
        }
    }
}
