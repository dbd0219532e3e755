/*
 * Trigger node that tracks colliders carrying one of the listed tags inside this object's trigger.
 * It fires onEnter when the first one enters and onExit when the last one leaves, each time also
 * passing out this GameObject and the collider that caused it. Occupancy is kept as a list of
 * collider hash codes. ResetColliderTriggerEvent clears that list and turns the collider off and
 * on again.
 */
using System.Collections.Generic;
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  碰撞觸發
    [Node("碰撞觸發")]
    public class GameObjectTrigger : MonoBehaviour
    {
        [Argument("會偵測的 Tag 名稱")]
        public List<string> tags = new List<string>{ "Player", "NPC" };
        [Output("進入")]
        public VoidEvent onEnter;
        [Output("離開")]
        public VoidEvent onExit;
        [Output("偵測到的目標")]
        public TriggerEvent setTrigger;
        [Output("碰撞體")]
        public GameObjectEvent setCollider;
        /// <summary>
        /// Hash codes of the tagged colliders currently inside. Its count is the occupancy that
        /// decides when enter and exit fire.
        /// </summary>
        List<int> list = new List<int>();

        new
        private Collider collider;

        void Awake()
        {
            collider = GetComponent<Collider>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!CheckTag(other.tag) || !enabled)
                return;

            // Colliders are identified by GetHashCode, so a repeated enter from a collider already
            // listed is ignored and cannot double-count.
            var order = other.GetHashCode();

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].GetHashCode() == order)
                    return;
            }

            // Events fire only on the empty-to-occupied change. For example: Player enters
            // (fires), NPC enters (silent), Player leaves (silent), NPC leaves (fires onExit).
            if (list.Count == 0)
            {
                setCollider?.Invoke(gameObject);
                setTrigger?.Invoke(other);
                onEnter?.Invoke();
            }

            list.Add(order);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!CheckTag(other.tag) || !enabled)
                return;

            // Removing a hash that was never added changes nothing, yet onExit still fires when
            // the list is empty afterwards.
            list.Remove(other.GetHashCode());
            if (list.Count == 0)
            {
                setCollider?.Invoke(gameObject);
                setTrigger?.Invoke(other);
                onExit?.Invoke();
            }
        }

        private bool CheckTag(string tag)
        {
            for (int i = 0; i < tags.Count; i++)
            {
                if (tag == tags[i])
                    return true;
            }

            return false;
        }
        
        [Input("重置ColliderTrigger事件")]
        public void ResetColliderTriggerEvent()
        {
            if (list.Count > 0)
            {
                list.Clear();
                // Runs only when something was being tracked. The list is cleared before the
                // collider is cycled.
                collider.enabled = false;
                collider.enabled = true;
            }
        }
    }
}
