// Stand-in for Advanced Utilities' cameras (not the product): camera controllers, a switcher between them, and the rotations they keep; nothing moves a camera.
using System.Collections.Generic;
using UnityEngine;

namespace AdvancedUtilities.Cameras
{
    /// <summary>A camera controller that the multi-camera controller can switch to.</summary>
    public class CameraController : MonoBehaviour
    {
    }

    /// <summary>A controller's virtual camera transform.</summary>
    [System.Serializable]
    public class CameraTransform
    {
        public Quaternion Rotation { get; set; } = Quaternion.identity;
    }

    /// <summary>A controller's rotation, which can be set from another camera's.</summary>
    [System.Serializable]
    public class CameraRotation
    {
        public Quaternion Rotation { get; private set; } = Quaternion.identity;

        /// <summary>Takes the rotation; smooth asks for an eased turn, which nothing animates here.</summary>
        public void SetRotation(Quaternion rotation, bool smooth)
        {
            Rotation = rotation;
        }
    }

    /// <summary>A free camera controller with its rotation.</summary>
    public class BasicCameraController : CameraController
    {
        public CameraRotation Rotation = new CameraRotation();
    }

    /// <summary>A camera controller locked on a target, with its camera transform.</summary>
    public class LockTargetCameraController : CameraController
    {
        public CameraTransform CameraTransform = new CameraTransform();
    }

    /// <summary>Switches between camera controllers by index; switches are instant.</summary>
    public class MultiCameraController : MonoBehaviour
    {
        public List<CameraController> CameraControllers = new List<CameraController>();

        /// <summary>The index of the controller in use.</summary>
        public int CurrentIndex;

        /// <summary>True while a switch is under way; a switch takes no time here, so never.</summary>
        public bool IsSwitching => false;

        /// <summary>The controller at CurrentIndex, or null when the index is outside the list.</summary>
        public CameraController CurrentCameraController =>
            CurrentIndex >= 0 && CurrentIndex < CameraControllers.Count ? CameraControllers[CurrentIndex] : null;
    }
}
