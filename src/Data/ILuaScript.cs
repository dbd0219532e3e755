using System.Collections.Generic;

namespace Fenratro.Data
{
    /// <summary>
    /// A row that carries a Lua script: BattleBuffer runs LuaCode under the name Id, with LuaArgs,
    /// in the Order of its buffer.
    /// </summary>
    public interface ILuaScript
    {
        string Id { get; }

        string LuaCode { get; }

        List<string> LuaArgs { get; }

        BufferOrder Order { get; }
    }
}
