/*
 * Rejects both common calls at once and synchronously by passing a GameBackendServiceException to
 * onError. onSuccess is never invoked, so callers that need server time or remote settings must
 * handle the error path when the mock adapter is chosen.
 */
using System;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.User;

namespace BrataRen.Framework.Services.GameBackend.Common
{
	public class MockCommonRemoteAdapter : ICommonRemoteAdapter
	{
		public MockCommonRemoteAdapter(){}

		public void GetCurrentServerUTC(string _callbackPayload, Action<string, double?, double?> onSuccess, Action<GameBackendServiceException> onError)
		{
			onError(new GameBackendServiceException("GetCurrentServerUTC is not supported by the mock adapter."));
		}

		public void GetApplicationSettings(string i_applicationID, Action<RemoteAppSettings> onSuccess, Action<GameBackendServiceException> onError)
		{
			onError(new GameBackendServiceException("GetApplicationSettings is not supported by the mock adapter."));
		}
	}
}
