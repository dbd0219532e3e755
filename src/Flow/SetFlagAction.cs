/*
 * Reads one int flag from the blackboard, changes it by the chosen method, writes it back and then
 * lets the base action finish. ToString labels the action with its flag, method and value.
 */
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// Changes a game flag, an int entry of the game's blackboard (saved with the game, watched by
    /// quests and achievements): adds, subtracts, sets or clears it to 0.
    /// </summary>
    [Description("動作/全域設定/設定旗標")]
    public class SetFlagAction : GameAction
    {
        public enum Method
        {
            [DisplayName("加")]
            Add,
            [DisplayName("減")]
            Sub,
            [DisplayName("指定")]
            Assign,
            [DisplayName("清為 0")]
            Clear
        }

        [InputField("旗標名稱", true)]
        public string flagName;

        [InputField("修改方式\n(Add = 加, Sub = 減, Assign = 指定, Clear = 清為 0)", true)]
        public Method method;

        [InputField("值", true)]
        public int value;

        public override bool GetValue()
        {
            // Outside play mode the blackboard is left untouched and the action reports false.
            if (!Application.isPlaying)
            {
                return false;
            }
            if (flagName.IsNullOrEmpty())
            {
                Logger.LogError("旗標名稱不可為空");
                return false;
            }

            // With current 3 and value 5, Add gives 8, Sub gives -2, Assign gives 5 and Clear
            // gives 0; Assign and Clear ignore the old value.
            var current = Game.Blackboard.GetEntry<int>(flagName);
            switch (method)
            {
                case Method.Add:
                    current += value;
                    break;
                case Method.Sub:
                    current -= value;
                    break;
                case Method.Assign:
                    current = value;
                    break;
                case Method.Clear:
                    current = 0;
                    break;
            }
            // The result is stored under the same name, replacing the old entry.
            Game.Blackboard.SetEntry(flagName, current);

            return base.GetValue();
        }

        public override string ToString()
        {
            return $"旗標 {flagName ?? "NULL"} {method} {value}";
        }
    }
}
