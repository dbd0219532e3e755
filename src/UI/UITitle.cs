using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The title banner: the game's version and platform.
    /// </summary>
    public class UITitle : UIForm
    {
        [SerializeField]
        private Text version;

        public override void Show()
        {
            base.Show();
            if (version != null)
            {
                version.text = GameConfig.GameVersion + GameConfig.GamePlatform;
            }
        }
    }
}
