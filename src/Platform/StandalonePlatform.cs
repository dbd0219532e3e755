/*
 * Provides the default local-disk implementation of the platform, cloud-file and cloud-mod
 * interfaces as a Unity component whose dependency kernel is injected by Ninject. Save games live
 * in a relative SaveData folder with the .save extension. Loading, saving and title reading hand
 * the byte format to GameDataHepler along with the injected kernel, so Kernel must be set before
 * those calls. Achievements are stored as JSON files, while online features answer with fixed
 * defaults: Initialize and CheckWordLegality accept, SetAchievement refuses, remote mods are
 * reported unsupported and the mod operations throw. Platform classes such as SWPlatform derive
 * from it and override the virtual members.
 */
using Fenratro.Data;
using Fenratro.Mod;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Fenratro.Platform {

    /// <summary>
    /// 独立平台
    /// </summary>
    public class StandalonePlatform : MonoBehaviour, IPlatform, ICloudFileStorage, ICloudModManager {

        /// <summary>
        /// Filled by Ninject property injection, so it is null until the object has been injected.
        /// </summary>
        [Ninject.Inject]
        public Ninject.IKernel Kernel { get; set; }

        /// <summary>
        /// Defaults to the tag from GameConfig; derived platforms can return their own name.
        /// </summary>
        public virtual string PlayerName {
            get { return GameConfig.PlayerTag; }
        }

        public virtual bool Initialize() {
            return true;
        }

        /// <summary>
        /// false tells the caller the achievement was not recorded, since nothing here stores it.
        /// </summary>
        public virtual bool SetAchievement(string id, int current_value, int max_value) {
            return false;
        }

        public virtual bool ClearAchievement(string id) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null for a missing file; a read or JSON error is not caught here and reaches the
        /// caller, unlike in SaveAchievementFile.
        /// </summary>
        public virtual AchievementSaveData LoadAchievementFile(string filename) {
            if (!File.Exists(filename))
                return null;
            return JsonConvert.DeserializeObject<AchievementSaveData>(File.ReadAllText(filename));
        }

        /// <summary>
        /// Any serialization or write error is swallowed and reported as false.
        /// </summary>
        public virtual bool SaveAchievementFile(AchievementSaveData data, string filename) {
            try {
                string json = JsonConvert.SerializeObject(data);
                File.WriteAllText(filename, json);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Every word is accepted here.
        /// </summary>
        public virtual bool CheckWordLegality(string word) {
            return true;
        }

        /// <summary>
        /// Returns -1 when the SaveData folder is missing, so callers can tell that apart from an
        /// empty folder (0); the relative path resolves against the process working directory.
        /// </summary>
        public int GetFileCount() {
            if (!Directory.Exists("SaveData"))
                return -1;
            var files = Directory.GetFiles("SaveData", "*.save");
            return files.Length;
        }

        /// <summary>
        /// Returns null for a missing file; the using block closes the stream even if
        /// GameDataHepler throws while reading it.
        /// </summary>
        public TitleSave GetFileInfo(string filename) {
            if (!IsSaveFileExist(filename))
                return null;
            TitleSave save = null;
            using (var fs = File.OpenRead(filename)) {
                save = GameDataHepler.GetTitleSave(fs);
            }
            return save;
        }

        /// <summary>
        /// Resolves slot and save type to a path through GameConfig, then loads it like the path
        /// overload, giving null if that file is absent.
        /// </summary>
        public GameData LoadFile(int slot, SaveType type = SaveType.Manual) {
            string filename = GameConfig.GetSaveFilePath(type, slot, null);
            return LoadFile(filename);
        }

        public GameData LoadFile(string filename) {
            if (!File.Exists(filename))
                return null;
            var data = GameDataHepler.LoadFile(File.ReadAllBytes(filename), Kernel);
            return data;
        }

        /// <summary>
        /// The file is read synchronously before the first await; only the decoding in
        /// GameDataHepler is awaited.
        /// </summary>
        public async Task<GameData> LoadFileAsync(string filename) {
            if (!File.Exists(filename))
                return null;
            var data = await GameDataHepler.LoadFileAsync(File.ReadAllBytes(filename), Kernel);
            return data;
        }

        /// <summary>
        /// The missing folder is created so the first save into a new slot path succeeds. The data
        /// is serialized before the old file is removed and the new one created, so a failure
        /// leaves the old save. The result is always true, and failures surface as exceptions.
        /// </summary>
        public bool SaveFile(GameData data, string filename) {
            string path = Path.GetDirectoryName(filename);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            var bytes = GameDataHepler.SaveFile(data, Kernel);
            if (File.Exists(filename))
                File.Delete(filename);

            using (var sw = File.Create(filename)) {
                sw.Write(bytes, 0, bytes.Length);
            }
            return true;
        }

        public async Task<bool> SaveFileAsync(GameData data, string filename) {
            string path = Path.GetDirectoryName(filename);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Serialization finishes before the old file is removed, so a failure leaves it.
            var task = GameDataHepler.SaveFileAsync(data, Kernel);
            await task;
            // The task has already finished, so Result returns without blocking, and a
            // serialization error would already have been thrown by the await.
            var bytes = task.Result;
            if (File.Exists(filename))
                File.Delete(filename);

            using (var sw = File.Create(filename)) {
                await sw.WriteAsync(bytes, 0, bytes.Length);
            }
            return true;
        }

        public bool IsSaveFileExist(string filename) {
            return File.Exists(filename);
        }

        /// <summary>
        /// An existing target file is overwritten.
        /// </summary>
        public void CopyFile(string oldFilename, string newFilename) {
            File.Copy(oldFilename, newFilename, true);
        }

        /// <summary>
        /// There is no folder check, so a missing SaveData folder throws DirectoryNotFoundException
        /// from GetFiles; a file whose title can't be read is logged and skipped, so the list can
        /// be shorter than GetFileCount.
        /// </summary>
        public IList<TitleSave> ListFile() {
            var result = new List<TitleSave>();
            var files = Directory.GetFiles("SaveData", "*.save");
            foreach (var item in files) {
                using (var fs = File.OpenRead(item)) {
                    try {
                        var title = GameDataHepler.GetTitleSave(fs);
                        result.Add(title);
                    } catch (Exception e) {
                        Logger.LogError(e);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// File.GetLastWriteTime reports local time and, for a missing path, returns a fixed
        /// sentinel value instead of throwing.
        /// </summary>
        public DateTime GetFileTimeStamp(string path) {
            return File.GetLastWriteTime(path);
        }

        /// <summary>
        /// Deleting a missing file is a no-op.
        /// </summary>
        public void DeleteFile(string path) {
            if (File.Exists(path))
                File.Delete(path);
        }

        #region MOD
        /// <summary>
        /// Always false here; callers should check it before using the mod methods below, which all
        /// throw NotImplementedException.
        /// </summary>
        public bool IsSupportRemoteMod {
            get { return false; }
        }

        public Task<bool> UpdateModAsync(ModInfo info, bool create = false) {
            throw new NotImplementedException();
        }

        public void UpdateMod(ModInfo info, bool create = false, Action callback = null) {
            throw new NotImplementedException();
        }

        public Task<bool> SyncMods() {
            throw new NotImplementedException();
        }

        public List<ModInfo> GetMods() {
            throw new NotImplementedException();
        }
        #endregion
    }
}
