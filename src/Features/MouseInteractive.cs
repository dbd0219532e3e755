using System;
using UnityEngine;
using UnityEngine.Events;

namespace Fenratro.Features
{
    /// <summary>
    /// Makes a scene object clickable: a click on its collider raises Click with the object.
    /// </summary>
    public class MouseInteractive : MonoBehaviour
    {
        [Serializable]
        public class MouseEvent : UnityEvent<GameObject>
        {
        }

        public MouseEvent Click;

        private void OnMouseUpAsButton()
        {
            Click?.Invoke(gameObject);
        }
    }
}
