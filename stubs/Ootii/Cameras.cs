// Stand-in for ootii's camera controller (not the product): the camera rig's settings that the game reads and writes are kept as set; the rig follows its anchor, nothing else moves the camera.
using com.ootii.Input;
using UnityEngine;

namespace com.ootii.Cameras
{
    /// <summary>A camera motor; the game sets how far it keeps the camera from the anchor.</summary>
    public class CameraMotor
    {
        public float Distance;
    }

    /// <summary>The camera rig that follows an anchor.</summary>
    public class CameraController : MonoBehaviour
    {
        private Camera camera;
        private IInputSource inputSource;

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

        /// <summary>Keeps the rig behind its anchor at the motor's distance, facing the anchor's way.</summary>
        private void LateUpdate()
        {
            if (Anchor == null) return;
            transform.rotation = Anchor.rotation;
            transform.position = Anchor.position - Anchor.forward * ActiveMotor.Distance;
        }
    }
}
