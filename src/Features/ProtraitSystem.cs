/*
 * Renders NPC portraits by giving each portrait entity its own camera, which orbits a copy of a
 * model and draws it into a render texture. ProtraitComponent builds the camera from a prefab and
 * holds the orbit angles, distance and look height that its input handlers adjust. UpdateProtrait
 * repositions the camera from those values each time it runs. ProtraitSystem keeps a list of the
 * entities that carry the component and gives each new one a spawn position far below the scene.
 * It calls UpdateProtrait for each entity it processes.
 */
using Artemis;
using Artemis.Attributes;
using Artemis.System;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Utility;

namespace Fenratro.Features
{
    /// <summary>
    /// NPC立繪
    /// </summary>
    public class ProtraitComponent : IGameComponent
    {
        public Entity Owner { get; private set; }

        /// <summary>
        /// Loaded from the FullShot render texture resource in CreateCamera and cleared in
        /// OnDisabled.
        /// </summary>
        public RenderTexture renderTexture { get; private set; }

        private Camera renderCamera;

        /// <summary>
        /// Scales OnMove input: each unit of d lowers LookHight by 0.1.
        /// </summary>
        private float lookHightAdjust = 0.1f;

        /// <summary>
        /// Height above the model's pivot at which the camera aims.
        /// </summary>
        public float LookHight;

        /// <summary>
        /// Orbit radius: the camera sits this far from the pivot along the rotated -z axis.
        /// </summary>
        public float distance = 3;

        public float minidistance = 2;

        public float maxidistance = 50;

        private float distanceAdjust = 1;

        /// <summary>
        /// Yaw in degrees, added to the model's own y angle. At 180, the rotated -z offset points
        /// along the model's forward, so the camera starts in front of the model looking back at
        /// it.
        /// </summary>
        public float rotationY = 180;

        private float minimumY = -360F;

        private float maximumY = 360F;

        private float rotationYAdjust = 1;

        /// <summary>
        /// Pitch in degrees. A positive value tilts the -z offset upward, so 50 places the camera
        /// above the model looking down.
        /// </summary>
        public float rotationX = 50;
        private Quaternion yQuaternion;
        private Quaternion xQuaternion;

        private float minimumX = -360F;

        private float maximumX = 360F;

        private float rotationXAdjust = 1;

        public GameObject renderObject { get; set; }

        public Vector3 ObjPos { get; set; }

        /// <summary>
        /// Destroys any previous copy, then clones go and places the clone at ObjPos with identity
        /// local rotation and unit scale. Layer 31 is set on the root and its direct children only;
        /// deeper descendants keep their own layers.
        /// </summary>
        public void SetRenderObject(GameObject go)
        {
            if (renderObject != null)
            {
                renderObject.Destroy();
            }
            renderObject = go.Instantiate();
            renderObject.transform.localPosition = ObjPos;
            renderObject.transform.localEulerAngles = Vector3.zero;
            renderObject.transform.localScale = Vector3.one;
            renderObject.layer = 31;
            for (int i = 0; i < renderObject.transform.childCount; i++)
            {
                renderObject.transform.GetChild(i).gameObject.layer = 31;
            }
        }

        public ProtraitComponent()
        {
            CreateCamera();
        }

        /// <summary>
        /// Makes the portrait camera from its prefab and points it at the full-shot texture.
        /// </summary>
        private void CreateCamera()
        {
            // The prefab is cloned, so each component owns a separate camera instance.
            var rc = Game.Resource.Load<GameObject>("Protrait/Camera.prefab");
            if (rc)
            {

                rc = rc.Instantiate();
                renderCamera = rc.GetComponent<Camera>();
            }

            renderTexture = Game.Resource.Load<RenderTexture>("Protrait/FullShot.renderTexture");

            renderCamera.targetTexture = renderTexture;
        }

        public void OnTurnLeft(float angle)
        {
            rotationY -= angle * rotationYAdjust;

            // Example: rotationY 180 turned left by 200 gives -20, which lies inside ±360 and is
            // kept.
            rotationY = ClampAngle(rotationY, minimumY, maximumY);

            Logger.Log("~~~~~~~~~~ OnTurnLeft ~~~~~~~~~~");
        }

        public void OnTurnRight(float angle)
        {
            // Despite its name, this handler changes pitch (rotationX), not yaw.
            rotationX -= angle * rotationXAdjust;

            rotationX = ClampAngle(rotationX, minimumX, maximumX);

            Logger.Log("~~~~~~~~~~ OnTurnRight ~~~~~~~~~~");
        }

        public void OnMove(float d)
        {
            LookHight -= d * lookHightAdjust;

            Logger.Log("~~~~~~~~~~ OnMove ~~~~~~~~~~");
        }

        public void OnZoomInOut(float s)
        {
            // A positive s shortens distance and pulls the camera toward the model.
            distance -= s * distanceAdjust;

            Logger.Log("~~~~~~~~~~ OnZoomInOut ~~~~~~~~~~");
        }

        /// <summary>
        /// Puts the camera on the model's pivot, pushes it out by distance along the orbit
        /// rotation, then aims it at the point LookHight above the pivot. Example: with distance 3,
        /// rotationX 0 and a total yaw of 0, the camera ends at pivot + (0,0,-3).
        /// </summary>
        public void UpdateProtrait()
        {
            if (renderObject == null)
            {
                return;
            }
            renderCamera.transform.position = renderObject.transform.position;
            renderCamera.transform.rotation = renderObject.transform.rotation;

            var quaternion = Quaternion.Euler(rotationX, rotationY + renderObject.transform.eulerAngles.y, 0);

            var vec3 = new Vector3(0, 0, -distance);

            renderCamera.transform.position += quaternion * vec3;
            renderCamera.transform.LookAt(renderObject.transform.position + new Vector3(0, LookHight, 0));
        }

        /// <summary>
        /// Wraps once by max, then clamps. With min -360 and max 360, -400 becomes -40 and 400
        /// becomes 40.
        /// </summary>
        private float ClampAngle(float angle, float min, float max)
        {
            if (angle < min)
            {
                angle += max;
            }
            if (angle > max)
            {
                angle -= max;
            }
            return Mathf.Clamp(angle, min, max);
        }

        /// <summary>
        /// Recreates the camera and reloads the texture only when OnDisabled has destroyed them.
        /// The constructor already built them for the first enable.
        /// </summary>
        public void OnEnabled(Entity e)
        {
            Owner = e;
            if (renderCamera == null)
            {
                CreateCamera();
            }
        }

        public void OnDisabled(Entity e)
        {
            // Destroying renderObject assumes SetRenderObject was called; the camera instance
            // is destroyed and recreated on the next OnEnabled.
            renderCamera.targetTexture = null;
            renderTexture = null;
            renderCamera.gameObject.Destroy();
            renderCamera = null;
            renderObject.Destroy();
        }
    }

    /// <summary>
    /// NPC立繪 system
    /// </summary>
    [ArtemisEntitySystem]
    public class ProtraitSystem : EntityComponentProcessingSystem<ProtraitComponent>
    {
        /// <summary>
        /// Entities in the order they were added. The count at the moment of adding sets each
        /// portrait's spawn depth.
        /// </summary>
        public List<Entity> protraits = new List<Entity>();

        public ProtraitSystem()
            : base(Aspect.All(typeof(ProtraitComponent)))
        {

        }

        public override void OnAdded(Entity entity)
        {
            base.OnAdded(entity);
            var protrait = entity.GetComponent<ProtraitComponent>();

            protraits.Add(entity);

            // Each addition goes 50 units deeper: the first at y -10050, the second at -10100.
            // ObjPos is read only when SetRenderObject clones a model, so it affects models set
            // after this point.
            protrait.ObjPos = new Vector3(0, -10000 - protraits.Count * 50, 0);

        }

        public override void OnChange(Entity entity)
        {
            base.OnChange(entity);
        }

        public override void OnDisabled(Entity entity)
        {
            base.OnDisabled(entity);
        }

        protected virtual void ComponentOnDisabled(Entity entity)
        {

        }

        public override void OnRemoved(Entity entity)
        {
            base.OnRemoved(entity);
            // Removal drops the entity from the list but leaves the other portraits' positions
            // where they are.
            protraits.Remove(entity);
        }

        public override void Process(Entity entity, ProtraitComponent protrait)
        {
            protrait.UpdateProtrait();
        }

    }
}
