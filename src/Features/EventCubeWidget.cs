/*
 * Invokes TriggerCallBack when a collider tagged Player enters this object's trigger, but only if
 * the assigned node is a trigger-mode event cube.
 */
namespace Fenratro.Features
{
    using Fenratro.Data;
    using System;
    using UnityEngine;

    [RequireComponent(typeof(BoxCollider))]
    public class EventCubeWidget : MonoBehaviour
    {
        public Action TriggerCallBack;

        public EventCubeItem Node { get; set; }
        void OnTriggerEnter(Collider other)
        {
            if(!other.CompareTag("Player")) {
                return;
            }

            if(Node.EventMode != EventCubeMode.TriggerEventBox) {
                return;
            }

            TriggerCallBack?.Invoke();
        }
    }
}
