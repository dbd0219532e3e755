/*
 * Cycles the multi-camera through its controllers on each Swap press, ignoring presses during a
 * transition.
 */
using UnityEngine;

using AdvancedUtilities.Cameras;

public class TESTSCENE_MultiCameraSwitcher : MonoBehaviour
{
    public MultiCameraController Camera;
    public KeyCode Swap = KeyCode.LeftShift;

    void Start()
    {

    }

    void Update()
    {
        if (Camera.IsSwitching)
        {
            return;
        }

        if (Input.GetKeyDown(Swap))
        {
            //increment index
            Camera.CurrentIndex++;

            //loop
            if (Camera.CurrentIndex > Camera.CameraControllers.Count - 1)
            {
                // With three controllers, index 2 becomes 3, exceeds 2 and wraps to 0.
                Camera.CurrentIndex = 0;
            }
        }
    }
}
