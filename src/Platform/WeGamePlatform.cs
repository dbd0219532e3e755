/*
 * Connects the game to the WeGame Rail SDK. Initialize starts the SDK once per session, Update
 * fires its events every frame, and OnDestroy unregisters callbacks and finalizes it. Achievement
 * calls work only after an asynchronous achievement request reports success through its callback.
 * Saves live in Rail cloud storage: each method reads or writes a whole file in one pass and lets
 * GameDataHepler convert the bytes. Mods are user-space works: UpdateMod uploads or syncs one
 * work, SyncMods walks subscribed works one by one through a callback-driven queue, and GetMods
 * reads each subscribed work's local Mod.config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using rail;
using Ninject;
using Newtonsoft.Json;
using Ionic.Zip;
using Ionic.Zlib;

using ModInfo = Fenratro.Mod.ModInfo;
using TitleSave = Fenratro.Data.TitleSave;

namespace Fenratro.Platform
{
    /// <summary>
    /// Being a MonoBehaviour puts the SDK event pump and teardown on Unity's Update and OnDestroy.
    /// </summary>
    public class WeGamePlatform: MonoBehaviour, IPlatform, ICloudFileStorage, ICloudModManager
    {
        /// <summary>
        /// Set only after RailInitialize succeeds, so an early failure still lets Initialize be
        /// called again.
        /// </summary>
        private bool everInitialize = false;
        private bool initialized = false;

        /// <summary>
        /// Set by OnAchievementReceived on a successful reply and never cleared. Until then
        /// SetAchievement and ClearAchievement refuse and return false.
        /// </summary>
        private bool AchievementSuccess = false;
        /// <summary>
        /// Created in _SetAchievement during Initialize and null before it.
        /// </summary>
        IRailPlayerAchievement playerAchievement = null;

        /// <summary>
        /// Asks the SDK on every read rather than caching, so it needs an initialized SDK.
        /// </summary>
        public string PlayerName {
            get {
                string name = string.Empty;
                rail_api.RailFactory().RailPlayer().GetPlayerName(out name);
                return name;
            }
        }
        /// <summary>
        /// Set by Ninject and handed to GameDataHepler whenever a save is loaded or written.
        /// </summary>
        [Inject]
        public IKernel Kernel { get; set; }

        public bool Initialize()
        {
            // A second call returns false even if the first one succeeded.
            if (everInitialize)
            {
                Logger.LogError("Tried to Initialize the RailSDK twice in one session!");
                return false;
            }
            // Keeps this object across scene loads, so Update keeps firing events and OnDestroy
            // does not finalize the SDK when a scene changes.
            DontDestroyOnLoad(gameObject);

            string[] dllPath = new string[1] { string.Empty };
            // When the SDK reports that the app must be restarted to check its environment,
            // Initialize returns false before initializing anything.
            if (rail_api.RailNeedRestartAppForCheckingEnvironment(new RailGameID(0), 1, dllPath))
            {
                Logger.LogError("RailNeedRestartAppForCheckingEnvironment");
                return false;
            }
            initialized = rail_api.RailInitialize();
            if (!initialized)
            {
                Logger.LogError("RailInitialize failed!");
                return false;
            }
            // Marked only after success, so one success blocks every later call.
            everInitialize = true;
            string path;
            // The data path is only logged here; GetFileTimeStamp queries it again itself.
            RailResult r = rail_api.RailFactory().RailPlayer().GetPlayerDataPath(out path);
            if (r == RailResult.kSuccess)
                Logger.Log("Platform data path = " + path);

            // Achievement setup needs the initialized SDK, so it comes after RailInitialize.
            _SetAchievement();
            
            // Lets the game quit when the platform goes offline or exits.
            RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventSystemStateChanged, OnRailEventSystemChange);

            return true;
        }

        void _SetAchievement()
        {
            // Both callbacks are registered before the asynchronous request is sent, so its reply
            // has a handler when Update fires it.
            RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventAchievementPlayerAchievementReceived, OnAchievementReceived);
            RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventAchievementPlayerAchievementStored, RailEventAchievementPlayerAchievementStored);
            IRailPlayer                 player = rail_api.RailFactory().RailPlayer();
            IRailAchievementHelper      achievementHelper = rail_api.RailFactory().RailAchievementHelper();
            RailID                      player_rail_id = player.GetRailID();

            // Ties the achievement object to the current player's RailID. Its data arrives later
            // in OnAchievementReceived.
            playerAchievement = achievementHelper.CreatePlayerAchievement(player_rail_id);
            playerAchievement.AsyncRequestAchievement("");
        }

        public void OnAchievementReceived(RAILEventID event_id, EventBase data)
        {
            Logger.Log(String.Format("EventId = {0}, GameId = {1}, RailId = {2}, Result = {3}, UserData = {4}",
                                     event_id, data.game_id, data.rail_id, data.result, data.user_data));
            // A failed reply leaves achievements disabled for the rest of the session, because
            // nothing requests them again.
            if (data.result == RailResult.kSuccess)
            {
                AchievementSuccess = true;
            }
        }

        public void RailEventAchievementPlayerAchievementStored(RAILEventID event_id, EventBase data)
        {

        }

        public bool SetAchievement(string id, int current_value, int max_value)
        {
            if (!AchievementSuccess)
            {
                Logger.Log("Wegame成就註冊失敗");
                return false;
            }
            // The ints are cast to uint, so a negative value becomes a large unsigned number. True
            // means the trigger was sent, not that the platform stored it.
            playerAchievement.AsyncTriggerAchievementProgress(id, (uint)current_value, (uint)max_value);
            return true;
        }

        public bool ClearAchievement(string id)
        {
            if (!AchievementSuccess)
            {
                Logger.Log("Wegame成就註冊失敗");
                return false;
            }
            // Unlike SetAchievement, the result here is the synchronous SDK result of the cancel
            // call.
            if ( playerAchievement.CancelAchievement(id) == RailResult.kSuccess)
                return true;
            return false;
        }

        /// <summary>
        /// Returns null when the cloud file is missing, fails to open, or fails to read. Otherwise
        /// the whole file is parsed as UTF-8 JSON.
        /// </summary>
        public AchievementSaveData LoadAchievementFile(string filename)
        {
            IRailStorageHelper helper = rail_api.RailFactory().RailStorageHelper();
            if (!helper.IsFileExist(filename))
            {
                return null;
            }
            IRailFile file;
            RailResult ret;
            file = helper.OpenFile(filename, out ret);
            if (ret != RailResult.kSuccess)
            {
                file.Close();
                file.Release();
                return null;
            }
            // Reads the whole file in one call, with the buffer sized by GetSize.
            byte[] b = new byte[file.GetSize()];
            file.Read(b, file.GetSize(), out ret);
            if (ret != RailResult.kSuccess)
            {
                file.Close();
                file.Release();
                return null;
            }
            file.Close();
            file.Release();
            return JsonConvert.DeserializeObject<AchievementSaveData>(Encoding.UTF8.GetString(b));
        }

        public bool SaveAchievementFile(AchievementSaveData data, string filename)
        {
            IRailStorageHelper helper = rail_api.RailFactory().RailStorageHelper();
            RailResult ret = RailResult.kFailure;

            // Replaces the file by deleting it first. If the delete fails, the method returns
            // false and leaves the old file in place.
            if (IsSaveFileExist(filename))
            {
                ret = helper.RemoveFile(filename);
                if (ret != RailResult.kSuccess)
                {
                    return false;
                }
            }
            IRailFile file = helper.CreateFile(filename, out ret);
            if (ret != RailResult.kSuccess)
            {
                file.Close();
                file.Release();
                return false;
            }
            // Stored as UTF-8 JSON text, the form LoadAchievementFile reads back.
            string json = JsonConvert.SerializeObject(data);
            byte[] b = Encoding.UTF8.GetBytes(json);
            file.Write(b, (uint)b.Length);
            file.Close();
            file.Release();
            return true;
        }

        /// <summary>
        /// Rail callbacks are delivered when events are fired here, so every registered handler
        /// runs inside this per-frame call.
        /// </summary>
        void Update()
        {
            rail_api.RailFireEvents();
        }

        void OnDestroy()
        {
            // Callbacks are removed before RailFinalize, so no handler runs against a finalized
            // SDK.
            RailCallBackHelper.Instance.UnregisterAllCallback();
            rail_api.RailFinalize();
        }

        private void OnRailEventSystemChange(rail.RAILEventID id, rail.EventBase data)
        {
            // Failed system events are ignored entirely.
            if (data.result != RailResult.kSuccess)
                return;

            if (id == RAILEventID.kRailEventSystemStateChanged)
            {
                // The id check comes before the cast to RailSystemStateChanged.
                RailSystemStateChanged changed = (RailSystemStateChanged)data;
                if (changed.state == RailSystemState.kSystemStatePlatformOffline ||
                    changed.state == RailSystemState.kSystemStatePlatformExit)
                {
                    Logger.Log("WeGame Closed !!");
                    Application.Quit();
                }
            }
        }

        /// <summary>
        /// The SDK's unsigned count is cast to int.
        /// </summary>
        public int GetFileCount() {
            return (int)rail_api.RailFactory().RailStorageHelper().GetFileCount();
        }

        public bool CheckWordLegality(string word) {
            RailDirtyWordsCheckResult result = new RailDirtyWordsCheckResult();
            rail_api.RailFactory().RailUtils().DirtyWordsFilter(word, true, result);
            // True only for the allowed-word classification; any other dirty-word type returns
            // false.
            return result.dirty_type == EnumRailDirtyWordsType.kRailDirtyWordsTypeNormalAllowWords;
        }

        /// <summary>
        /// Returns null when the file is missing or can't be opened or read. Otherwise
        /// GameDataHepler extracts the title data from the full file bytes.
        /// </summary>
        public TitleSave GetFileInfo(string filename) {
            if(!IsSaveFileExist(filename)) {
                return null;
            }
            RailResult r = RailResult.kFailure;
            IRailFile file = rail_api.RailFactory().RailStorageHelper().OpenFile(filename, out r);
            if (r != RailResult.kSuccess) {
                file.Close();
                file.Release();
                return null;
            }
            byte[] buffer = new byte[file.GetSize()];
            file.Read(buffer, file.GetSize(), out r);
            if (r != RailResult.kSuccess) {
                file.Close();
                file.Release();
                return null;
            }
            TitleSave titleSave = Data.GameDataHepler.GetTitleSave(buffer);
            file.Close();
            file.Release();
            return titleSave;
        }

        public bool IsSaveFileExist(string filename) {
            return rail_api.RailFactory().RailStorageHelper().IsFileExist(filename);
        }

        public void CopyFile(string oldFilename, string newFilename) {
            IRailStorageHelper helper = rail_api.RailFactory().RailStorageHelper();
            IRailFile oldFile = helper.OpenFile(oldFilename);
            // An existing target is removed first, so no old bytes remain past the copied length.
            if (helper.IsFileExist(newFilename)) {
                helper.RemoveFile(newFilename);
            }
            // If the removal failed, the target still exists and is opened instead of created.
            IRailFile newFile = helper.IsFileExist(newFilename) ? helper.OpenFile(newFilename) : helper.CreateFile(newFilename);
            // Copies in 64 KB chunks until Read returns 0. For example, a 153600-byte file goes as
            // 65536, 65536 and 22528 bytes, then a read of 0 ends the loop.
            byte[] buffer = new byte[64 * 1024];
            uint size = oldFile.Read(buffer, (uint)buffer.Length);
            while (size > 0) {
                newFile.Write(buffer, size);
                size = oldFile.Read(buffer, (uint)buffer.Length);
            }
            oldFile.Close();
            newFile.Close();
            oldFile.Release();
            newFile.Release();
        }

        /// <summary>
        /// Builds one TitleSave per cloud file it can open and parse. The result may be shorter
        /// than the file list, and it is empty when nothing is read.
        /// </summary>
        public IList<TitleSave> ListFile() {
            IRailStorageHelper helper = rail_api.RailFactory().RailStorageHelper();
            List<string> list = new List<string>();
            List<TitleSave> data = new List<TitleSave>();
            RailResult r = RailResult.kFailure;

            if (helper.ListFiles(list) == false) {
                for (int i = 0; i < list.Count; i++) {
                    IRailFile file = helper.OpenFile(list[i], out r);
                    if(r == RailResult.kSuccess) {
                        // An exception while reading or parsing one file is logged, and the loop
                        // goes on with the next file.
                        try {
                            byte[] buffer = new byte[file.GetSize()];
                            file.Read(buffer, (uint)buffer.Length);

                            TitleSave titleSave = Data.GameDataHepler.GetTitleSave(buffer);
                            data.Add(titleSave);
                        } catch(Exception e) {
                            Logger.LogError(e);
                        }
                    }
                    // Each listed file is closed and released whether or not opening it succeeded.
                    file.Close();
                    file.Release();
                }
            }
            return data;
        }

        /// <summary>
        /// Returns null when the file fails to open or read. The raw bytes go to
        /// GameDataHepler.LoadFile together with Kernel.
        /// </summary>
        public Data.GameData LoadFile(string filename) {
            RailResult r = RailResult.kFailure;
            IRailFile file = rail_api.RailFactory().RailStorageHelper().OpenFile(filename, out r);
            if (r != RailResult.kSuccess) {
                file.Close();
                file.Release();
                return null;
            }

            Data.GameData data = null;
            uint size = file.GetSize();
            byte[] compresed = new byte[size];
            file.Read(compresed, size, out r);
            if(r == RailResult.kSuccess) {
                data = Data.GameDataHepler.LoadFile(compresed, Kernel);
            }
            file.Close();
            file.Release();
            return data;
        }

        public async Task<Data.GameData> LoadFileAsync(string filename) {
            RailResult r = RailResult.kFailure;
            IRailFile file = rail_api.RailFactory().RailStorageHelper().OpenFile(filename, out r);
            if(r != RailResult.kSuccess) {
                file.Close();
                file.Release();
                return null;
            }

            uint size = file.GetSize();
            byte[] compresed = new byte[size];
            file.Read(compresed, size, out r);
            // The file is closed and released before the await, so the handle is not held while
            // decoding runs.
            file.Close();
            file.Release();

            Data.GameData data = null;
            if(r == RailResult.kSuccess) {
                // Only decoding is awaited. Opening and reading happen synchronously on the
                // caller's thread.
                data = await Data.GameDataHepler.LoadFileAsync(compresed, Kernel);
            }
            return data;
        }

        /// <summary>
        /// Writes a whole save in one pass after removing any existing file.
        /// </summary>
        public bool SaveFile(Data.GameData data, string filename) {
            RailResult r = RailResult.kFailure;
            IRailStorageHelper helper= rail_api.RailFactory().RailStorageHelper();
            if(helper.IsFileExist(filename)) {
                r = helper.RemoveFile(filename);
            }
            // The out result replaces the RemoveFile result, so only a failure to create the file
            // returns false here.
            IRailFile file = helper.CreateFile(filename, out r);
            if(r != RailResult.kSuccess) {
                Logger.LogError("WeGame 存檔失敗 !!");
                file.Close();
                file.Release();
                return false;
            }
            // Serialization happens after the file is created, so the file exists before any bytes
            // are produced.
            byte[] compressed = Data.GameDataHepler.SaveFile(data, Kernel);
            file.Write(compressed, (uint)compressed.Length, out r);
            file.Close();
            file.Release();
            // Any non-success write result returns false.
            return r == RailResult.kSuccess;
        }

        /// <summary>
        /// Same steps as SaveFile, but the file stays open while the serialization is awaited.
        /// </summary>
        public async Task<bool> SaveFileAsync(Data.GameData data, string filename) {
            RailResult r = RailResult.kFailure;
            IRailStorageHelper helper = rail_api.RailFactory().RailStorageHelper();
            if(helper.IsFileExist(filename)) {
                r = helper.RemoveFile(filename);
            }
            IRailFile file = helper.CreateFile(filename, out r);
            if(r != RailResult.kSuccess) {
                Logger.LogError("WeGame 建立檔案 " + filename + " 失敗 !!");
                file.Close();
                file.Release();
                return false;
            }
            // The bytes are written in one call after serialization finishes.
            byte[] compressed = await Data.GameDataHepler.SaveFileAsync(data, Kernel);
            file.Write(compressed, (uint)compressed.Length, out r);
            file.Close();
            file.Release();
            return r == RailResult.kSuccess;
        }

        /// <summary>
        /// Uses the local file system rather than Rail storage: it scans the player data path
        /// recursively for .save files. It returns DateTime.MinValue when the path query fails or
        /// nothing matches.
        /// </summary>
        public DateTime GetFileTimeStamp(string path) {
            DateTime result = DateTime.MinValue;
            IRailPlayer player = rail_api.RailFactory().RailPlayer();
            string parentPath;
            if (player.GetPlayerDataPath(out parentPath) != RailResult.kSuccess) {
                return result;
            }
            DirectoryInfo directory = new DirectoryInfo(parentPath);
            FileInfo[] saveFileInfos = directory.EnumerateFiles("*.save", SearchOption.AllDirectories).ToArray();
            foreach (var saveFile in saveFileInfos) {
                // Only the file-name part of path is compared, so "slots/a.save" matches an a.save
                // in any subfolder.
                string filename = Path.GetFileName(path);
                if (saveFile.Name != filename) {
                    continue;
                }
                // The loop doesn't stop at a match, so if several subfolders hold the same name,
                // the last one enumerated wins.
                result = saveFile.LastWriteTime;
            }
            return result;
        }

        /// <summary>
        /// The RemoveFile result is discarded, so the caller gets no signal that the delete failed.
        /// </summary>
        public void DeleteFile(string path) {
            rail_api.RailFactory().RailStorageHelper().RemoveFile(path);
        }

        /// <summary>
        /// Always true for this platform, so callers may use the remote-mod methods.
        /// </summary>
        public bool IsSupportRemoteMod { get { return true; } }

        /// <summary>
        /// The task only completes when the sync callback gets a SyncSpaceWorkResult, StartSync
        /// fails, or no Mod.config exists. Its result is always true.
        /// </summary>
        public Task<bool> UpdateModAsync(ModInfo info, bool create = false) {
            // Adapts the callback-based UpdateMod to a Task. Because UpdateMod is async void, an
            // exception inside it does not reach this task.
            TaskCompletionSource<bool> t = new TaskCompletionSource<bool>();
            UpdateMod(info, create, () => {
                t.SetResult(true);
            });
            return t.Task;
        }

        /// <summary>
        /// Uploads or resyncs one mod as a Rail user-space work. The callback runs exactly on the
        /// paths listed in the summary above.
        /// </summary>
        private async void UpdateMod(ModInfo info, bool create = false, Action callback = null) {
            string path = Path.Combine(info.FolderPath, "Mod.config");
            if (!File.Exists(path)) {
                callback?.Invoke();
                return;
            }
            IRailUserSpaceHelper helper = rail_api.RailFactory().RailUserSpaceHelper();
            // With create, a new mod work is made. Otherwise the existing work is opened by the
            // UID stored in info.
            IRailSpaceWork work = create ? helper.CreateSpaceWork(EnumRailSpaceWorkType.kRailSpaceWorkTypeMod) : helper.OpenSpaceWork(new SpaceWorkID(info.UID));
            // Content and metadata are staged only for Debug mods. For other states the opened
            // work is synced as it is.
            if (info.State == Mod.ModState.Debug) {
                // The temp folder is deleted and recreated, so files left from an earlier upload
                // are not sent.
                string tempDir = Path.Combine(Path.GetTempPath(), "FenratroModUpload");
                if (Directory.Exists(tempDir)) {
                    Directory.Delete(tempDir, true);
                }
                Directory.CreateDirectory(tempDir);
                bool bPreview = File.Exists(Path.Combine(info.FolderPath, "preview.png"));
                // The copy and zip run on a separate task, and the metadata calls below wait for
                // it.
                await Task.Factory.StartNew(() => {
                    File.Copy(Path.Combine(info.FolderPath, "Mod.config"), Path.Combine(tempDir, "Mod.config"));
                    if(bPreview) {
                        File.Copy(Path.Combine(info.FolderPath, "preview.png"), Path.Combine(tempDir, "preview.png"));
                    }
                    ZipFile zip = new ZipFile(Encoding.UTF8) { CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed };
                    // Zips the whole mod folder into Config.zip. The upload folder then holds
                    // Mod.config, the optional preview.png, and that archive.
                    zip.AddDirectory(info.FolderPath);
                    zip.Save(Path.Combine(tempDir, "Config.zip"));
                });
                work.SetName(info.Name);
                work.SetDescription(info.Description);
                work.SetVersion(info.Version);
                work.SetMetadata("Author", info.Author);
                work.SetMetadata("Id", info.Id);
                work.SetContentFromFolder(tempDir);
                if(bPreview) {
                    work.SetPreviewImage(tempDir + "\\preview.png");
                }
            }
            // A one-shot handler: it unregisters itself on the first sync-result event, before
            // looking at it.
            RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventUserSpaceSyncResult, (RAILEventID eventId, EventBase e) => {
                RailCallBackHelper.Instance.UnregisterCallback(eventId);
                if (eventId == RAILEventID.kRailEventUserSpaceSyncResult) {
                    SyncSpaceWorkResult syncSpaceWorkResult = e as SyncSpaceWorkResult;
                    if(syncSpaceWorkResult != null) {
                        Logger.Log("SpaceWork ID = " + syncSpaceWorkResult.id);
                        work.Close();
                        // The UID comes from the sync result.
                        info.UID = syncSpaceWorkResult.id.id_;
                        if (create) {
                            info.UID = syncSpaceWorkResult.id.id_;
                            // For a new work, the config is rewritten with the new UID, so later
                            // updates open this same work. JsonIgnore fields are left out of the
                            // file.
                            string json = Newtonsoft.Json.JsonConvert.SerializeObject(info, Formatting.Indented);
                            string filePath = info.FolderPath + "\\Mod.config";
                            Logger.Log(info);
                            File.WriteAllText(filePath, json);
                        }
                        callback?.Invoke();
                    }
                }
            });
            // The handler is registered before StartSync, so the result has somewhere to go. On
            // failure the handler is removed, the work is closed, and the callback still runs.
            if (work.StartSync(string.Empty) != RailResult.kSuccess) {
                Logger.LogError("StartSync error !!");
                RailCallBackHelper.Instance.UnregisterCallback(RAILEventID.kRailEventUserSpaceSyncResult);
                work.Close();
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Brings subscribed mods up to date one at a time. The task's result is true only after
        /// every queued work has been handled. The local functions share queue and t, and all three
        /// handlers stay registered until OnFinished.
        /// </summary>
        public Task<bool> SyncMods() {
            TaskCompletionSource<bool> t = new TaskCompletionSource<bool>();
            IRailUserSpaceHelper helper = rail_api.RailFactory().RailUserSpaceHelper();
       
            // Holds opened works in the order listed. The head is the work currently being checked
            // or synced.
            Queue<IRailSpaceWork> queue = new Queue<IRailSpaceWork>();

            RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventUserSpaceGetMySubscribedWorksResult, OnGetSubscribedWorksCallback);
            RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventUserSpaceUpdateMetadataResult, OnAsyncUpdateMetadataCallback);
            RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventUserSpaceSyncResult, OnSyncCallback);
            // Asks for up to 100 subscribed mod works, starting at index 0. If the request can't
            // be sent, the task completes with false right away.
            if(helper.AsyncGetMySubscribedWorks(0, 100, EnumRailSpaceWorkType.kRailSpaceWorkTypeMod) != RailResult.kSuccess) {
                Logger.LogError("AsyncGetMySubscribedWorks error !!");
                OnFinished(false);
            } else {
                Logger.Log("AsyncGetMySubscribedWorks");
            }
            return t.Task;

            // Must run once per SyncMods call, because SetResult throws if the task is already
            // complete. Every success and failure path ends here.
            void OnFinished(bool value) {
                RailCallBackHelper.Instance.UnregisterCallback(RAILEventID.kRailEventUserSpaceGetMySubscribedWorksResult, OnGetSubscribedWorksCallback);
                RailCallBackHelper.Instance.UnregisterCallback(RAILEventID.kRailEventUserSpaceUpdateMetadataResult, OnAsyncUpdateMetadataCallback);
                RailCallBackHelper.Instance.UnregisterCallback(RAILEventID.kRailEventUserSpaceSyncResult, OnSyncCallback);
                t.SetResult(value);
            }

            // Runs when the subscribed-works list arrives. A failed or wrongly typed event ends
            // the run with false.
            void OnGetSubscribedWorksCallback(RAILEventID eventId, EventBase e) {
                if (eventId == RAILEventID.kRailEventUserSpaceGetMySubscribedWorksResult && e.result == RailResult.kSuccess) {
                    AsyncGetMySubscribedWorksResult result = e as AsyncGetMySubscribedWorksResult;
                    if (result != null) {
                        // An empty subscription list counts as a failure, so the task result is
                        // false.
                        if (result.spacework_descriptors.Count == 0) {
                            Logger.Log("SpaceWork count = 0 !!");
                            OnFinished(false);
                            return;
                        }
                        // Every listed work is opened and queued before any sync starts. NextWork
                        // closes each one as it leaves the queue.
                        for (int i = 0; i < result.spacework_descriptors.Count; i++) {
                            RailSpaceWorkDescriptor desc = result.spacework_descriptors[i];
                            IRailSpaceWork work = helper.OpenSpaceWork(desc.id);
                            Logger.Log(desc.id + ", " + desc.name + ", " + work.GetState());
                            queue.Enqueue(work);
                        }
                        // Only the head gets a metadata update. Its result event drives the rest
                        // of the chain.
                        if(queue.Peek().AsyncUpdateMetadata(queue.Count.ToString()) != RailResult.kSuccess) {
                            Logger.LogError("AsyncUpdateMetadata error !!");
                            OnFinished(false);
                        }
                        return;
                    }
                }
                Logger.LogError("OnGetSubscribedWorksCallback error !!");
                OnFinished(false);
            }

            // Runs for the head work once its metadata is fresh. It syncs the work only when the
            // remote and local versions differ and the work has files; otherwise it moves on.
            void OnAsyncUpdateMetadataCallback(RAILEventID eventId, EventBase e) {
                if(eventId == RAILEventID.kRailEventUserSpaceUpdateMetadataResult && e is AsyncUpdateMetadataResult) {
                    IRailSpaceWork work = queue.Peek();
                    work.GetVersion(out string version);
                    work.GetLocalVersion(out string local);
                    work.GetName(out string name);
                    // For example, remote "1.2" with local "1.1" and a nonzero file size starts a
                    // sync. Equal versions, or a size of 0, skip to NextWork.
                    if (version != local && work.GetWorkFileSize() > 0) {
                        // A failed StartSync skips that one mod instead of ending the whole run.
                        if(work.StartSync(string.Empty) != RailResult.kSuccess) {
                            NextWork();
                            Logger.LogError("StartSync " + name + " error !!");
                            return;
                        }
                        Logger.Log("Start Sync " + name);
                    } else {
                        Logger.Log("Work " + name + " not need to update");
                        NextWork();
                    }
                }
            }

            // Any sync result advances the queue. Whether that single sync succeeded is not
            // checked.
            void OnSyncCallback(RAILEventID eventId, EventBase e) {
                if (eventId == RAILEventID.kRailEventUserSpaceSyncResult) {
                    SyncSpaceWorkResult r = e as SyncSpaceWorkResult;
                    if (r != null) {
                        Logger.Log("Update SpaceWork ID = " + r.id);
                        NextWork();
                    }
                }
            }

            // Closes and drops the head, then starts the next work's metadata update. With 3
            // queued works, the third call empties the queue and completes the task with true.
            void NextWork() {
                queue.Dequeue().Close();

                // A failure to start the next metadata update ends the run with false, and the
                // remaining works stay open in the queue.
                if (queue.Count > 0) {
                    if (queue.Peek().AsyncUpdateMetadata(string.Empty) != RailResult.kSuccess) {
                        Logger.LogError("AsyncUpdateMetadata error !!");
                        OnFinished(false);
                        return;
                    }
                } else {
                    OnFinished(true);
                }
            }
        }

        /// <summary>
        /// A synchronous query that turns up to 100 subscribed mod works into ModInfo entries. It
        /// returns an empty list if the query fails.
        /// </summary>
        public List<ModInfo> GetMods() {
            QueryMySubscribedSpaceWorksResult queryResult = new QueryMySubscribedSpaceWorksResult();
            IRailUserSpaceHelper helper = rail_api.RailFactory().RailUserSpaceHelper();
            RailResult r = helper.GetMySubscribedWorks(0, 100, EnumRailSpaceWorkType.kRailSpaceWorkTypeMod, queryResult);
            List<ModInfo> list = new List<ModInfo>();
            if (r != RailResult.kSuccess) {
                return list;
            }
            for (int i = 0; i < queryResult.spacework_descriptors.Count; i++) {
                RailSpaceWorkDescriptor desc = queryResult.spacework_descriptors[i];
                IRailSpaceWork work = helper.OpenSpaceWork(desc.id);
                work.GetWorkLocalFolder(out string path);
                // The file name is appended straight to the folder string, with no separator
                // added.
                string filePath = path + "Mod.config";
                if (File.Exists(filePath)) {
                    ModInfo info = null;
                    try { info = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(filePath)); }
                    catch (JsonException) { }
                    // A config that deserializes to null or has a null Id is skipped.
                    if (info == null || info.Id == null) {
                        work.Close();
                        continue;
                    }
                    // The work's own id replaces any UID stored in the file. FolderPath and State
                    // are set here because JSON never carries them.
                    info.UID = work.GetSpaceWorkID().id_;
                    info.FolderPath = path;
                    info.State = Mod.ModState.Remote;
                    list.Add(info);
                }
                // Every opened work is closed, including those with no Mod.config.
                work.Close();
            }
            return list;
        }
    }
}
