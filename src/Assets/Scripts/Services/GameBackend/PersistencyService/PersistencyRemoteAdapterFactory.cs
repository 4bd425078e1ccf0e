/*
 * Only the exact, case-sensitive string "Gamesparks" returns the GameSparks adapter; null or any
 * other value logs a message and returns the mock adapter.
 */
namespace BrataRen.Framework.Services.GameBackend.Persistency {
	public static class PersistencyRemoteAdapterFactory {
		public static IPersistencyRemoteAdapter GetPersistencyAdapter( string type = null ) {
			if( "Gamesparks" == type ) {
				return new GameSparksPersistencyRemoteAdapter();
			}
			GameBackendService.LogMock( "[PersistencyRemoteAdapterFactory] Using the mock adapter for persistency." );
			return new MockPersistencyRemoteAdapter();
		}
	}
}
