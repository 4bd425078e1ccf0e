/*
 * Static shortcuts that fetch services from the ServiceLocator singleton. The backend module
 * getters first fetch the backend service and then ask it for the module by type, so each depends
 * on the backend service being registered.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.Framework.Services.GDPR;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Services.GameBackend.Common;
using BrataRen.Framework.Services.GameBackend.GameAction;
using BrataRen.Framework.Services.GameBackend.Persistency;
using BrataRen.MergeKingdom.Managers;

namespace BrataRen.MergeKingdom
{
	public static class MergeKingdomServices
	{
		public static IGameBackendService GetGameBackendService()
		{
			return ServiceLocator.Instance.GetService<IGameBackendService>();
		}

		/// <summary>
		/// Nothing is cached here, so every call repeats the locator lookup.
		/// </summary>
		public static GameActionGBSModule GetGBSActionModule()
		{
			return GetGameBackendService().GetModule<GameActionGBSModule>();
		}

		public static CommonGBSModule GetGBSCommonModule()
		{
			return GetGameBackendService().GetModule<CommonGBSModule>();
		}

		public static PersistencyGBSModule GetGBSPersistenceModule()
		{
			return GetGameBackendService().GetModule<PersistencyGBSModule>();
		}

		public static IABTestService GetABTestService()
		{
			return ServiceLocator.Instance.GetService<IABTestService>();
		}

		/// <summary>
		/// Looked up by its concrete class rather than by an interface.
		/// </summary>
		public static TiledDataManager GetTiledDataManager()
		{
			return ServiceLocator.Instance.GetService<TiledDataManager>();
		}

		public static IGDPRClientService GetGDPRClientService()
		{
			return ServiceLocator.Instance.GetService<IGDPRClientService>();
		}
	}
}
