/*
 * Opens a UI form named by text when the action runs: the name is resolved by reflection to a
 * UIForm subclass in UIForm's own assembly and namespace, and UIManager.Open is called with that
 * type.
 */
using Fenratro.UI;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// Opens a form by its class name (UIRest, UIRepair, UIDecompose, ...), as a talk option that
    /// offers it does.
    /// </summary>
    [Description("動作/介面/開啟介面")]
    public class OpenUIAction : GameAction
    {
        [InputField("介面名稱")]
        public string formName;

        public override bool GetValue()
        {
            if (!Application.isPlaying || formName.IsNullOrEmpty())
            {
                return false;
            }
            // For example "UIRest" is looked up as UIForm's namespace plus ".UIRest", so a form in
            // any other namespace is not found.
            var type = typeof(UIForm).Assembly.GetType(typeof(UIForm).Namespace + "." + formName);
            if (type == null || !typeof(UIForm).IsAssignableFrom(type))
            {
                Logger.LogError("找不到介面 " + formName);
                return false;
            }
            // Open is generic, so it is bound to the found type at run time and invoked on Game.UI
            // with no arguments.
            typeof(UIManager).GetMethod(nameof(UIManager.Open)).MakeGenericMethod(type).Invoke(Game.UI, null);
            return base.GetValue();
        }

        public override string ToString()
        {
            return "開啟介面 " + formName;
        }
    }
}
