/*
 * Applies a GraphicsSetting model to Unity's quality settings and to components in the scene:
 * camera effects, the sky system, vegetation and the player's IK. The constructor looks up those
 * components once and keeps them in fields, searching the player-tagged object, the main camera
 * and the root objects of the scene named Main; components created later are not picked up.
 * ApplySetting writes the top-level values itself and hands the sky, post-processing and
 * vegetation groups to three helpers. SetLevel and GetCurrentModelLevel convert between the model
 * and the preset table.
 */
using Fenratro;
using Fenratro.UI;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using AwesomeTechnologies.VegetationSystem;
using AwesomeTechnologies.TouchReact;
using GPUInstancer;
using UmbraEvolution;

namespace Fenratro.UI
{
    public class GraphicsSettingController : Controller<GraphicsSetting>
    {
        /// <summary>
        /// Preset table shared by SetLevel, which clones an entry, and GetCurrentModelLevel, which
        /// compares the model against every entry. Custom has no entry here, so it can only come
        /// out of that comparison and is never a target of SetLevel.
        /// </summary>
        static Dictionary<GraphicsSetting.Level, GraphicsSetting> defaultSetting = new Dictionary<GraphicsSetting.Level, GraphicsSetting>()
        {
            { GraphicsSetting.Level.Fastest, GraphicsSetting.Fastest },
            { GraphicsSetting.Level.Fast, GraphicsSetting.Fast },
            { GraphicsSetting.Level.Simple, GraphicsSetting.Simple },
            { GraphicsSetting.Level.Good, GraphicsSetting.Good },
            { GraphicsSetting.Level.Beautiful, GraphicsSetting.Beautiful },
            { GraphicsSetting.Level.Fantastic, GraphicsSetting.Fantastic },
        };

        /// <summary>
        /// Asset names of the vegetation packages. They are compared with the lowercased name of
        /// the loaded package and also form the asset file name, so they must stay lowercase.
        /// </summary>
        static Dictionary<GraphicsSetting.VegetationPackage, string> vegetationPackageName =
            new Dictionary<GraphicsSetting.VegetationPackage, string>()
        {
            { GraphicsSetting.VegetationPackage.High, "j2_vs_pro" },
            { GraphicsSetting.VegetationPackage.Mid, "j2_vs_pro_low" },
            { GraphicsSetting.VegetationPackage.Low, "j2_vs_pro_lowest" },
        };

        GrounderFBBIK playerIK;
        PerLayerCulling culling;
        EnviroSky enviroSky;
        EnviroSkyRendering enviroSkyRendering;
        AmplifyOcclusionBase occlusion;
        AmplifyBloom.AmplifyBloomBase bloom;
        BeautifyEffect.Beautify beautify;
        DeluxeEyeAdaptation eyeAdaptation;
        NGSS_ContactShadows screenSpaceShadows;
        PostProcessLayer postProcessLayer;
        PostProcessVolume postProcessVolume;
        VegetationSystemPro vegetation;
        GPUInstancerDetailManager instancerManager;
        TouchReactSystem touchReact;
        TouchReactCollider touchReactCollider;

        public GraphicsSettingController() :
            base()
        {
            // Player-side components stay null when no object carries the player tag. ApplySetting
            // then skips them.
            GameObject playerObject = GameObject.FindGameObjectWithTag(GameConfig.PlayerTag);
            if (playerObject)
            {
                playerIK = playerObject.GetComponentInChildren<GrounderFBBIK>();
                touchReactCollider = playerObject.GetComponentInChildren<TouchReactCollider>();
            }
            Camera mainCamera = Game.CameraController.Camera;
            if (mainCamera)
            {
                culling = mainCamera.GetComponent<PerLayerCulling>();
                occlusion = mainCamera.GetComponent<AmplifyOcclusionBase>();
                bloom = mainCamera.GetComponent<AmplifyBloom.AmplifyBloomBase>();
                beautify = mainCamera.GetComponent<BeautifyEffect.Beautify>();
                eyeAdaptation = mainCamera.GetComponent<DeluxeEyeAdaptation>();
                screenSpaceShadows = mainCamera.GetComponent<NGSS_ContactShadows>();
                enviroSkyRendering = mainCamera.GetComponent<EnviroSkyRendering>();
                postProcessLayer = mainCamera.GetComponent<PostProcessLayer>();
                postProcessVolume = mainCamera.GetComponent<PostProcessVolume>();
            }

            // Each field keeps the first match across the root objects. EnviroSky and the detail
            // manager are read with GetComponent, so they must sit on a root object itself. The
            // vegetation and touch-react systems are searched among children, including inactive
            // ones, so the vegetation system is still found after its root has been deactivated.
            Scene mainScene = SceneManager.GetSceneByName("Main");
            GameObject[] rootObjects = mainScene.GetRootGameObjects();
            for (int i = 0; i < rootObjects.Length; i++)
            {
                if (enviroSky == null)
                {
                    enviroSky = rootObjects[i].GetComponent<EnviroSky>();
                }
                if (vegetation == null)
                {
                    vegetation = rootObjects[i].GetComponentInChildren<VegetationSystemPro>(true);
                }
                if (touchReact == null)
                {
                    touchReact = rootObjects[i].GetComponentInChildren<TouchReactSystem>(true);
                }
                if (instancerManager == null)
                {
                    instancerManager = rootObjects[i].GetComponent<GPUInstancerDetailManager>();
                }
            }
        }

        public void ApplySetting()
        {
            ApplySetting(Model);
        }

        public void ApplySetting(GraphicsSetting setting)
        {

            // culling, enviroSky and vegetation are used without null checks, unlike playerIK and the
            // optional camera effects below.
            if (playerIK)
            {
                playerIK.enabled = setting.PlayerIK;
            }
            culling.distanceMultiplier = setting.CullingDistanceMultiplier;

            // The quality level is switched only when it differs, and before the shadow and vSync
            // writes below, because switching the level resets those values to the level's own
            // defaults. The enum value is used as the quality index, so its values must follow the
            // order of the project's quality list.
            int gameLevel = QualitySettings.GetQualityLevel();
            int controlLevel = (int)setting.QualityLevel;
            if (gameLevel != controlLevel)
            {
                QualitySettings.SetQualityLevel(controlLevel, true);
            }
            QualitySettings.shadowDistance = setting.ShadowDistance;
            // Shadows are either hard only or off; soft shadows are never chosen here. A
            // vSyncCount of 1 waits for every vertical blank.
            QualitySettings.shadows = setting.ShadowEnabled ? ShadowQuality.HardOnly : ShadowQuality.Disable;
            QualitySettings.vSyncCount = setting.VSync ? 1 : 0;

            OnSkyDomePropertyChange(setting.SkyDome);
            OnPostProcessingPropertyChange(setting.PostProcessing);
            OnVegetationSettingPropertyChange(setting.Vegetation);
        }

        /// <summary>
        /// Only BinaryQuality.High selects trilight ambient and volumetric clouds; every other
        /// value gives flat ambient and flat clouds.
        /// </summary>
        void OnSkyDomePropertyChange(GraphicsSetting.SkyDomeSetting setting)
        {
            enviroSky.qualitySettings.GlobalParticleEmissionRates = setting.GlobalParticleEmissionRates;
            enviroSky.lightSettings.ambientMode = setting.AmbientQuality == GraphicsSetting.BinaryQuality.High ?
                UnityEngine.Rendering.AmbientMode.Trilight : UnityEngine.Rendering.AmbientMode.Flat;
            enviroSky.cloudsMode = setting.CloudsQuality == GraphicsSetting.BinaryQuality.High ?
                EnviroSky.EnviroCloudsMode.Volume : EnviroSky.EnviroCloudsMode.Flat;
        }

        void OnPostProcessingPropertyChange(GraphicsSetting.PostProcessingSetting setting)
        {
            if (occlusion)
            {
                occlusion.enabled = setting.Occlusion;
            }
            if (bloom)
            {
                bloom.enabled = setting.Bloom;
            }
            if (eyeAdaptation)
            {
                eyeAdaptation.enabled = setting.EyeAdaptation;
            }
            if (screenSpaceShadows)
            {
                screenSpaceShadows.enabled = setting.ScreenSpaceShadow;
            }
            if (postProcessVolume)
            {
                postProcessVolume.enabled = setting.PostProcessVolume;
            }
            if (beautify)
            {
                beautify.enabled = setting.Beautify;
            }
            if (postProcessLayer)
            {
                // Low and High both use SMAA at the matching quality; a value other than None, Low
                // or High leaves the current mode as it is.
                switch (setting.AntiAliasing)
                {
                    case GraphicsSetting.AntiAliasing.None:
                        postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                        break;
                    case GraphicsSetting.AntiAliasing.Low:
                        postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                        postProcessLayer.subpixelMorphologicalAntialiasing.quality =
                            UnityEngine.Rendering.PostProcessing.SubpixelMorphologicalAntialiasing.Quality.Low;
                        break;
                    case GraphicsSetting.AntiAliasing.High:
                        postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                        postProcessLayer.subpixelMorphologicalAntialiasing.quality =
                            UnityEngine.Rendering.PostProcessing.SubpixelMorphologicalAntialiasing.Quality.High;
                        break;
                    default:
                        break;
                }
            }
        }

        void OnVegetationSettingPropertyChange(GraphicsSetting.VegetationSetting setting)
        {
            // An unknown package value throws KeyNotFoundException here. An empty package list
            // gives an empty name that matches no label, so a package is then loaded. Example: Mid
            // gives j2_vs_pro_low. If the first package is named J2_VS_PRO_LOW, the lowercased
            // names match and nothing is reloaded; otherwise
            // assets/awesometechnologies/forj2/j2_vs_pro_low.asset is loaded.
            string label = vegetationPackageName[setting.Package];
            string packageName = vegetation.VegetationPackageProList.Count > 0 ?
                vegetation.VegetationPackageProList[0].name.ToLower() : string.Empty;
            if (label != packageName)
            {
                string path = $"assets/awesometechnologies/forj2/{label}.asset";
                VegetationPackagePro package = Game.Resource.Load<VegetationPackagePro>(path);
                if (package)
                {
                    List<VegetationPackagePro> vegetationPackage =
                        vegetation.VegetationPackageProList;

                    // The list ends up holding only the new package, which is what the index-0
                    // comparison above reads on the next call; RefreshVegetationSystem makes the
                    // system pick up the change. A failed load keeps the old package.
                    vegetationPackage.Clear();
                    vegetationPackage.Add(package);

                    vegetation.RefreshVegetationSystem();
                }
                else
                {
                    Debug.LogError("Can't find package " + label);
                }
            }

            if (touchReact)
            {
                touchReact.enabled = setting.TouchReact;
            }
            if (instancerManager)
            {
                instancerManager.enabled = setting.FarVegetations;
            }
            if (touchReactCollider)
            {
                touchReactCollider.enabled = setting.TouchReact;
            }
            // Enable toggles the whole root hierarchy of the vegetation system rather than a
            // single component, and only when its active state differs.
            if (vegetation.gameObject.transform.root.gameObject.activeSelf != setting.Enable)
            {
                vegetation.gameObject.transform.root.gameObject.SetActive(setting.Enable);
            }

        }

        public void SetLevel(GraphicsSetting.Level level)
        {
            if (defaultSetting.ContainsKey(level))
            {
                // Cloning keeps later edits of the model from changing the shared preset; a level
                // without an entry leaves the model unchanged.
                Model = defaultSetting[level].Clone() as GraphicsSetting;
            }
        }

        public GraphicsSetting.Level GetCurrentModelLevel()
        {
            // Returns the first preset that Model.Equals reports as equal, so any edit that makes
            // the model differ from all presets yields Custom.
            foreach (var item in defaultSetting)
            {
                if (Model.Equals(item.Value))
                {
                    return item.Key;
                }
            }
            return GraphicsSetting.Level.Custom;
        }
    }

}
