/*
 * Declares serializable, concrete UnityEvent subclasses for no-argument, GameObject, float,
 * Collider and Collision payloads, so Unity can show them as inspector fields.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Fenratro.Events
{
    [Serializable]
    public class VoidEvent : UnityEvent
    {

    }

    [Serializable]
    public class GameObjectEvent : UnityEvent<GameObject>
    {

    }

    [Serializable]
    public class FloatEvent: UnityEvent<float>
    {

    }

    [Serializable]
    public class TriggerEvent : UnityEvent<Collider>
    {

    }

    [Serializable]
    public class CollisionEvent : UnityEvent<Collision>
    {

    }
}
