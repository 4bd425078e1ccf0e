/*
 * Lifecycle module for push notifications in the game backend service. Awake, Start and Destroy
 * each set the inherited status to the matching stage and log it when a logger is present.
 */
namespace BrataRen.Framework.Services.GameBackend.PushNotification{
	public class PushNotificationGBSModule : AbstractGameBackendServiceModule{

		public PushNotificationGBSModule() : base(){

		}

		override public void Awake(){
			status = EnumModuleStatus.AWAKE;
			// The logger can be null, so each log call checks it first.
			if(logger != null)
				logger.Info("GameBackendService PushNotification module is awake!");
		}

		override public void Start(){
			status = EnumModuleStatus.STARTED;
			if(logger != null)
				logger.Info("GameBackendService PushNotification module is started!");
		}

		override public void Destroy(){
			status = EnumModuleStatus.DESTROYED;

			if(logger != null)
				logger.Info("GameBackendService PushNotification module is destroyed!");
		}
	}
}
