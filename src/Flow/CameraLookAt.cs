using com.ootii.Cameras;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// Put on the camera rig, it keeps the rig's camera turned to the target every frame until it
    /// is removed (ReturnCamera, the end of a movie).
    /// </summary>
    public class CameraLookAt : MonoBehaviour
    {
        public GameObject target;

        private void LateUpdate()
        {
            if (target == null)
            {
                return;
            }
            var camera = GetComponent<CameraController>()?.Camera;
            var eye = camera != null ? camera.transform : transform;
            eye.LookAt(target.transform.position);
        }
    }
}
