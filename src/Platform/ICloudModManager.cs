/*
 * Declares the platform's hosted mods: whether remote mods are supported, syncing and listing
 * them, and updating one, optionally creating it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenratro.Mod;

namespace Fenratro.Platform
{
    /// <summary>
    /// The mods the platform hosts.
    /// </summary>
    public interface ICloudModManager
    {
        bool IsSupportRemoteMod { get; }

        Task<bool> UpdateModAsync(ModInfo info, bool create = false);

        Task<bool> SyncMods();

        List<ModInfo> GetMods();
    }
}
