/*
 * Watches the multi-camera's active controller and, when a Swap press leaves the lock-target
 * controller, copies its camera rotation into the basic controller.
 */
using UnityEngine;

using AdvancedUtilities.Cameras;

public class TESTSCENE_MultiCameraLockRotationAdjuster : MonoBehaviour
{
    public TESTSCENE_MultiCameraSwitcher Switcher;
    public LockTargetCameraController LockTarget;
    public BasicCameraController Basic;
    private CameraController _previous;

    void Start()
    {
        _previous = Switcher.Camera.CurrentCameraController;
    }

    void Update()
    {
        //if switching away from lock target
        if (_previous == LockTarget && _previous != Switcher.Camera.CurrentCameraController && Input.GetKeyDown(Switcher.Swap))
        {
            //update basic rotation
            Basic.Rotation.SetRotation(LockTarget.CameraTransform.Rotation, false);
        }

        // Recorded after the check so the next frame compares against this frame's controller.
        _previous = Switcher.Camera.CurrentCameraController;
    }
}
