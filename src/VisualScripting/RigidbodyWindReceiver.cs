/*
 * Node that pushes a set of rigidbodies with the scene's wind zone every physics step, and reports
 * the wind at its own position as a speed and a direction. The force at a point blends the zone's
 * main and turbulence strengths by Perlin noise, scrolled over time by the pulse frequency, and
 * points along the zone's forward axis.
 */
using Fenratro.Events;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  風力影響 (Rigidbody)
    [Node("風力影響 (Rigidbody)")]
    public class RigidbodyWindReceiver : MonoBehaviour
    {
        /// <summary>
        /// Static, so the first instance to start finds the wind zone and later instances reuse it.
        /// While none is found, each Start searches again.
        /// </summary>
        static WindZone wind;
        [Output("風速")]
        public FloatEvent onWindValueChange;
        [Output("風向")]
        public VectorEvent onWindVectorChange;
        /// 受影響的物件
        [Argument("受影響的物件")] public Rigidbody[] target;

        /// <summary>
        /// Force mode passed to AddForce for every target rigidbody.
        /// </summary>
        public ForceMode mode;


        void Start()
        {
            if (wind == null)
                wind = FindObjectOfType<WindZone>();
        }

        void FixedUpdate()
        {
            if (wind == null)
                return;

            for (int i = 0; i < target.Length; i++)
            {
                var windForce = GetWindForce(target[i].position);
                target[i].AddForce(windForce, mode);
            }

            var g = GetWindForce(transform.position);
            onWindValueChange?.Invoke(g.magnitude);
            onWindVectorChange?.Invoke(g);
        }

        ///  取得風力
        Vector3 GetWindForce(Vector3 point)
        {
            return GetWindForce(point.x, point.z);
        }

        /// 取得風力
        Vector3 GetWindForce(float x, float z)
        {
            var windPulse  = (Time.time * wind.windPulseFrequency);
            // The same time offset is added to x and z, so the sample drifts diagonally through
            // the noise. Height has no effect.
            var noiseValue = Mathf.PerlinNoise(x + windPulse, z + windPulse);
            // Mathf.Lerp clamps the noise to 0 to 1. For example, main 1, turbulence 3 and noise
            // 0.25 give a strength of 1.5 along the zone's forward direction.
            return Mathf.Lerp(wind.windMain, wind.windTurbulence, noiseValue) * wind.transform.forward;
        }
    }
}
