/*
 * Picks the common adapter: only the exact, case-sensitive string "Gamesparks" selects the
 * GameSparks adapter, while null, "Mock" or any other value logs a notice and falls back to the
 * mock adapter.
 */
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.User;

namespace BrataRen.Framework.Services.GameBackend.Common
{
	public static class CommonRemoteAdapterFactory
	{
        public static ICommonRemoteAdapter GetCommonServiceAdapter(string type = null)
		{
            if(type != null)
            {
                if(type == "Gamesparks")
                {
                    return new GameSparksCommonRemoteAdapter();
                }
            }
            GameBackendService.LogMock("[CommonRemoteAdapterFactory] Using the mock adapter for the Common Remote Adapter.");
            return new MockCommonRemoteAdapter();
		}
	}
}
