// Stand-in for the rail platform SDK (not the SDK): it always refuses; entry points and callbacks.
using System.Collections.Generic;

namespace rail
{
    public delegate void RailEventCallBackHandler(RAILEventID event_id, EventBase data);

    public static class rail_api
    {
        private static readonly IRailFactory factory = new RailFactoryStandIn();

        public static bool RailNeedRestartAppForCheckingEnvironment(RailGameID game_id, int argc, string[] argv) { return true; }
        public static bool RailInitialize() { return false; }
        public static void RailFinalize() { }
        /// <summary>
        /// The body is empty, and nothing reads the handlers that RailCallBackHelper stores, so no
        /// registered callback is ever called. In the SDK, this call delivers pending events to
        /// those handlers.
        /// </summary>
        public static void RailFireEvents() { }
        public static IRailFactory RailFactory() { return factory; }
    }

    public class RailCallBackHelper
    {
        public static readonly RailCallBackHelper Instance = new RailCallBackHelper();
        private readonly Dictionary<RAILEventID, List<RailEventCallBackHandler>> callbacks = new Dictionary<RAILEventID, List<RailEventCallBackHandler>>();

        private RailCallBackHelper() { }

        public void RegisterCallback(RAILEventID event_id, RailEventCallBackHandler handler)
        {
            List<RailEventCallBackHandler> list;
            if (!callbacks.TryGetValue(event_id, out list))
                callbacks[event_id] = list = new List<RailEventCallBackHandler>();
            list.Add(handler);
        }

        public void UnregisterCallback(RAILEventID event_id) { callbacks.Remove(event_id); }

        public void UnregisterCallback(RAILEventID event_id, RailEventCallBackHandler handler)
        {
            List<RailEventCallBackHandler> list;
            if (callbacks.TryGetValue(event_id, out list))
                list.Remove(handler);
        }

        public void UnregisterAllCallback() { callbacks.Clear(); }
    }
}
