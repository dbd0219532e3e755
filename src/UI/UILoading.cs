using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The plain loading screen: a "Loading" text.
    /// </summary>
    public class UILoading : UIForm
    {
        [SerializeField]
        private Text loadingText;

        public override void Show()
        {
            base.Show();
            if (loadingText != null)
            {
                loadingText.text = new StringTableController()["Loading"];
            }
        }
    }
}
