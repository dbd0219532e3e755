// Stand-in for the rail platform SDK (not the SDK): it always refuses; helper interfaces and refusing helpers.
using System.Collections.Generic;

namespace rail
{
    public interface IRailFactory
    {
        IRailPlayer RailPlayer();
        IRailAchievementHelper RailAchievementHelper();
        IRailStorageHelper RailStorageHelper();
        IRailUtils RailUtils();
        IRailUserSpaceHelper RailUserSpaceHelper();
    }

    public interface IRailPlayer
    {
        RailResult GetPlayerName(out string name);
        RailResult GetPlayerDataPath(out string path);
        RailID GetRailID();
    }

    public interface IRailAchievementHelper
    {
        IRailPlayerAchievement CreatePlayerAchievement(RailID player);
    }

    public interface IRailPlayerAchievement
    {
        RailResult AsyncRequestAchievement(string user_data);
        RailResult AsyncTriggerAchievementProgress(string name, uint current_value, uint max_value);
        RailResult CancelAchievement(string name);
    }

    public interface IRailStorageHelper
    {
        bool IsFileExist(string filename);
        IRailFile OpenFile(string filename);
        IRailFile OpenFile(string filename, out RailResult result);
        IRailFile CreateFile(string filename);
        IRailFile CreateFile(string filename, out RailResult result);
        RailResult RemoveFile(string filename);
        uint GetFileCount();
        bool ListFiles(List<string> filelist);
    }

    public interface IRailFile
    {
        uint GetSize();
        uint Read(byte[] buff, uint bytes_to_read);
        uint Read(byte[] buff, uint bytes_to_read, out RailResult result);
        uint Write(byte[] buff, uint bytes_to_write);
        uint Write(byte[] buff, uint bytes_to_write, out RailResult result);
        void Close();
        void Release();
    }

    public interface IRailUtils
    {
        RailResult DirtyWordsFilter(string words, bool replace_sensitive, RailDirtyWordsCheckResult check_result);
    }

    public interface IRailUserSpaceHelper
    {
        IRailSpaceWork CreateSpaceWork(EnumRailSpaceWorkType type);
        IRailSpaceWork OpenSpaceWork(SpaceWorkID id);
        RailResult AsyncGetMySubscribedWorks(uint offset, uint max_works, EnumRailSpaceWorkType type);
        RailResult GetMySubscribedWorks(uint offset, uint max_works, EnumRailSpaceWorkType type, QueryMySubscribedSpaceWorksResult result);
    }

    public interface IRailSpaceWork
    {
        SpaceWorkID GetSpaceWorkID();
        uint GetState();
        ulong GetWorkFileSize();
        RailResult GetName(out string name);
        RailResult GetVersion(out string version);
        RailResult GetLocalVersion(out string version);
        RailResult GetWorkLocalFolder(out string path);
        RailResult SetName(string name);
        RailResult SetDescription(string description);
        RailResult SetVersion(string version);
        RailResult SetMetadata(string key, string value);
        RailResult SetContentFromFolder(string path);
        RailResult SetPreviewImage(string path);
        RailResult AsyncUpdateMetadata(string user_data);
        RailResult StartSync(string user_data);
        void Close();
    }

    internal class RailFactoryStandIn : IRailFactory
    {
        public IRailPlayer RailPlayer() { return new RailPlayerStandIn(); }
        public IRailAchievementHelper RailAchievementHelper() { return new RailAchievementHelperStandIn(); }
        public IRailStorageHelper RailStorageHelper() { return new RailStorageHelperStandIn(); }
        public IRailUtils RailUtils() { return new RailUtilsStandIn(); }
        public IRailUserSpaceHelper RailUserSpaceHelper() { return new RailUserSpaceHelperStandIn(); }
    }

    internal class RailPlayerStandIn : IRailPlayer
    {
        public RailResult GetPlayerName(out string name) { name = string.Empty; return RailResult.kFailure; }
        public RailResult GetPlayerDataPath(out string path) { path = string.Empty; return RailResult.kFailure; }
        public RailID GetRailID() { return new RailID(); }
    }

    internal class RailAchievementHelperStandIn : IRailAchievementHelper
    {
        public IRailPlayerAchievement CreatePlayerAchievement(RailID player) { return new RailPlayerAchievementStandIn(); }
    }

    internal class RailPlayerAchievementStandIn : IRailPlayerAchievement
    {
        public RailResult AsyncRequestAchievement(string user_data) { return RailResult.kFailure; }
        public RailResult AsyncTriggerAchievementProgress(string name, uint current_value, uint max_value) { return RailResult.kFailure; }
        public RailResult CancelAchievement(string name) { return RailResult.kFailure; }
    }

    internal class RailStorageHelperStandIn : IRailStorageHelper
    {
        public bool IsFileExist(string filename) { return false; }
        public IRailFile OpenFile(string filename) { return new RailFileStandIn(); }
        public IRailFile OpenFile(string filename, out RailResult result) { result = RailResult.kFailure; return new RailFileStandIn(); }
        public IRailFile CreateFile(string filename) { return new RailFileStandIn(); }
        public IRailFile CreateFile(string filename, out RailResult result) { result = RailResult.kFailure; return new RailFileStandIn(); }
        public RailResult RemoveFile(string filename) { return RailResult.kFailure; }
        public uint GetFileCount() { return 0; }
        /// <summary>
        /// Clears the list and reports success, so a caller sees a successful listing of zero
        /// files, where the SDK fills the list with the stored file names.
        /// </summary>
        public bool ListFiles(List<string> filelist) { filelist.Clear(); return true; }
    }

    internal class RailFileStandIn : IRailFile
    {
        public uint GetSize() { return 0; }
        /// <summary>
        /// Returns 0 and leaves buff untouched, where the SDK's read copies the file's bytes into
        /// buff.
        /// </summary>
        public uint Read(byte[] buff, uint bytes_to_read) { return 0; }
        public uint Read(byte[] buff, uint bytes_to_read, out RailResult result) { result = RailResult.kFailure; return 0; }
        public uint Write(byte[] buff, uint bytes_to_write) { return 0; }
        public uint Write(byte[] buff, uint bytes_to_write, out RailResult result) { result = RailResult.kFailure; return 0; }
        public void Close() { }
        public void Release() { }
    }

    internal class RailUtilsStandIn : IRailUtils
    {
        public RailResult DirtyWordsFilter(string words, bool replace_sensitive, RailDirtyWordsCheckResult check_result) { return RailResult.kFailure; }
    }

    internal class RailUserSpaceHelperStandIn : IRailUserSpaceHelper
    {
        public IRailSpaceWork CreateSpaceWork(EnumRailSpaceWorkType type) { return new RailSpaceWorkStandIn(new SpaceWorkID(0)); }
        public IRailSpaceWork OpenSpaceWork(SpaceWorkID id) { return new RailSpaceWorkStandIn(id ?? new SpaceWorkID(0)); }
        public RailResult AsyncGetMySubscribedWorks(uint offset, uint max_works, EnumRailSpaceWorkType type) { return RailResult.kFailure; }
        public RailResult GetMySubscribedWorks(uint offset, uint max_works, EnumRailSpaceWorkType type, QueryMySubscribedSpaceWorksResult result) { return RailResult.kFailure; }
    }

    internal class RailSpaceWorkStandIn : IRailSpaceWork
    {
        private readonly SpaceWorkID id;

        public RailSpaceWorkStandIn(SpaceWorkID id) { this.id = id; }

        public SpaceWorkID GetSpaceWorkID() { return id; }
        public uint GetState() { return 0; }
        public ulong GetWorkFileSize() { return 0; }
        public RailResult GetName(out string name) { name = string.Empty; return RailResult.kFailure; }
        public RailResult GetVersion(out string version) { version = string.Empty; return RailResult.kFailure; }
        public RailResult GetLocalVersion(out string version) { version = string.Empty; return RailResult.kFailure; }
        public RailResult GetWorkLocalFolder(out string path) { path = string.Empty; return RailResult.kFailure; }
        public RailResult SetName(string name) { return RailResult.kFailure; }
        public RailResult SetDescription(string description) { return RailResult.kFailure; }
        public RailResult SetVersion(string version) { return RailResult.kFailure; }
        public RailResult SetMetadata(string key, string value) { return RailResult.kFailure; }
        public RailResult SetContentFromFolder(string path) { return RailResult.kFailure; }
        public RailResult SetPreviewImage(string path) { return RailResult.kFailure; }
        public RailResult AsyncUpdateMetadata(string user_data) { return RailResult.kFailure; }
        public RailResult StartSync(string user_data) { return RailResult.kFailure; }
        public void Close() { }
    }
}
