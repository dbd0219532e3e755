// Stand-in for Unity's post-processing package (not the package): volumes, profiles, effect settings and the camera's post-process layer keep what the game sets; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>The settings of one effect in a profile; active switches the effect.</summary>
    public class PostProcessEffectSettings : Object
    {
        public bool active = true;
    }

    /// <summary>Motion blur settings.</summary>
    public class MotionBlur : PostProcessEffectSettings
    {
    }

    /// <summary>A profile: the effect settings that a volume applies.</summary>
    public class PostProcessProfile : Object
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>The profile's first settings of type T, if it has any.</summary>
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (var s in settings)
            {
                if (s != null && s is T t)
                {
                    outSetting = t;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }
    }

    /// <summary>
    /// A volume that applies a profile. In place of the scene's profile asset, a volume starts with an
    /// empty profile of its own.
    /// </summary>
    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile = new PostProcessProfile();
    }

    /// <summary>Subpixel morphological anti-aliasing (SMAA) settings of a post-process layer.</summary>
    [System.Serializable]
    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality
        {
            Low,
            High,
        }

        public Quality quality;
    }

    /// <summary>The camera's post-process layer: its anti-aliasing mode and SMAA settings.</summary>
    public class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            SubpixelMorphologicalAntialiasing,
        }

        public Antialiasing antialiasingMode;

        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
    }
}
