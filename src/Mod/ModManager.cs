/*
 * Tracks available mods in a local and a remote table, each mapping an id to its ModInfo and
 * folder path. Refresh rebuilds both tables. The selection lives in SystemSetting as CurrentMod
 * plus IsRemoteMod, and every lookup picks its table by that flag. SetMod changes the selection,
 * saves it and reloads resources and data.
 */
using Fenratro.Platform;
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fenratro.Mod
{
    public class ModManager : IModManager
    {
        private SystemSetting systemSetting;
        /// <summary>
        /// 平台
        /// </summary>
        private IPlatform platform;
        /// <summary>
        /// [id, (Mod資料, Mod完整路徑)]
        /// </summary>
        private Dictionary<string, (ModInfo, string)> localMods = new Dictionary<string, (ModInfo, string)>();
        private Dictionary<string, (ModInfo, string)> remoteMods = new Dictionary<string, (ModInfo, string)>();

        public ModManager(SystemSetting systemSetting, IPlatform platform)
        {
            this.systemSetting = systemSetting;
            this.platform = platform;
            // Refresh runs first so the current mod's folder can be found.
            Refresh();
            // Any current mod other than "J2" has its Mod.config read through JsonConvert as
            // GameConfig; an id absent from the selected table leaves the path empty and skips the
            // read.
            if (systemSetting.CurrentMod != "J2")
            {
                string modConfigFilePath = string.Empty;
                var dict = systemSetting.IsRemoteMod ? remoteMods : localMods;
                if (dict.ContainsKey(systemSetting.CurrentMod))
                {
                    modConfigFilePath = Path.Combine(dict[systemSetting.CurrentMod].Item2, "Mod.config");
                }

                if (!string.IsNullOrEmpty(modConfigFilePath) && File.Exists(modConfigFilePath))
                {
                    string modConfigText = File.ReadAllText(modConfigFilePath);
                    JsonConvert.DeserializeObject<GameConfig>(modConfigText);
                }
            }
        }

        /// <summary>
        /// Clearing drops mods gone since the last call. The default ModInfo goes in first, and as
        /// the first entry per id wins, a folder mod reusing its id is skipped.
        /// </summary>
        public void Refresh()
        {
            localMods.Clear();
            remoteMods.Clear();

            ModInfo defaultMod = new ModInfo();
            localMods.Add(defaultMod.Id, (defaultMod, defaultMod.FolderPath));

            // Mods live beside the data folder, under GameConfig.ModDirectory.
            string modDirectory = Path.Combine(Path.GetDirectoryName(Application.dataPath), GameConfig.ModDirectory);
            if (Directory.Exists(modDirectory))
            {
                DirectoryInfo modDir = new DirectoryInfo(modDirectory);
                // The search is recursive; each file's own folder becomes a mod folder.
                var modConfigs = modDir.GetFiles("Mod.config", SearchOption.AllDirectories);
                foreach (var modConfig in modConfigs)
                {
                    var modFolderName = modConfig.Directory.Name;
                    var modFolderPath = modConfig.Directory.FullName;
                    var modConfigPath = Path.Combine(modFolderPath, "Mod.config");
                    if (File.Exists(modConfigPath))
                    {
                        var modContent = File.ReadAllText(modConfigPath);
                        ModInfo modInfo;
                        // Malformed JSON, a null result or a missing Id skips the folder;
                        // FolderPath is set to the folder found.
                        try { modInfo = JsonConvert.DeserializeObject<ModInfo>(modContent); }
                        catch (JsonException) { continue; }
                        if (modInfo == null || modInfo.Id == null)
                            continue;
                        var id = modInfo.Id;
                        modInfo.FolderPath = modFolderPath;
                        if (!localMods.ContainsKey(id))
                            localMods.Add(id, (modInfo, modFolderPath));
                    }
                }
            }

            if (platform.IsSupportRemoteMod)
            {
                List<ModInfo> modInfos = platform.GetMods();
                if (modInfos != null)
                {
                    for (int i = 0; i < modInfos.Count; i++)
                    {
                        var modInfo = modInfos[i];
                        var id = modInfo.Id;
                        if (!remoteMods.ContainsKey(id))
                            remoteMods.Add(modInfos[i].Id, (modInfos[i], modInfos[i].FolderPath));
                    }
                }
            }
        }

        /// <summary>
        /// An id missing from the selected table yields a fresh default ModInfo, as
        /// GetCurrentModPath yields an empty string.
        /// </summary>
        public ModInfo GetCurrentModInfo()
        {
            var id = systemSetting.CurrentMod;
            var dict = systemSetting.IsRemoteMod ? remoteMods : localMods;
            if (dict.ContainsKey(id))
                return dict[id].Item1;

            return new ModInfo();
        }

        public string GetCurrentModPath()
        {
            string id = systemSetting.CurrentMod;
            var dict = systemSetting.IsRemoteMod ? remoteMods : localMods;
            if (dict.ContainsKey(id))
                return dict[id].Item2;

            return string.Empty;
        }

        /// <summary>
        /// Lazy: local then remote, read at enumeration; an id in both tables appears twice.
        /// </summary>
        public IEnumerable<ModInfo> GetModInfos()
        {
            foreach (var item in localMods.Values)
            {
                yield return item.Item1;
            }
            foreach (var item in remoteMods.Values)
            {
                yield return item.Item1;
            }
        }

        /// <summary>
        /// A known id differing in id or source is saved, then Game.Resource is reset and Game.Data
        /// reloaded from it; an unchanged one returns at once. An unknown id reverts to the local
        /// default without saving or reloading.
        /// </summary>
        public async Task<ModInfo> SetMod(string id, bool isRemote = false)
        {
            Dictionary<string, (ModInfo, string)> dict = isRemote ? remoteMods : localMods;
            Logger.Log($"Set mod id = {id}, IsRemote = {isRemote}");
            if (dict.ContainsKey(id))
            {
                if ((systemSetting.CurrentMod != id || systemSetting.IsRemoteMod != isRemote))
                {
                    systemSetting.CurrentMod = id;
                    systemSetting.IsRemoteMod = isRemote;
                    systemSetting.SaveToFile();
                    Game.Resource.Reset(Game.Updater, this);
                    await Game.Data.RestAsync(Game.Resource);
                }
                return dict[id].Item1;
            }
            else
            {
                ModInfo defaultMod = new ModInfo();
                systemSetting.CurrentMod = defaultMod.Id;
                systemSetting.IsRemoteMod = false;
                return defaultMod;
            }
        }
    }
}
