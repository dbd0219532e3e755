/*
 * Node that makes a group of lights flicker. Awake gives each light its own random offset into
 * Perlin noise. While flashing is on, Update maps each light's noise sample to an intensity
 * between the minimum and maximum values. SetIntensity sets one fixed intensity instead, and
 * StartFlashing and StopFlashing toggle the per-frame flicker.
 */
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    /// 閃爍燈光
    [Node("閃爍燈光")]
    public class FlashingLight : MonoBehaviour
    {
        /// 開始閃爍
        [Argument("開始閃爍")] public bool start;
        /// 最小值
        [Argument("最小值")]  public float minValue;
        /// 最大值
        [Argument("最大值")]  public float maxValue;
        /// 速度
        [Argument("速度")]    public float speed;
        /// 父物件
        [Argument("父物件")] public GameObject parent;
        /// 要變化的燈
        [Argument("要變化的燈")] public Light[] lights;

        /// <summary>
        /// Per-light noise offsets indexed like lights, so lights sampled at the same moment still
        /// flicker out of step.
        /// </summary>
        float[] x;
        float[] y;
        
        void Awake()
        {
            if (parent != null)
                lights = parent.GetComponentsInChildren<Light>();

            x = new float[lights.Length];
            y = new float[lights.Length];
            for (int i = 0; i < lights.Length; i++)
            {
                // The int overload of Random.Range is chosen here, so the offsets are whole
                // numbers from -100 to 99.
                x[i] = Random.Range(-100, 100);
                y[i] = Random.Range(-100, 100);
            }
        }

        [Input("燈光強度")]
        public void SetIntensity(float value)
        {
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] == null)
                    continue;

                // Lights whose own GameObject is inactive are skipped and keep their old
                // intensity.
                if (lights[i].gameObject.activeSelf)
                    lights[i].intensity = value;
            }
        }

        ///  開始閃
        [Input("開始閃")]
        public void StartFlashing()
        {
            start = true;
        }

        ///  停止閃
        [Input("停止閃")]
        public void StopFlashing()
        {
            start = false;
        }

        private void Update()
        {
            if (!start || !enabled || lights.Length == 0)
                return;

            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] == null)
                    continue;

                if (lights[i].gameObject.activeSelf)
                    lights[i].intensity = Mathf.Lerp(minValue, maxValue, Mathf.PerlinNoise((Time.time * speed) + x[i], y[i]));
            }
        }
    }
}
