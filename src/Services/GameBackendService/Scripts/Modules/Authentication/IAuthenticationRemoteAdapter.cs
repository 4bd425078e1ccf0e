using System;

namespace BrataRen.Framework.Services.GameBackend.Authentication
{
	public interface IAuthenticationRemoteAdapter
	{
		bool IsAuthenticated { get; }
		void Authenticate(Action onSuccess, Action<GameBackendServiceException> onError);
		void IsPlayerActive(Action<bool, string> onSuccess, Action<GameBackendServiceException> onError);
	}
}
