/*
 * Drives FinalIK interactions for the player, mainly hand contact with doors. OpenDoorInteraction
 * casts a ray ahead of each side of the player at chest height. On hitting a Building-layer object
 * whose name starts with "door", it spawns a temporary IK handle at the hit point and starts a
 * hand interaction on it. The other button methods start interactions on the inspector-assigned
 * trigger, object and system, and their stop handlers unsubscribe themselves after one stop.
 */
using Fenratro.Features.Wearing;
using Fenratro.Utility;
using UnityEngine;
using RootMotion.FinalIK;
using Object = UnityEngine.Object;

namespace Fenratro.VisualScripting
{
    ///  主角 IK 開門
    [Node("主角 IK 開門")]
    public class PlayerIKInteraction : MonoBehaviour
    {
        /// <summary>
        /// Filled in OnEnable from the "Building" layer, so the door raycasts ignore every other
        /// layer.
        /// </summary>
        LayerMask doorMask;
        public InteractionTrigger trigger;
        public InteractionObject  obj;
        public InteractionSystem sys;
        public Animator testAnimator;
        private GameObject handle;

        private void OnEnable()
        {
            doorMask = LayerMask.GetMask("Building");
        }

        [Button]
        public void OpenTrigger()
        {
            // Feeds the trigger's collider to the interaction system as if it had entered, then
            // triggers whichever trigger the system reports as closest.
            sys.OnTriggerEnter(trigger.GetComponent<Collider>());
            var index = sys.GetClosestTriggerIndex();
            sys.TriggerInteraction(index, true);

            // The stop handler is added on every call and removes itself on the first stop.
            sys.OnInteractionStop += OnTriggerEnd;
        }

        private void OnTriggerEnd(FullBodyBipedEffector effectorType, InteractionObject interactionObject)
        {
            sys.OnInteractionStop -= OnTriggerEnd;
        }

        [Button]
        public void OpenObject()
        {
            var animator = Game.PlayerFSM.animator;
            var avatar = Game.EntityManager.GetPlayerEntity()?.GetComponent<AvatarComponent>();
            if (avatar == null)
                return;

            // The ray starts at the avatar's ha_Forearm_R attach point and points along the
            // animator's forward axis. It reaches 1 unit against all layers (-1) and ignores
            // trigger colliders.
            var hand = avatar[AttachPointType.ha_Forearm_R];
            Ray ray = new Ray(hand.position, animator.transform.forward);
            if (Physics.Raycast(ray, out var hit, 1f, -1, QueryTriggerInteraction.Ignore))
            {
                // The assigned interaction object is moved to the hit point, and sys is replaced
                // by the player's own interaction system before the right hand is sent to it.
                obj.transform.position = hit.point;
                sys                    = animator.GetComponent<InteractionSystem>();
                sys.OnInteractionStop += OnInteractionEnd;
                sys.StartInteraction(FullBodyBipedEffector.RightHand, obj, true);
            }
        }

        [Button, Input("IK 開門動作")]
        public void OpenDoorInteraction()
        {
            if(Game.PlayerFSM == null || Game.PlayerFSM.animator == null)
                return;
            var animator = Game.PlayerFSM.animator;
            var avatar   = Game.EntityManager.GetPlayerEntity()?.GetComponent<AvatarComponent>();

            // Local helper run once per hand. The offset shifts the ray start along the animator's
            // right axis, 0.5 for the right hand and -0.5 for the left, so each hand looks for its
            // own door surface.
            void Interactive(FullBodyBipedEffector effector, float offset)
            {
                var spine    = avatar[AttachPointType.ha_Spine1_F];
                var position = animator.transform.position + animator.transform.right * offset;
                // The ray height comes from the avatar's ha_Spine1_F attach point rather than the
                // animator's root.
                position.y = spine.position.y;
                Ray ray = new Ray(position, animator.transform.forward);
                if (Physics.Raycast(ray, out var hit, 1f, doorMask, QueryTriggerInteraction.Ignore))
                {
                    // A Building-layer hit whose object name does not start with the lower-case
                    // "door" is dropped without spawning a handle.
                    if (!hit.transform.gameObject.name.StartsWith("door"))
                        return;

                    // A fresh handle is instantiated from the prefab for each hand, then parented
                    // to the hit door so it follows the door's movement.
                    var Handle = Instantiate(Game.Resource.Load<GameObject>("Scene/IK Handle.prefab"));
                    Handle.transform.position = hit.point;
                    var obj = Handle.GetComponent<InteractionObject>();
                    
                    Handle.transform.parent   = hit.transform;
                    Handle.transform.position = hit.point;
                    sys = animator.GetComponent<InteractionSystem>();
                    sys.StartInteraction(effector, obj, false);
                    // Each spawned handle is destroyed one second later, whatever the state of the
                    // interaction.
                    Object.Destroy(Handle, 1f);
                }
            }

            // The avatar check sits before both calls, so a missing avatar skips both hands.
            if (avatar == null)
                return;
            Interactive(FullBodyBipedEffector.RightHand, 0.5f);
            Interactive(FullBodyBipedEffector.LeftHand,  -0.5f);
        }

        private void OnInteractionEnd(FullBodyBipedEffector effectorType, InteractionObject interactionObject)
        {
            sys.OnInteractionStop -= OnInteractionEnd;
            // Unity's implicit bool test skips a null or already destroyed handle.
            if (handle)
                Destroy(handle);
            Logger.Log("End !!", Logger.LogLevel.MESSAGE, "white");
        }

        [Button, Input("IK Open")]
        public void OpenIKObject()
        {
            // Starts the right-hand interaction on the assigned object and system, and sets the
            // test animator's "test" bool.
            sys.StartInteraction(FullBodyBipedEffector.RightHand, obj, false);
            testAnimator.SetBool("test", true);
        }
    }
}
