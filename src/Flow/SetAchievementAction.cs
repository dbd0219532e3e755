using Fenratro.Data;

namespace Fenratro.Flow
{
    /// <summary>
    /// Changes an achievement flag. Achievement flags live on the game's blackboard like the
    /// other flags, where AchievementManager watches those of the achievements of each mode.
    /// </summary>
    [Description("動作/全域設定/設定成就旗標")]
    public class SetAchievementAction : SetFlagAction
    {
        [InputField("成就機制", true)]
        public AchievementMode mode;

        public override string ToString()
        {
            return $"成就旗標({mode}) " + base.ToString();
        }
    }
}
