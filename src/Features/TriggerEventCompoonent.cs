/*
 * Runs a per-NPC line-of-sight check toward a target object. Each Update casts a ray from roughly
 * head height on the owner toward the target, with a ray length chosen by whether the target lies
 * in front of, beside or behind the owner. A first hit on the player-tagged object, within the
 * height limit, calls OnPlayerEnter and marks the player as inside. Once the player is inside,
 * missing or hitting anything else removes this component from the entity, and OnDisabled calls
 * OnPlayerLeave when the player was marked inside.
 */
using Artemis;
using Artemis.Interface;
using Fenratro.Data;
using UnityEngine;
namespace Fenratro.Features
{
    public class TriggerEventCompoonent : IGameComponent,IComponent
    {        
        private GameObject target;
        private GameObject owner;
        private Entity entity;
        private Gender gender;

        private bool playerInCulling = false;
        /// <summary>
        /// These defaults are 10, 6 and 3 units. SetDistance replaces them with ratios of 1, 0.6
        /// and 0.2, so SetDistance(10) gives a back range of 2 instead of 3.
        /// </summary>
        private float forwardRayLength = 10.0f;
        private float sideRayLength = 6.0f;
        private float backwardRayLength = 3.0f;
        private float verticalDistanceLimit = 4.0f;

        public TriggerEventCompoonent(GameObject target,Gender gender)
        {
            this.target = target;
            this.gender = gender;
        }

        public void OnEnabled(Entity e)
        {
            entity = e;
            // The entity must already carry an NpcObjectComponent, because the ray origin and
            // facing come from its object.
            owner = entity.GetComponent<NpcObjectComponent>().Object;
            playerInCulling = false;
        }

        public void OnDisabled(Entity e)
        {
            if (playerInCulling)
            {
                entity.GetComponent<InteractiveComponent>()?.OnPlayerLeave();
                playerInCulling = false;
            }
        }

        public void Update()
        {
            // Raises the ray origin by a gender-dependent height: 1.55 for male, 1.4 for female,
            // 1.15 for child, and 1 unit for anything else.
            Vector3 modify = Vector3.up;
            switch (gender)
            {
                case Gender.Male: modify *= 1.55f; break;
                case Gender.Female: modify *= 1.4f; break;
                case Gender.Child: modify *= 1.15f; break;
                default: modify *= 1f; break;
            }

            Vector3 origin = owner.transform.position + modify;
            Vector3 distance = target.transform.position - owner.transform.position;
            // Vector3.Angle returns 0–180 degrees between the owner's facing and the direction to
            // the target. A target directly to the left gives 90, which selects the side length.
            float yaw = Vector3.Angle(owner.transform.forward, distance.normalized);
            float rayLength = 1f;
            //判斷
            if (yaw < 45f)//前方45度及以內
            {
                rayLength = forwardRayLength;
            }
            else if (yaw < 135f)//兩側
            {
                rayLength = sideRayLength;
            }
            else//背後
            {
                rayLength = backwardRayLength;
            }

            Ray ray = new Ray(origin, distance.normalized * rayLength);
            //用ray射一支射線
            RaycastHit hit;
            // The direction is normalized, so the cast reaches exactly rayLength units whatever
            // the distance to the target is. A player farther away than that is never hit.
            Physics.Raycast(ray, out hit, distance.normalized.magnitude * rayLength);
            // A missed cast leaves hit.transform null. A miss ends the encounter only if the
            // player was already inside; otherwise nothing changes.
            if (hit.transform == null)
            {
                if (playerInCulling)
                {
                    entity.RemoveComponent<TriggerEventCompoonent>();
                }
                return;
            }

            if (!hit.transform.CompareTag(GameConfig.PlayerTag))
            {
                if (playerInCulling)
                {
                    entity.RemoveComponent<TriggerEventCompoonent>();
                    return;
                }
            }
            else
            {
                //如果射到的是player　下一步，且目前的狀態尚未允許，就修改connponent狀態
                if (!playerInCulling)
                {
                    //如果目前距離差大於limit(NPC與player間有高度差) 不允許進入
                    if (Mathf.Abs(target.transform.position.y - owner.transform.position.y) > verticalDistanceLimit)
                    {
                        return;
                    }
                    // Unlike OnDisabled, this call assumes the entity has an InteractiveComponent.
                    entity.GetComponent<InteractiveComponent>().OnPlayerEnter();
                    playerInCulling = true;
                }
            }
        }

        public void SetDistance(float distance)
        {
            forwardRayLength = distance;
            sideRayLength = distance * 0.6f;
            backwardRayLength = distance * 0.2f;
        }
    }
}
