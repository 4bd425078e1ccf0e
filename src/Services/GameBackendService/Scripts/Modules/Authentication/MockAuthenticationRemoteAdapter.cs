/*
 * Stands in for the backend without network calls. It reports unauthenticated until Authenticate
 * runs, which sets the flag and calls onSuccess at once; IsPlayerActive always reports an active
 * player, and onError is never called.
 */
using System;
using BrataRen.Framework.Services.Database;

namespace BrataRen.Framework.Services.GameBackend.Authentication
{
	internal class MockAuthenticationRemoteAdapter : IAuthenticationRemoteAdapter
	{
		private bool _isAuthenticated = false;

		public MockAuthenticationRemoteAdapter(){}

		public bool IsAuthenticated
		{
			get { return _isAuthenticated;}
		}

		public void Authenticate(Action onSuccess, Action<GameBackendServiceException> onError)
		{
			_isAuthenticated = true;
			onSuccess ();
		}

		public void IsPlayerActive(Action<bool, string> onSuccess, Action<GameBackendServiceException> onError)
		{
			onSuccess(true, null);
		}
	}
}
