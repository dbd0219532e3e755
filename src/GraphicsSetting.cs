using System;

namespace Fenratro
{
    /// <summary>
    /// The graphics part of SystemSetting, with one settings object for each of the sky, the post
    /// effects and the vegetation.
    /// </summary>
    [Serializable]
    public class GraphicsSetting
    {
        public SkyDomeSetting SkyDome { get; set; }

        public PostProcessingSetting PostProcessing { get; set; }

        public VegetationSetting Vegetation { get; set; }

        [Serializable]
        public class SkyDomeSetting
        {
        }

        [Serializable]
        public class PostProcessingSetting
        {
        }

        [Serializable]
        public class VegetationSetting
        {
        }
    }
}
