using System;

namespace Fenratro.Flow
{
    /// <summary>
    /// The former name of SetFlagAction, kept for the graphs and Lua calls that still use it; it
    /// changes the blackboard flag the same way.
    /// </summary>
    [Obsolete("請改用 SetFlagAction")]
    [Description("動作/全域設定/設定 Blackboard (舊)")]
    public class SetBlackboardAction : SetFlagAction
    {
    }
}
