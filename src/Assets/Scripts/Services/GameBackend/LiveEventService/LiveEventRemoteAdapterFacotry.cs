/*
 * Picks the live event adapter. Only the exact string "Gamesparks" selects GameSparks; any other
 * value, null included, is logged and returns a mock whose methods all throw
 * NotSupportedException.
 */
using UnityEngine;
using BrataRen.Framework.Services;

namespace BrataRen.Framework.Services.GameBackend.LiveEvent {
	public static class LiveEventRemoteAdapterFactory{
		public static ILiveEventRemoteAdapter GetLiveEventBakendServiceAdapter(string type = null){
			if("Gamesparks" == type){
				return new GameSparksLiveEventRemoteAdapter();
			}
			GameBackendService.LogMock("[LiveEventRemoteAdapterFactory] Using the mock adapter for the live event.");
			return new LiveEventRemoteAdapterMockImpl();
		}
	}
}
