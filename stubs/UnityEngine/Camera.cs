// Stand-in for the Unity engine: cameras, lights, the screen and the quality settings keep what the code
// sets; camera maths is a plain perspective projection; gizmos and immediate drawing do nothing.
namespace UnityEngine
{
    /// <summary>A fixed screen of 1920 x 1080 pixels.</summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        /// <summary>The vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        private float Aspect => (float)Screen.width / Screen.height;
        private float Focal => 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>Pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x * Focal / Aspect / local.z, y = local.y * Focal / local.z;
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, local.z);
        }

        /// <summary>The ray from the camera's position through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = position.x / Screen.width * 2f - 1f, y = position.y / Screen.height * 2f - 1f;
            return new Ray(transform.position, transform.rotation * new Vector3(x * Aspect / Focal, y / Focal, 1f));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public class Projector : Behaviour
    {
        public float farClipPlane { get; set; } = 100f;
        public float orthographicSize { get; set; } = 10f;
    }

    public class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
        public float windTurbulence { get; set; } = 1f;
        public float windPulseFrequency { get; set; } = 0.5f;
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        private static int level;

        public static float shadowDistance { get; set; } = 150f;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    /// <summary>Nothing is rendered, so no file is written.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) { }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad)
        {
            position = pos;
            radius = rad;
        }
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
