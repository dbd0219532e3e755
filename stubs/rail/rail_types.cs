// Stand-in for the rail platform SDK (not the SDK): it always refuses; enums, IDs, events and results.
using System.Collections.Generic;

namespace rail
{
    public enum RailResult { kSuccess, kFailure }

    public enum RAILEventID
    {
        kRailEventSystemStateChanged,
        kRailEventAchievementPlayerAchievementReceived,
        kRailEventAchievementPlayerAchievementStored,
        kRailEventUserSpaceSyncResult,
        kRailEventUserSpaceGetMySubscribedWorksResult,
        kRailEventUserSpaceUpdateMetadataResult
    }

    public enum RailSystemState { kSystemStatePlatformOffline, kSystemStatePlatformExit }

    public enum EnumRailDirtyWordsType { kRailDirtyWordsTypeNormalAllowWords = 1 }

    public enum EnumRailSpaceWorkType { kRailSpaceWorkTypeMod }

    public class RailID { }

    public class RailGameID
    {
        /// <summary>
        /// The id is dropped in this stub, so no RailGameID carries a value, where the SDK's keeps
        /// the id it is given.
        /// </summary>
        public RailGameID(ulong id) { }
    }

    public class SpaceWorkID
    {
        public ulong id_;

        public SpaceWorkID(ulong id) { id_ = id; }
    }

    public class RailSpaceWorkDescriptor
    {
        public SpaceWorkID id = new SpaceWorkID(0);
        public string name = string.Empty;
    }

    public class RailDirtyWordsCheckResult
    {
        public EnumRailDirtyWordsType dirty_type;
    }

    public class QueryMySubscribedSpaceWorksResult
    {
        public List<RailSpaceWorkDescriptor> spacework_descriptors = new List<RailSpaceWorkDescriptor>();
    }

    public class EventBase
    {
        public RailGameID game_id = new RailGameID(0);
        public RailID rail_id = new RailID();
        public RailResult result = RailResult.kFailure;
        public string user_data = string.Empty;
    }

    public class RailSystemStateChanged : EventBase
    {
        public RailSystemState state;
    }

    public class SyncSpaceWorkResult : EventBase
    {
        public SpaceWorkID id = new SpaceWorkID(0);
    }

    public class AsyncGetMySubscribedWorksResult : EventBase
    {
        public List<RailSpaceWorkDescriptor> spacework_descriptors = new List<RailSpaceWorkDescriptor>();
    }

    public class AsyncUpdateMetadataResult : EventBase { }
}
