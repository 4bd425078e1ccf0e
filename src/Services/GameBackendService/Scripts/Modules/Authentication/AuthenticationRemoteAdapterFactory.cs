/*
 * Picks the authentication adapter: only the exact, case-sensitive string "Gamesparks" selects the
 * GameSparks adapter, while null, "Mock" or any other value logs a notice and returns the mock
 * adapter.
 */
namespace BrataRen.Framework.Services.GameBackend.Authentication
{
	internal static class AuthenticationRemoteAdapterFactory
	{
		public static IAuthenticationRemoteAdapter GetAuthenticationAdapter(string type = null)
		{
            if(null!=type)
            {
                if("Gamesparks"==type)
                {
                    return new GameSparksAuthenticationRemoteAdapter();
                }
            }
       		GameBackendService.LogMock("[AuthenticationRemoteAdapterFactory] Using the mock adapter for authentication.");
            return new MockAuthenticationRemoteAdapter();
		}
	}
}
