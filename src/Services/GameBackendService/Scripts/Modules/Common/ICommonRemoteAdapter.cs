using System;

namespace BrataRen.Framework.Services.GameBackend.Common
{
	public interface ICommonRemoteAdapter
	{
		void GetCurrentServerUTC(string i_callbackPayload, Action<string, double?, double?> i_onSuccess, Action<GameBackendServiceException> i_onError);
		void GetApplicationSettings(string i_applicationID, Action<RemoteAppSettings> i_onSuccess, Action<GameBackendServiceException> i_onError);
	}
}
