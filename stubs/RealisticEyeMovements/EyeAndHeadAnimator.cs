// Stand-in for Realistic Eye Movements (not the product): the eye and head animator with the eyelid values last set; no eye or head moves.
using UnityEngine;

namespace RealisticEyeMovements
{
    /// <summary>The eye and head setup of a character: its eyelid values.</summary>
    [System.Serializable]
    public class ControlData
    {
        public float LeftEyelid { get; private set; }
        public float RightEyelid { get; private set; }
        public float Blink { get; private set; }
        public bool Animated { get; private set; }

        /// <summary>Sets the eyelids; all zero and false puts them back at rest.</summary>
        public void UpdateEyelids(float leftEyelid, float rightEyelid, float blink, bool animated)
        {
            LeftEyelid = leftEyelid;
            RightEyelid = rightEyelid;
            Blink = blink;
            Animated = animated;
        }
    }

    /// <summary>Animates a character's eyes and head; here it only holds its control data.</summary>
    public class EyeAndHeadAnimator : MonoBehaviour
    {
        public ControlData controlData = new ControlData();
    }
}
