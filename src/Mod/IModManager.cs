using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenratro.Mod
{
    /// <summary>
    /// The mods found on disk and on the platform, and the one in use.
    /// </summary>
    public interface IModManager
    {
        void Refresh();

        ModInfo GetCurrentModInfo();

        string GetCurrentModPath();

        IEnumerable<ModInfo> GetModInfos();

        Task<ModInfo> SetMod(string id, bool isRemote = false);
    }
}
