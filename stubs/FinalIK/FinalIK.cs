// Stand-in for FinalIK (not the product): the IK components the game switches on and off, and an interaction system that keeps the triggers it was touched by and the interactions it was asked to start.
using System.Collections.Generic;
using UnityEngine;

namespace RootMotion.FinalIK
{
    /// <summary>The effectors an interaction can drive.</summary>
    public enum FullBodyBipedEffector
    {
        LeftHand,
        RightHand,
    }

    /// <summary>The full-body IK solver on a character. Nothing is solved; only enabled is kept.</summary>
    public class FullBodyBipedIK : MonoBehaviour
    {
    }

    /// <summary>Foot placement on top of the full-body IK. Nothing is solved; only enabled is kept.</summary>
    public class GrounderFBBIK : MonoBehaviour
    {
        public float weight = 1f;
    }

    /// <summary>A target that an effector reaches for.</summary>
    public class InteractionObject : MonoBehaviour
    {
    }

    /// <summary>A trigger volume that offers interactions to an interaction system that enters it.</summary>
    public class InteractionTrigger : MonoBehaviour
    {
    }

    /// <summary>
    /// Runs interactions of a character's effectors with interaction objects. No pose is animated, so
    /// an interaction started in one frame is over in the next: it is then removed and
    /// OnInteractionStop is raised with its effector and object.
    /// </summary>
    public class InteractionSystem : MonoBehaviour
    {
        public delegate void InteractionDelegate(FullBodyBipedEffector effectorType, InteractionObject interactionObject);

        /// <summary>Raised when an effector's interaction is over.</summary>
        public InteractionDelegate OnInteractionStop;

        private readonly List<InteractionTrigger> triggersInRange = new List<InteractionTrigger>();

        private class Running
        {
            public InteractionObject obj;
            public int startFrame;
        }

        private readonly Dictionary<FullBodyBipedEffector, Running> running = new Dictionary<FullBodyBipedEffector, Running>();

        /// <summary>A collider that carries an InteractionTrigger puts that trigger in range.</summary>
        public void OnTriggerEnter(Collider c)
        {
            if (c == null) return;
            var trigger = c.GetComponent<InteractionTrigger>();
            if (trigger != null && !triggersInRange.Contains(trigger)) triggersInRange.Add(trigger);
        }

        /// <summary>The index of the trigger in range nearest to this object, or -1 when none is.</summary>
        public int GetClosestTriggerIndex()
        {
            int index = -1;
            float best = float.MaxValue;
            for (int i = 0; i < triggersInRange.Count; i++)
            {
                var trigger = triggersInRange[i];
                if (trigger == null) continue;
                float distance = (trigger.transform.position - transform.position).sqrMagnitude;
                if (distance < best)
                {
                    best = distance;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Triggers the trigger at index among those in range: true when there is one. The trigger
        /// holds no interactions of its own here, so no effector is started.
        /// </summary>
        public bool TriggerInteraction(int index, bool interrupt)
        {
            return index >= 0 && index < triggersInRange.Count && triggersInRange[index] != null;
        }

        /// <summary>
        /// Starts the effector's interaction with the object. A busy effector is taken over only when
        /// interrupt is true; otherwise, and for a missing object, nothing starts and false is returned.
        /// </summary>
        public bool StartInteraction(FullBodyBipedEffector effectorType, InteractionObject interactionObject, bool interrupt)
        {
            if (interactionObject == null) return false;
            if (running.ContainsKey(effectorType) && !interrupt) return false;
            running[effectorType] = new Running { obj = interactionObject, startFrame = Time.frameCount };
            return true;
        }

        private void LateUpdate()
        {
            if (running.Count == 0) return;
            var over = new List<FullBodyBipedEffector>();
            foreach (var pair in running)
            {
                if (Time.frameCount > pair.Value.startFrame) over.Add(pair.Key);
            }
            foreach (var effector in over)
            {
                var obj = running[effector].obj;
                running.Remove(effector);
                if (OnInteractionStop != null) OnInteractionStop(effector, obj);
            }
        }
    }
}
