/*
 * Holds one full set of graphics options: six plain properties and three nested groups, each group
 * a small class of value-typed options with its own Copy, Equals and GetHashCode. Each preset
 * getter passes its values positionally to Preset, which builds a fresh object with all three
 * groups filled, so changing one preset's result leaves later results untouched. Clone copies the
 * top object and then each group, which copies the whole state, since the groups hold only floats,
 * bools and enums. The outer Equals and GetHashCode defer to the groups' own, and a missing group
 * counts as a value of its own.
 */
using System;

namespace Fenratro
{
    /// <summary>
    /// The graphics part of SystemSetting, with one settings object for each of the sky, the post
    /// effects and the vegetation. The presets Fastest to Fantastic are the named levels; a new
    /// setting has the values of Good. Two settings are equal when all their values are.
    /// </summary>
    [Serializable]
    public class GraphicsSetting : ICloneable
    {
        /// <summary>The named levels, in the order of the engine's quality levels; Custom matches none.</summary>
        public enum Level
        {
            /// <summary>
            /// Fastest is 0 and each later level is one higher, so the cast in GetHashCode gives 0
            /// to 6.
            /// </summary>
            Fastest,
            Fast,
            Simple,
            Good,
            Beautiful,
            Fantastic,
            /// <summary>
            /// Custom is 6; none of the presets below uses it.
            /// </summary>
            Custom
        }

        /// <summary>
        /// Low is 0 and High is 1, which keeps the two shifted values in SkyDomeSetting's hash on
        /// separate bits.
        /// </summary>
        public enum BinaryQuality
        {
            Low,
            High
        }

        /// <summary>
        /// Values 0 to 2; PostProcessingSetting's hash shifts this above its six flag bits.
        /// </summary>
        public enum AntiAliasing
        {
            None,
            Low,
            High
        }

        /// <summary>
        /// Values 0 to 2 fill the two lowest bits of VegetationSetting's hash, below the flag
        /// values 4, 8 and 16.
        /// </summary>
        public enum VegetationPackage
        {
            Low,
            Mid,
            High
        }

        /// <summary>
        /// The six top-level defaults equal the Good preset's values, e.g. ShadowDistance 100 and
        /// CullingDistanceMultiplier 1.
        /// </summary>
        public Level QualityLevel { get; set; } = Level.Good;

        public bool PlayerIK { get; set; } = true;

        /// <summary>
        /// The presets range from 0.5 in Fastest to 1.5 in Fantastic.
        /// </summary>
        public float CullingDistanceMultiplier { get; set; } = 1f;

        /// <summary>
        /// Ranges from 0 in Fastest, where ShadowEnabled is false, to 200 in Fantastic.
        /// </summary>
        public float ShadowDistance { get; set; } = 100f;

        public bool ShadowEnabled { get; set; } = true;

        public bool VSync { get; set; } = true;

        /// <summary>
        /// Starts null on a new instance; Preset fills all three groups, and Clone, Equals and
        /// GetHashCode each allow for null.
        /// </summary>
        public SkyDomeSetting SkyDome { get; set; }

        public PostProcessingSetting PostProcessing { get; set; }

        public VegetationSetting Vegetation { get; set; }

        [Serializable]
        public class SkyDomeSetting
        {
            /// <summary>
            /// A memberwise copy is a full copy here, as the group holds only a float and two
            /// enums; Clone relies on this.
            /// </summary>
            internal SkyDomeSetting Copy()
            {
                return (SkyDomeSetting)MemberwiseClone();
            }

            public float GlobalParticleEmissionRates { get; set; } = 1f;

            public BinaryQuality AmbientQuality { get; set; } = BinaryQuality.High;

            public BinaryQuality CloudsQuality { get; set; } = BinaryQuality.Low;

            /// <summary>
            /// Compares the float exactly, with no tolerance.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is SkyDomeSetting other
                    && GlobalParticleEmissionRates == other.GlobalParticleEmissionRates
                    && AmbientQuality == other.AmbientQuality
                    && CloudsQuality == other.CloudsQuality;
            }

            public override int GetHashCode()
            {
                // Ambient sets bit 1 and clouds bit 2 before the XOR with the float's hash; in
                // Good, High ambient gives 2 and Low clouds 0.
                return GlobalParticleEmissionRates.GetHashCode() ^ ((int)AmbientQuality << 1) ^ ((int)CloudsQuality << 2);
            }
        }

        [Serializable]
        public class PostProcessingSetting
        {
            internal PostProcessingSetting Copy()
            {
                return (PostProcessingSetting)MemberwiseClone();
            }

            public bool Occlusion { get; set; } = true;

            public bool Bloom { get; set; } = true;

            public bool EyeAdaptation { get; set; }

            public bool ScreenSpaceShadow { get; set; }

            public bool PostProcessVolume { get; set; } = true;

            public bool Beautify { get; set; }

            public AntiAliasing AntiAliasing { get; set; } = AntiAliasing.Low;

            public override bool Equals(object obj)
            {
                return obj is PostProcessingSetting other
                    && Occlusion == other.Occlusion
                    && Bloom == other.Bloom
                    && EyeAdaptation == other.EyeAdaptation
                    && ScreenSpaceShadow == other.ScreenSpaceShadow
                    && PostProcessVolume == other.PostProcessVolume
                    && Beautify == other.Beautify
                    && AntiAliasing == other.AntiAliasing;
            }

            public override int GetHashCode()
            {
                // Each bool owns one bit: in Good, Occlusion 1, Bloom 2 and PostProcessVolume 16
                // give 19.
                int flags = (Occlusion ? 1 : 0) | (Bloom ? 2 : 0) | (EyeAdaptation ? 4 : 0) | (ScreenSpaceShadow ? 8 : 0)
                    | (PostProcessVolume ? 16 : 0) | (Beautify ? 32 : 0);
                // AntiAliasing moves to bit 6 and up, past the six flags: Good's Low gives 64, and
                // 19 ^ 64 is 83.
                return flags ^ ((int)AntiAliasing << 6);
            }
        }

        [Serializable]
        public class VegetationSetting
        {
            internal VegetationSetting Copy()
            {
                return (VegetationSetting)MemberwiseClone();
            }

            public VegetationPackage Package { get; set; } = VegetationPackage.Mid;

            public bool TouchReact { get; set; } = true;

            public bool FarVegetations { get; set; }

            public bool Enable { get; set; } = true;

            public override bool Equals(object obj)
            {
                return obj is VegetationSetting other
                    && Package == other.Package
                    && TouchReact == other.TouchReact
                    && FarVegetations == other.FarVegetations
                    && Enable == other.Enable;
            }

            public override int GetHashCode()
            {
                // Package takes bits 0 and 1, so no bits collide: Good gives Mid 1 ^ 4 ^ 16 = 21.
                return (int)Package ^ (TouchReact ? 4 : 0) ^ (FarVegetations ? 8 : 0) ^ (Enable ? 16 : 0);
            }
        }

        #region Presets
        /// <summary>
        /// Each preset getter builds a new object on every call.
        /// </summary>
        public static GraphicsSetting Fastest
        {
            get
            {
                return Preset(Level.Fastest, false, 0.5f, 0f, false, false,
                    0.25f, BinaryQuality.Low, BinaryQuality.Low,
                    false, false, false, false, false, false, AntiAliasing.None,
                    VegetationPackage.Low, false, false, false);
            }
        }

        public static GraphicsSetting Fast
        {
            get
            {
                // Unlike Fastest, Fast has ShadowDistance 30 with shadows on, and vegetation
                // enabled.
                return Preset(Level.Fast, false, 0.6f, 30f, true, false,
                    0.5f, BinaryQuality.Low, BinaryQuality.Low,
                    false, false, false, false, false, false, AntiAliasing.None,
                    VegetationPackage.Low, false, false, true);
            }
        }

        public static GraphicsSetting Simple
        {
            get
            {
                // Simple is the first preset with PlayerIK, VSync, the post-process volume and Low
                // anti-aliasing.
                return Preset(Level.Simple, true, 0.75f, 60f, true, true,
                    0.75f, BinaryQuality.Low, BinaryQuality.Low,
                    false, false, false, false, true, false, AntiAliasing.Low,
                    VegetationPackage.Low, false, false, true);
            }
        }

        public static GraphicsSetting Good
        {
            get
            {
                // Good's values equal a new object's defaults and those of new groups, so Equals
                // between the two holds.
                return Preset(Level.Good, true, 1f, 100f, true, true,
                    1f, BinaryQuality.High, BinaryQuality.Low,
                    true, true, false, false, true, false, AntiAliasing.Low,
                    VegetationPackage.Mid, true, false, true);
            }
        }

        public static GraphicsSetting Beautiful
        {
            get
            {
                // Beautiful adds High clouds, eye adaptation, Beautify, High anti-aliasing and far
                // vegetation to Good.
                return Preset(Level.Beautiful, true, 1.25f, 150f, true, true,
                    1f, BinaryQuality.High, BinaryQuality.High,
                    true, true, true, false, true, true, AntiAliasing.High,
                    VegetationPackage.Mid, true, true, true);
            }
        }

        public static GraphicsSetting Fantastic
        {
            get
            {
                // Fantastic is the only preset with screen-space shadows and the High vegetation
                // package.
                return Preset(Level.Fantastic, true, 1.5f, 200f, true, true,
                    1f, BinaryQuality.High, BinaryQuality.High,
                    true, true, true, true, true, true, AntiAliasing.High,
                    VegetationPackage.High, true, true, true);
            }
        }

        /// <summary>
        /// Arguments run top-level first, then sky, post effects and vegetation, with the last bool
        /// becoming Vegetation.Enable; because they are positional, two swapped bools still
        /// compile, so check any change against this list.
        /// </summary>
        private static GraphicsSetting Preset(Level level, bool playerIK, float cullingDistance, float shadowDistance,
            bool shadow, bool vSync, float particleRates, BinaryQuality ambient, BinaryQuality clouds,
            bool occlusion, bool bloom, bool eyeAdaptation, bool screenSpaceShadow, bool postProcessVolume,
            bool beautify, AntiAliasing antiAliasing, VegetationPackage package, bool touchReact,
            bool farVegetations, bool vegetation)
        {
            return new GraphicsSetting
            {
                QualityLevel = level,
                PlayerIK = playerIK,
                CullingDistanceMultiplier = cullingDistance,
                ShadowDistance = shadowDistance,
                ShadowEnabled = shadow,
                VSync = vSync,
                SkyDome = new SkyDomeSetting
                {
                    GlobalParticleEmissionRates = particleRates,
                    AmbientQuality = ambient,
                    CloudsQuality = clouds
                },
                PostProcessing = new PostProcessingSetting
                {
                    Occlusion = occlusion,
                    Bloom = bloom,
                    EyeAdaptation = eyeAdaptation,
                    ScreenSpaceShadow = screenSpaceShadow,
                    PostProcessVolume = postProcessVolume,
                    Beautify = beautify,
                    AntiAliasing = antiAliasing
                },
                Vegetation = new VegetationSetting
                {
                    Package = package,
                    TouchReact = touchReact,
                    FarVegetations = farVegetations,
                    Enable = vegetation
                }
            };
        }
        #endregion

        /// <summary>A deep copy: the sky, post effect and vegetation settings are copied too.</summary>
        public object Clone()
        {
            // MemberwiseClone copies the six value-typed properties but shares the groups, so the
            // next steps replace each group.
            var copy = (GraphicsSetting)MemberwiseClone();
            // A null group stays null in the copy.
            copy.SkyDome = SkyDome?.Copy();
            copy.PostProcessing = PostProcessing?.Copy();
            copy.Vegetation = Vegetation?.Copy();
            return copy;
        }

        public override bool Equals(object obj)
        {
            // Nested groups go through the static object.Equals: two nulls match, a null and a
            // group do not, and otherwise the group's own Equals decides.
            return obj is GraphicsSetting other
                && QualityLevel == other.QualityLevel
                && PlayerIK == other.PlayerIK
                && CullingDistanceMultiplier == other.CullingDistanceMultiplier
                && ShadowDistance == other.ShadowDistance
                && ShadowEnabled == other.ShadowEnabled
                && VSync == other.VSync
                && Equals(SkyDome, other.SkyDome)
                && Equals(PostProcessing, other.PostProcessing)
                && Equals(Vegetation, other.Vegetation);
        }

        public override int GetHashCode()
        {
            // Folds each part in by times 31 plus; the three bools share one step as 1, 2 and 4,
            // so all three true add 7.
            int hash = (int)QualityLevel;
            hash = hash * 31 + CullingDistanceMultiplier.GetHashCode();
            hash = hash * 31 + ShadowDistance.GetHashCode();
            hash = hash * 31 + (PlayerIK ? 1 : 0) + (ShadowEnabled ? 2 : 0) + (VSync ? 4 : 0);
            // A null group adds 0.
            hash = hash * 31 + (SkyDome?.GetHashCode() ?? 0);
            hash = hash * 31 + (PostProcessing?.GetHashCode() ?? 0);
            return hash * 31 + (Vegetation?.GetHashCode() ?? 0);
        }
    }
}
