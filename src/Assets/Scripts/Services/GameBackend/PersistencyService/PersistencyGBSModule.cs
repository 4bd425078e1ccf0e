/*
 * Game backend module that forwards persistence reads and writes to a remote adapter. Awake picks
 * the adapter from the game backend context setting, and Destroy clears it again. Before either
 * forwarded call, the module checks that an adapter is set and that authentication has succeeded,
 * reporting each failure through the error callback instead of throwing. Awake, Start and Destroy
 * each update the module status and log only when a logger is present.
 */
using System;

namespace BrataRen.Framework.Services.GameBackend.Persistency{
	public class PersistencyGBSModule : AbstractGameBackendServiceModule{

		private IPersistencyRemoteAdapter adapter;

		public PersistencyGBSModule() : base(){

		}

		override public void Awake(){
			// The adapter type is read as a string from the "ctx/gamebackend" context data; the
			// factory turns it into the adapter instance.
			string adapterType = Context.Context.GetInstance().GetData("ctx/gamebackend", "gameBackendAdapter") as string;
			adapter = PersistencyRemoteAdapterFactory.GetPersistencyAdapter(adapterType);

			status = EnumModuleStatus.AWAKE;
			if(logger != null)
				logger.Info("GameBackendService Persistency module is awake!");
		}

		override public void Start(){
			status = EnumModuleStatus.STARTED;
			if(logger != null)
				logger.Info("GameBackendService Persistency module is started!");
		}

		override public void Destroy(){
			adapter = null;
			status = EnumModuleStatus.DESTROYED;

			if(logger != null)
				logger.Info("GameBackendService Persistency module is destroyed!");
		}

		public void GetData(string i_dataKey, Action<string, string> i_onSuccess, Action<GameBackendServiceException> i_onError){
			// The adapter check comes first, so a call before Awake or after Destroy reports a
			// missing adapter even when the user is not authenticated.
			if(adapter == null){
				i_onError(new GameBackendServiceException("Persistency module adapter is not set."));
				return;
			}
			// Unauthenticated calls fail through the error callback without reaching the adapter;
			// SetData below applies the same two checks in the same order.
			if(!GameBackend.AuthenticationModule.IsAuthenticated){
				i_onError(new GameBackendServiceException("You must authenticate to the backend service first"));
				return;
			}
			adapter.GetData(i_dataKey, i_onSuccess, i_onError);
		}

		public void SetData(string i_dataKey, string i_dataValue, Action i_onSuccess, Action<GameBackendServiceException> i_onError){
			if(adapter == null){
				i_onError(new GameBackendServiceException("Persistency module adapter is not set."));
				return;
			}
			if(!GameBackend.AuthenticationModule.IsAuthenticated){
				i_onError(new GameBackendServiceException("You must authenticate to the backend service first"));
				return;
			}
			adapter.SetData(i_dataKey, i_dataValue, i_onSuccess, i_onError);
		}
	}
}
