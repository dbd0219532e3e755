/*
 * Node that samples the scene's wind zone each frame at this object's horizontal position, and
 * reports a wind speed and a direction.
 */
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  風
    [Node("風")]
    public class WindGenerator : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances. The first Start that finds a WindZone caches it for the others.
        /// </summary>
        static WindZone wind;
        [Output("風速")]
        public FloatEvent onWindValueChange;
        [Output("風向")]
        public VectorEvent onWindVectorChange;
        /// 向量影響參數
        [Argument("向量影響參數")] public float vectorFactor;
        
        void Start()
        {
            if (wind == null)
                wind = FindObjectOfType<WindZone>();
        }
        
        void Update()
        {
            if (wind == null)
                return;
                
            var windPulse  = (Time.time * wind.windPulseFrequency);
            var direction = wind.transform.rotation * Vector3.forward;
            // The zone's heading flattened onto the ground plane and normalized. The pulse term
            // moves the sample point along this heading as time passes.
            var v3 = Vector3.ProjectOnPlane(direction, Vector3.up).normalized;
            var x = transform.position.x + v3.x * windPulse;
            var z = transform.position.z + v3.z * windPulse;
            var value  = Mathf.PerlinNoise(x, z);
            // The noise blends the strength from windMain at 0 to windTurbulence at 1.
            var speedVal = Mathf.Lerp(wind.windMain, wind.windTurbulence, value);
            // vectorFactor sets how far the output leans from straight up toward the zone's
            // heading. A factor of 0 always reports up, and Vector3.Lerp clamps the product at 1,
            // so noise 0.5 with factor 1 gives the normalized halfway vector.
            direction = Vector3.Lerp(Vector3.up, direction, value * vectorFactor).normalized;
            onWindValueChange?.Invoke(speedVal);
            onWindVectorChange?.Invoke(direction);
        }
    }
}
