// Stand-in for Enviro Sky (not the product): the sky's quality, light and cloud settings keep the values the game sets; no sky is drawn.
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>The sky dome of the main scene.</summary>
public class EnviroSky : MonoBehaviour
{
    public enum EnviroCloudsMode
    {
        Flat,
        Volume,
    }

    [System.Serializable]
    public class EnviroQualitySettings
    {
        /// <summary>Scales the emission rate of the sky's particle effects (rain, snow, ...).</summary>
        public float GlobalParticleEmissionRates = 1f;
    }

    [System.Serializable]
    public class EnviroLightSettings
    {
        public AmbientMode ambientMode;
    }

    public EnviroQualitySettings qualitySettings = new EnviroQualitySettings();

    public EnviroLightSettings lightSettings = new EnviroLightSettings();

    public EnviroCloudsMode cloudsMode;
}

/// <summary>The sky's image effect on the camera; only enabled is kept.</summary>
public class EnviroSkyRendering : MonoBehaviour
{
}
