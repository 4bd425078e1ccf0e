using System;
using BrataRen.Framework.Context;

namespace BrataRen.Framework.Services.GameBackend.LiveEvent{
	/// <summary>
	/// Live event module: each call checks the adapter and backend authentication before forwarding
	/// to the adapter chosen in Awake.
	/// </summary>
	public class LiveEventGBSModule : AbstractGameBackendServiceModule{

		private ILiveEventRemoteAdapter adapter;

		public LiveEventGBSModule() : base(){

		}
		
		/**
		* Initiates the LiveEvent module (it must be called before any other function).
		* After invoke this function, the live event functions can be invoked.
		*/
		override public void Awake(){
			// Same context key as the game action module, so both modules pick their adapter from
			// one setting.
			string adapterType = Context.Context.GetInstance().GetData("ctx/gamebackend", "gameBackendAdapter") as string;
			// With the mock adapter, every live event call throws NotSupportedException
			// synchronously instead of reporting through i_onError.
			adapter = LiveEventRemoteAdapterFactory.GetLiveEventBakendServiceAdapter(adapterType);

			status = EnumModuleStatus.AWAKE;
			if(logger != null)
				logger.Info("GameBackendService LiveEvent module is awake!");
		}

		override public void Start(){
			status = EnumModuleStatus.STARTED;
			if(logger != null)
				logger.Info("GameBackendService LiveEvent module is started!");
		}

		/// <summary>
		/// After this, every call fails through i_onError until Awake runs again.
		/// </summary>
		override public void Destroy(){
			adapter = null;
			status = EnumModuleStatus.DESTROYED;

			if(logger != null)
				logger.Info("GameBackendService LiveEvent module is destroyed!");
		}

	

		/**
		 * Load the Live event by the given Live Event ID;
		 * @param i_id The ID of the live event to load.
		 * @param i_onSuccess A callback that is called with the loaded live event.
		 * @param i_onError A helper callback; it is called when a GameBackendServiceException has occurred.
		 */
		public void GetLiveEvent(string i_id, Action<LiveEventRO> i_onSuccess, Action<GameBackendServiceException> i_onError){
			// Failures call i_onError synchronously. The adapter check comes first, so a module
			// that was never awoken or was destroyed reports that instead of missing
			// authentication.
			if(adapter == null){
				i_onError(new GameBackendServiceException("LiveEvent module adapter is not set."));
				return;
			}
			if(!GameBackend.AuthenticationModule.IsAuthenticated){
				i_onError(new GameBackendServiceException("You must authenticate to the backend service first"));
				return;
			}
			adapter.GetLiveEvent(i_id, i_onSuccess, i_onError);
		}

		public void GetActiveLiveEvent(Action<LiveEventRO> i_onSuccess, Action<GameBackendServiceException> i_onError){
			if(adapter == null){
				i_onError(new GameBackendServiceException("LiveEvent module adapter is not set."));
				return;
			}
			if(!GameBackend.AuthenticationModule.IsAuthenticated){
				i_onError(new GameBackendServiceException("You must authenticate to the backend service first"));
				return;
			}
			adapter.GetActiveLiveEvent(i_onSuccess, i_onError);
		}

		public void IsLiveEventActive(string i_id, Action<bool> i_onSuccess, Action<GameBackendServiceException> i_onError){
			if(adapter == null){
				i_onError(new GameBackendServiceException("LiveEvent module adapter is not set."));
				return;
			}
			if(!GameBackend.AuthenticationModule.IsAuthenticated){
				i_onError(new GameBackendServiceException("You must authenticate to the backend service first"));
				return;
			}
			adapter.IsLiveEventActive(i_id, i_onSuccess, i_onError);
		}



	}
}
