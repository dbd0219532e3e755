/*
 * A UnityEvent carrying one int, as a concrete serializable type Unity can store.
 */
using System;
using UnityEngine.Events;

namespace Fenratro.Events
{
    [Serializable]
    public class IntegerEvent : UnityEvent<int>
    {

    }
}
