/*
 * Exposes server time and remote application settings through an adapter chosen in Awake from the
 * "gameBackendAdapter" context value. Each public call first checks that an adapter is set and
 * that the authentication module reports authentication, failing synchronously through i_onError
 * otherwise. Only then does it forward the same callbacks to the adapter, which may answer
 * asynchronously.
 */
using System;
using BrataRen.Framework.Context;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.User;

using GameSparks.Core;

namespace BrataRen.Framework.Services.GameBackend.Common
{
	public class CommonGBSModule : AbstractGameBackendServiceModule
	{
		ICommonRemoteAdapter adapter;

		public override void Awake()
		{
			string adapterType = BrataRen.Framework.Context.Context.GetInstance().GetData("ctx/gamebackend", "gameBackendAdapter") as string;
			adapter = CommonRemoteAdapterFactory.GetCommonServiceAdapter(adapterType);
			this.status = EnumModuleStatus.AWAKE;
			if(logger != null)
			{
				logger.Info("GameBackendService Common module is awake!");
			}
		}

		public override void Start()
		{
			this.status = EnumModuleStatus.STARTED;
			if(logger != null)
			{
				logger.Info("GameBackendService Common module is started!");
			}
		}

		public override void Destroy()
		{
			// With the adapter dropped, every later call fails with the adapter-not-set error
			// instead of reaching the backend.
			this.adapter = null;
			this.status = EnumModuleStatus.DESTROYED;
			if(logger != null)
			{
				logger.Info("GameBackendService Common module is destroyed!");
			}
		}

		#region public methods

		/// <summary>
		/// The payload string is sent to the backend and echoed back as the first success argument;
		/// the two doubles carry server time in seconds and in milliseconds, and either may be
		/// null.
		/// </summary>
		public void GetCurrentServerUTC(string i_callbackPayload, Action<string, double?, double?> i_onSuccess, Action<GameBackendServiceException> i_onError)
		{
			if(adapter == null)
			{
				i_onError(new GameBackendServiceException("Common module adapter is not set."));
				return;
			}
			// The authentication module must be registered with the service, since its accessor is
			// used here without a null check.
			if(!GameBackend.AuthenticationModule.IsAuthenticated)
			{
				i_onError(new GameBackendServiceException("You must authenticate to the backend service first"));
				return;
			}
			adapter.GetCurrentServerUTC(i_callbackPayload, i_onSuccess, i_onError);
		}

		public void GetApplicationSettings(string i_applicationID, Action<RemoteAppSettings> i_onSuccess, Action<GameBackendServiceException> i_onError)
		{
			if(adapter == null)
			{
				i_onError(new GameBackendServiceException("Common module adapter is not set."));
				return;
			}
			if(!GameBackend.AuthenticationModule.IsAuthenticated)
			{
				i_onError(new GameBackendServiceException("You must authenticate to the backend service first"));
				return;
			}
			adapter.GetApplicationSettings (i_applicationID, i_onSuccess, i_onError);
		}

		#endregion //public methods
	}
}
