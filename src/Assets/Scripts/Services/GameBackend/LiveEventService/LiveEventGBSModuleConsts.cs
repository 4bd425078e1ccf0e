/*
 * Names the GameSparks log event keys for live events and their attribute names. Each ATTR
 * constant names an attribute of the event listed just before it. The GameSparks live event
 * adapter reads LIVE_EVENT_CREATE__ATTR__DATA and the isActive flag name from here, while it
 * writes its event keys as literals equal to these values.
 */
namespace BrataRen.Framework.Services.GameBackend.LiveEvent{
	public class LiveEventGBSModuleConsts{
		public static class GSEvent{
			public const string LIVE_EVENT_CREATE 				= "liveEventCreate";
			public const string LIVE_EVENT_CREATE__ATTR__ID 	= "liveEventID";
			public const string LIVE_EVENT_CREATE__ATTR__DATA 	= "liveEventData";

			public const string LIVE_EVENT_GET 					= "liveEventGet";
			public const string LIVE_EVENT_GET__ATTR__ID 		= "liveEventID";

			public const string LIVE_EVENT_GET_ACTIVE 					= "liveEventGetActive";
			public const string LIVE_EVENT_GET_ACTIVE__ATTR__APPVERSION	= "appVersion";

			public const string LIVE_EVENT_IS_ACTIVE 					= "liveEventIsActive";
			public const string LIVE_EVENT_IS_ACTIVE__ATTR__ID	 		= "liveEventID";
			public const string LIVE_EVENT_IS_ACTIVE__ATTR__IS_ACTIVE_FLAG 	= "isActive";

			public const string LIVE_EVENT_UPDATE 				= "liveEventUpdate";
			public const string LIVE_EVENT_UPDATE__ATTR__ID 	= "liveEventID";
			public const string LIVE_EVENT_UPDATE__ATTR__DATA 	= "liveEventData";
		}
	}
}
