using Fenratro.Events;
using UnityEngine;

namespace Fenratro.FSM.Main
{
    /// <summary>
    /// Raises triggerEnter and triggerExit when a collider with the tag detectTag (any collider
    /// when it is empty) enters or leaves this object's trigger collider. It lives beside the
    /// states that build area triggers, apart from the blackboard's Trigger of Artemis.
    /// </summary>
    public class Trigger : MonoBehaviour
    {
        public string detectTag;

        public TriggerEvent triggerEnter;

        public TriggerEvent triggerExit;

        private void OnTriggerEnter(Collider other)
        {
            if (IsDetected(other))
            {
                triggerEnter?.Invoke(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (IsDetected(other))
            {
                triggerExit?.Invoke(other);
            }
        }

        private bool IsDetected(Collider other)
        {
            return other != null && (string.IsNullOrEmpty(detectTag) || other.CompareTag(detectTag));
        }
    }
}
