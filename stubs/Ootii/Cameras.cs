// Stand-in for ootii's camera controller (not the product): the camera rig's settings that the game reads and writes are kept as set; the rig follows its anchor's position from behind and above, nothing else moves the camera.
using com.ootii.Input;
using UnityEngine;

namespace com.ootii.Cameras
{
    /// <summary>A camera motor; the game sets how far it keeps the camera from the anchor (3 m unless set).</summary>
    public class CameraMotor
    {
        public float Distance = 3f;
    }

    /// <summary>The camera rig that follows an anchor.</summary>
    public class CameraController : MonoBehaviour
    {
        /// <summary>How far the rig looks down at its anchor, in degrees.</summary>
        private const float Pitch = 30f;

        private Camera camera;
        private IInputSource inputSource;
        private Transform followed;
        private float yaw;

        /// <summary>The transform the camera follows.</summary>
        public Transform Anchor;

        public float ZoomMin;

        public float ZoomMax;

        /// <summary>The name of the input action that zooms.</summary>
        public string ZoomActionAlias;

        /// <summary>The motor in use.</summary>
        public CameraMotor ActiveMotor { get; set; } = new CameraMotor();

        /// <summary>The camera the rig drives: the one set, else the first one on this object or under it.</summary>
        public Camera Camera
        {
            get
            {
                if (camera == null) camera = GetComponentInChildren<Camera>(true);
                return camera;
            }
            set => camera = value;
        }

        /// <summary>The input the rig reads: the one set, else the input source on this object.</summary>
        public IInputSource InputSource
        {
            get
            {
                if (inputSource == null || (inputSource is Object o && o == null)) inputSource = GetComponent<IInputSource>();
                return inputSource;
            }
            set => inputSource = value;
        }

        /// <summary>
        /// Keeps the rig at the motor's distance from its anchor's position, looking down at it from behind and
        /// above. The rig turns only to start behind a new anchor; it does not take the anchor's turns.
        /// </summary>
        private void LateUpdate()
        {
            if (Anchor == null) return;
            if (Anchor != followed)
            {
                followed = Anchor;
                yaw = Anchor.eulerAngles.y;
            }
            transform.rotation = Quaternion.Euler(Pitch, yaw, 0f);
            transform.position = Anchor.position - transform.forward * ActiveMotor.Distance;
        }
    }
}
