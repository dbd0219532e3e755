namespace Fenratro.UI
{
    /// <summary>
    /// A panel of the settings form for one group of SystemSetting: Apply writes its pending values
    /// and saves them, Refresh reloads them from the settings.
    /// </summary>
    public class WgSettingPanel : UIBlock
    {
        protected SystemSetting GameSetting
        {
            get { return Game.Setting; }
        }

        /// <summary>The selected slider of the panel, or null.</summary>
        public WgInputSlider CurrentSlider
        {
            get
            {
                var current = InputSelectable.Current;
                if (current == null || !current.activeInHierarchy)
                {
                    return null;
                }
                var system = UnityEngine.EventSystems.EventSystem.current;
                if (system != null && system.currentSelectedGameObject != current)
                {
                    return null;
                }
                return current.GetComponent<WgInputSlider>();
            }
        }

        public virtual void Apply()
        {
            GameSetting.SaveToFile();
        }

        public virtual void Refresh()
        {
        }
    }
}
