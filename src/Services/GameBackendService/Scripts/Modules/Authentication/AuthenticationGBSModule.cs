using System;
using BrataRen.Framework.Context;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Core.EventSystem;

namespace BrataRen.Framework.Services.GameBackend.Authentication
{
	/// <summary>
	/// Delegates to an adapter chosen in Awake from the context's "gameBackendAdapter" value. After
	/// Destroy the adapter is null, and calls then fail through onError.
	/// </summary>
	public class AuthenticationGBSModule : AbstractGameBackendServiceModule
	{
		IAuthenticationRemoteAdapter adapter;

		public override void Awake()
		{
			// A non-string value becomes null here, and the factory then picks the mock adapter.
			string adapterType = BrataRen.Framework.Context.Context.GetInstance().GetData("ctx/gamebackend", "gameBackendAdapter") as string;
			adapter = AuthenticationRemoteAdapterFactory.GetAuthenticationAdapter(adapterType);
			this.status = EnumModuleStatus.AWAKE;
			if(logger != null)
			{
				logger.Info("GameBackendService Authentication module is awake!");
			}
		}

		public override void Start()
		{
			this.status = EnumModuleStatus.STARTED;
			if(logger != null)
			{
				logger.Info("GameBackendService Authentication module is started!");
			}
		}

		public override void Destroy()
		{
			this.adapter = null;
			this.status = EnumModuleStatus.DESTROYED;
			if(logger != null)
			{
				logger.Info("GameBackendService Authentication module is destroyed!");
			}
		}

		#region public methods

        /// <summary>
        /// Validates whether the authenticated device is valid or not.
        /// </summary>
        /// <value><c>true</c> if this instance is authenticated; otherwise, <c>false</c>.</value>
		public bool IsAuthenticated
		{
			get { return adapter != null && adapter.IsAuthenticated; }
		}

        /// <summary>
        /// Authenticates the device using the device unique identifier.
        /// </summary>
        /// <param name="i_onSuccess">On success.</param>
        /// <param name="i_onError">On error.</param>
		public void Authenticate(Action i_onSuccess, Action<GameBackendServiceException> i_onError)
		{
			if(adapter == null)
			{
				// Errors are reported through the callback rather than thrown, so i_onError must
				// not be null.
				i_onError(new GameBackendServiceException("Authentication adapter is not set. Try again later."));
				return;
			}

			adapter.Authenticate(
				()=>
				{
					// The caller's callback runs before the event is dispatched. If the callback
					// throws, the event is not sent.
					i_onSuccess();
					EventDispatcher.DispatchEvent("ggevent-gbs-auth-success", null);
				},
				(ex)=>
				{
					i_onError(ex);
					EventDispatcher.DispatchEvent("ggevent-gbs-auth-error", null);
				}
			);
		}

        /// <summary>
        /// Validate whether a player is has been removed/banned, etc from the game.
        /// </summary>
        /// <param name="i_onSuccess">On success giving a flag if the user is active and the reason if the user is not.</param>
        /// <param name="i_onError">On error.</param>
		public void IsPlayerActive(Action<bool, string> i_onSuccess, Action<GameBackendServiceException> i_onError)
		{
			if(adapter == null)
			{
				i_onError(new GameBackendServiceException("Authentication adapter is not set. Try again later."));
				return;
			}

			adapter.IsPlayerActive (i_onSuccess, i_onError);
		}


		#endregion public methods
	}
}
