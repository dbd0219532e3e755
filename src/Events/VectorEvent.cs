/*
 * A UnityEvent carrying a Vector3, serializable so the inspector shows it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Fenratro.Events
{
    [Serializable]
    public class VectorEvent : UnityEvent<Vector3>
    {

    }
}
