using MoonSharp.Interpreter;

namespace Fenratro.Battle
{
    /// <summary>
    /// A Lua function bound to one battle event; the arguments are passed on to the script.
    /// </summary>
    public delegate DynValue LuaBattleEventHandler(params object[] args);
}
