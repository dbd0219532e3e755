/*
 * Lets the player edit full screen, window size and graphics level in pending fields, and writes
 * them to the shared settings only in Apply. Start wires each widget's change handler to its
 * pending field and then calls Refresh, which reads the settings back into the fields and the
 * widgets. The graphics level is matched against the presets through one lazily made controller,
 * whose Model Refresh points at the stored setting before Apply uses it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The screen panel of the settings: full screen, the window size (one of Resolutions) and the
    /// graphics level, whose preset GraphicsSettingController picks (SetLevel) and recognises
    /// (GetCurrentModelLevel). Changes wait in pending values until Apply writes them to the
    /// settings and saves; Refresh reloads them.
    /// </summary>
    public class WgScreen : WgSettingPanel
    {
        /// <summary>
        /// The resolution slider's range is 0 to Length - 1, so every index it produces is valid
        /// here.
        /// </summary>
        private static readonly Vector2[] Resolutions =
        {
            new Vector2(1280, 720),
            new Vector2(1600, 900),
            new Vector2(1920, 1080),
        };

        [SerializeField]
        private Text blockTitle;

        [SerializeField]
        private WgToggle toggleFullScreen;

        [SerializeField]
        private Text textFullScreen;

        [SerializeField]
        private WgInputSlider sliderResolution;

        [SerializeField]
        private WgInputSlider sliderQuality;

        public StringTableController StringTable { get; set; }

        /// <summary>
        /// Pending values: the widgets edit them, Refresh reloads them, and only Apply writes them
        /// to the settings.
        /// </summary>
        private bool tempFullScreen;
        private int tempResolution;
        private GraphicsSetting.Level tempLevel;

        private GraphicsSettingController graphics;

        protected override void Start()
        {
            base.Start();
            // A table set from outside before Start is kept; a default one is made only when none
            // was given.
            if (StringTable == null)
            {
                StringTable = new StringTableController();
            }
            if (blockTitle != null)
            {
                blockTitle.text = StringTable["UISettingScreen"];
            }
            if (textFullScreen != null)
            {
                textFullScreen.text = StringTable["UISettingFullScreen"];
            }
            if (toggleFullScreen != null)
            {
                // A toggle change only updates the pending value; the stored setting stays as it
                // was until Apply.
                toggleFullScreen.onValueChanged += on =>
                {
                    toggleFullScreen.IsOn = on;
                    tempFullScreen = on;
                };
            }
            if (sliderResolution != null)
            {
                sliderResolution.SetTitle(StringTable["UISettingResolution"]);
                sliderResolution.SetRange(0, Resolutions.Length - 1, 1);
                sliderResolution.onValueChanged += value =>
                {
                    // The slider reports a float, so it is rounded to an index; for example 1.6
                    // becomes 2, the 1920 x 1080 entry.
                    tempResolution = Mathf.RoundToInt(value);
                    ShowResolution();
                };
            }
            if (sliderQuality != null)
            {
                sliderQuality.SetTitle(StringTable["UISettingQuality"]);
                // The slider's steps are the level values from 0 up to Fantastic's value, one step
                // per level.
                sliderQuality.SetRange(0, (int)GraphicsSetting.Level.Fantastic, 1);
                sliderQuality.onValueChanged += value =>
                {
                    tempLevel = (GraphicsSetting.Level)Mathf.RoundToInt(value);
                    ShowLevel();
                };
            }
            // Refresh runs after the handlers are attached so the widgets open showing the stored
            // values.
            Refresh();
        }

        /// <summary>Reloads the pending values from the settings.</summary>
        public override void Refresh()
        {
            tempFullScreen = GameSetting.FullScreen;
            // A stored size that matches no entry falls back to index 1 (see ResolutionIndex).
            tempResolution = ResolutionIndex(GameSetting.WindowSizeX, GameSetting.WindowSizeY);
            // With no stored graphics setting, the panel starts at Good.
            tempLevel = GameSetting.Graphics != null ? LevelOf(GameSetting.Graphics) : GraphicsSetting.Level.Good;

            if (toggleFullScreen != null)
            {
                toggleFullScreen.IsOn = tempFullScreen;
            }
            if (sliderResolution != null)
            {
                sliderResolution.Value = tempResolution;
            }
            if (sliderQuality != null)
            {
                sliderQuality.Value = (int)tempLevel;
            }
            // The subtitles are set here explicitly, so they match the reloaded values whatever
            // the widgets did on Value.
            ShowResolution();
            ShowLevel();
        }

        /// <summary>Writes the pending values, the level as a copy of its preset (applied to the scene), and saves.</summary>
        public override void Apply()
        {
            GameSetting.FullScreen = tempFullScreen;
            GameSetting.WindowSizeX = Resolutions[tempResolution].x;
            GameSetting.WindowSizeY = Resolutions[tempResolution].y;
            // The chosen preset is loaded first; the settings take the model only if the
            // controller then recognises it as that same level, and ApplySetting pushes it to the
            // scene.
            Graphics.SetLevel(tempLevel);
            if (Graphics.Model != null && Graphics.GetCurrentModelLevel() == tempLevel)
            {
                GameSetting.Graphics = Graphics.Model;
                Graphics.ApplySetting();
            }
            // The file is saved in every case, even when the graphics part was not taken.
            GameSetting.SaveToFile();
        }

        private void ShowResolution()
        {
            var size = Resolutions[tempResolution];
            sliderResolution?.SetSubTitle(size.x + " x " + size.y);
        }

        private void ShowLevel()
        {
            // The label key carries the level's number; a level of value 2 reads
            // "UIGraphicsSettingLevel2".
            sliderQuality?.SetSubTitle(StringTable[$"UIGraphicsSettingLevel{(int)tempLevel}"]);
        }

        private static int ResolutionIndex(float width, float height)
        {
            for (int i = 0; i < Resolutions.Length; i++)
            {
                // The sizes are stored as floats, so they are compared approximately rather than
                // with ==.
                if (Mathf.Approximately(Resolutions[i].x, width) && Mathf.Approximately(Resolutions[i].y, height))
                {
                    return i;
                }
            }
            // For example 2560 x 1440 is not in the list, so the panel shows 1600 x 900.
            return 1;
        }

        /// <summary>The controller of the graphics presets, made when the panel first needs it.</summary>
        private GraphicsSettingController Graphics
        {
            get
            {
                if (graphics == null)
                {
                    graphics = new GraphicsSettingController();
                }
                return graphics;
            }
        }

        /// <summary>The preset the setting equals, else its own quality level.</summary>
        private GraphicsSetting.Level LevelOf(GraphicsSetting setting)
        {
            // The shared controller keeps this setting as its Model after the method returns.
            Graphics.Model = setting;
            var level = Graphics.GetCurrentModelLevel();
            if (level != GraphicsSetting.Level.Custom)
            {
                return level;
            }
            // A setting that matches no preset uses its own quality level if that lies below
            // Custom; otherwise, such as a stored Custom level, it shows Good.
            return setting.QualityLevel < GraphicsSetting.Level.Custom ? setting.QualityLevel : GraphicsSetting.Level.Good;
        }
    }
}
