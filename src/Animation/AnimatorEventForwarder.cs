/*
 * Relays an Animator state machine's enter, update and exit callbacks to C# events. Code outside
 * the state machine can then react to state changes by subscribing instead of subclassing
 * StateMachineBehaviour.
 */
using System;
using UnityEngine;

namespace Fenratro.Animation
{
    public class AnimatorEventForwarder : UnityEngine.StateMachineBehaviour
    {
        public event Action<Animator, AnimatorStateInfo, int> StateUpdate;
        public event Action<Animator, AnimatorStateInfo, int> StateEnter;
        public event Action<Animator, AnimatorStateInfo, int> StateExit;

        public override void OnStateUpdate(UnityEngine.Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Each event is raised only when something has subscribed; the null-conditional call
            // makes an event with no subscribers a no-op.
            StateUpdate?.Invoke(animator, stateInfo, layerIndex);
        }

        public override void OnStateEnter(UnityEngine.Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            StateEnter?.Invoke(animator, stateInfo, layerIndex);
        }

        public override void OnStateExit(UnityEngine.Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            StateExit?.Invoke(animator, stateInfo, layerIndex);
        }
    }
}
