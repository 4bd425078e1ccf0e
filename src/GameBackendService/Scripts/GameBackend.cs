using BrataRen.Framework.Services.GameBackend.Authentication;
using BrataRen.Framework.Services.GameBackend.Common;
using BrataRen.Framework.Services.GameBackend.GameAction;
using BrataRen.Framework.Services.GameBackend.LiveEvent;
using BrataRen.Framework.Services.GameBackend.Persistency;
using BrataRen.Framework.Services.GameBackend.PushNotification;

namespace BrataRen.Framework.Services.GameBackend
{
	/// <summary>
	/// Static entry point to the backend modules. Each module is looked up from the service passed
	/// to Init on first access and cached once a non-null instance is found.
	/// </summary>
	public static class GameBackend
	{
		private static IGameBackendService gameBackendService = null;
		private static bool initialized = false;
		private static AuthenticationGBSModule authenticationModule;
		private static bool authenticationModuleEnabled = false;
		private static CommonGBSModule commonModule;
		private static bool commonModuleEnabled = false;
		private static GameActionGBSModule gameActionModule;
		private static bool gameActionModuleEnabled = false;
		private static LiveEventGBSModule liveEventModule;
		private static bool liveEventModuleEnabled = false;
		private static PersistencyGBSModule persistencyModule;
		private static bool persistencyModuleEnabled = false;
		private static PushNotificationGBSModule pushNotificationModule;
		private static bool pushNotificationModuleEnabled = false;

		/// <summary>
		/// Only the first call takes effect. Later calls are ignored even with a different service,
		/// so the getters keep using the first one.
		/// </summary>
		internal static void Init(IGameBackendService i_service)
		{
			if (!initialized)
			{
				gameBackendService = i_service;
				initialized = true;
			}
		}

		/// <summary>
		/// Gets the Authentication module.
		/// </summary>
		/// <value>The <code>AuthenticationGBSModule</code> module.</value>
		public static AuthenticationGBSModule AuthenticationModule
		{
			get
			{
				// Before Init this returns null and caches nothing. A null result from GetModule
				// is not cached either, so the lookup repeats on the next access. Once cached, the
				// instance is kept even if the service later removes or destroys the module.
				if(authenticationModule == null && gameBackendService != null)
				{
					authenticationModule = gameBackendService.GetModule<AuthenticationGBSModule>();
					authenticationModuleEnabled = true;
				}
				return authenticationModule;
			}
		}

		/// <summary>
		/// Indicated whether the module is enabled.
		/// </summary>
		/// <value><c>true</c> if the module is enabled; otherwise, <c>false</c>.</value>
		public static bool AuthenticationModuleEnabled
		{
			get { return authenticationModuleEnabled; }
		}

		/// <summary>
		/// Gets the Common Service module.
		/// </summary>
		/// <value>The <code>CommonGBSModule</code> module.</value>
		public static CommonGBSModule CommonModule
		{
			get
			{
				// Same lazy lookup and caching as AuthenticationModule.
				if (commonModule == null && gameBackendService != null)
				{
					commonModule = gameBackendService.GetModule<CommonGBSModule>();
					commonModuleEnabled = true;
				}
				return commonModule;
			}
		}

		/// <summary>
		/// Indicates whether the module is enabled.
		/// </summary>
		/// <value><c>true</c> if the module is enabled; otherwise, <c>false</c>.</value>
		public static bool CommonModuleEnabled
		{
			get { return commonModuleEnabled; }
		}

		/// <summary>
		/// Gets the Game Action module.
		/// </summary>
		/// <value>The <code>GameActionGBSModule</code> module.</value>
		public static GameActionGBSModule GameActionModule
		{
			get 
			{
				// Same lazy lookup and caching as AuthenticationModule.
				if (gameActionModule == null && gameBackendService != null)
				{
					gameActionModule = gameBackendService.GetModule<GameActionGBSModule>();
					gameActionModuleEnabled = true;
				}
				return gameActionModule;
			}
		}

		/// <summary>
		/// Indicated whether the module is enabled.
		/// </summary>
		/// <value><c>true</c> if the module is enabled; otherwise, <c>false</c>.</value>
		public static bool GameActionModuleEnabled
		{
			get { return gameActionModuleEnabled; }
		}

		/// <summary>
		/// Gets the Live Event module.
		/// </summary>
		/// <value>The <code>LiveEventGBSModule</code> module.</value>
		public static LiveEventGBSModule LiveEventModule
		{
			get
			{
				// Same lazy lookup and caching as AuthenticationModule.
				if (liveEventModule == null && gameBackendService != null)
				{
					liveEventModule = gameBackendService.GetModule<LiveEventGBSModule>();
					liveEventModuleEnabled = true;
				}
				return liveEventModule;
			}
		}

		/// <summary>
		/// Indicates whether the module is enabled.
		/// </summary>
		/// <value><c>true</c> if the module is enabled; otherwise, <c>false</c>.</value>
		public static bool LiveEventModuleEnabled
		{
			get { return liveEventModuleEnabled; }
		}

		/// <summary>
		/// Gets the Persistency module.
		/// </summary>
		/// <value>The <code>PersistencyModule</code> module.</value>
		public static PersistencyGBSModule PersistencyModule
		{
			get
			{
				// Same lazy lookup and caching as AuthenticationModule.
				if (persistencyModule == null && gameBackendService != null)
				{
					persistencyModule = gameBackendService.GetModule<PersistencyGBSModule>();
					persistencyModuleEnabled = true;
				}
				return persistencyModule;
			}
		}

		/// <summary>
		/// Indicated whether the module is enabled.
		/// </summary>
		/// <value><c>true</c> if the module is enabled; otherwise, <c>false</c>.</value>
		public static bool PersistencyModuleEnabled
		{
			get { return persistencyModuleEnabled; }
		}

		/// <summary>
		/// Gets the Push Notification module.
		/// </summary>
		/// <value>The <code>PushNotificationModule</code> module.</value>
		public static PushNotificationGBSModule PushNotificationModule
		{
			get
			{
				// Same lazy lookup and caching as AuthenticationModule.
				if (pushNotificationModule == null && gameBackendService != null)
				{
					pushNotificationModule = gameBackendService.GetModule<PushNotificationGBSModule>();
					pushNotificationModuleEnabled = true;
				}
				return pushNotificationModule;
			}
		}

		/// <summary>
		/// Indicated whether the module is enabled.
		/// </summary>
		/// <value><c>true</c> if the module is enabled; otherwise, <c>false</c>.</value>
		public static bool PushNotificationModuleEnabled
		{
			get { return pushNotificationModuleEnabled; }
		}

	}
}
