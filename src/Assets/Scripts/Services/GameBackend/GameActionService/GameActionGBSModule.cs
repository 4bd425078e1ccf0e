using System;
using BrataRen.Framework.Context;

namespace BrataRen.Framework.Services.GameBackend.GameAction{
	/// <summary>
	/// Game action module: checks the module and backend login state, then forwards requests to the
	/// adapter chosen in Awake.
	/// </summary>
	public class GameActionGBSModule : AbstractGameBackendServiceModule{

		private IGameActionRemoteAdapter adapter;

		public GameActionGBSModule() : base(){
			
		}
		
		/**
		* Initiates the GameAction module (it must be called before any other function).
		* After invoke this function, the Do function can be invoked.
 		*/
		override public void Awake(){
			// The adapter type comes from the shared context. A missing or non-string value
			// becomes null, which the factory turns into the mock adapter.
			string adapterType = Context.Context.GetInstance().GetData("ctx/gamebackend", "gameBackendAdapter") as string;
			adapter = GameActionRemoteAdapterFactory.GetGameActionAdapter(adapterType);

			status = EnumModuleStatus.AWAKE;
			if(logger != null)
				logger.Info("GameBackendService GameAction module is awake!");
		}

		override public void Start(){
			status = EnumModuleStatus.STARTED;
			if(logger != null)
				logger.Info("GameBackendService GameAction module is started!");
		}

		/// <summary>
		/// Clearing the adapter makes every later Do call fail through i_onError until Awake runs
		/// again.
		/// </summary>
		override public void Destroy(){
			adapter = null;
			status = EnumModuleStatus.DESTROYED;

			if(logger != null)
				logger.Info("GameBackendService GameAction module is destroyed!");
		}

		/**
		* @param i_actionRequest The request that will be sent to the backend service. It must have
		* a type (the type of the action) and a data, that must be everything that a particular
		* GameAction type needs (Backend validation has to know what shall be the format of the data).
		* Sample:
		* 	@code
		*	GameActionRemoteRequest request = new GameActionRemoteRequest(GameActionType.<GameAction Type Enum>.ToString(), new GSRequestData().AddString("<GameAction Required Attribute in String>", "<Value>").AddNumber("<GameAction Required Attribute in Number>", 1));
		*	GameBackendService.GameAction.Do(request, (response)=>{<Success Callback Body>}, (exception)=>{<Error Callback Body>}); 
		* @param i_onSuccess A callback that is called when the request has succeed (it must have the only parameter 
		* a GameActionRemoteResponse later, that encapsulates the remote response).
		* @param i_onError A helper callback; it is called when a GameBackendServiceException has occurred.
		*/
		public void Do(GameActionRemoteRequest i_actionRequest, Action<GameActionRemoteResponse> i_onSuccess, Action<GameBackendServiceException> i_onError){
			// The adapter check runs first, so a module that was never awoken or was destroyed
			// reports that instead of missing authentication. Failures call i_onError
			// synchronously before returning, so i_onError must not be null.
			if(adapter == null){
				i_onError(new GameBackendServiceException("GameAction module adapter is not set."));
				return;
			}
			if(!GameBackend.AuthenticationModule.IsAuthenticated){
				i_onError(new GameBackendServiceException("You must authenticate to the backend service first"));
				return;
			}
			adapter.Do(i_actionRequest, i_onSuccess, i_onError);
		}
	}
}
