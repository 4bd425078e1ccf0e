/*
 * Picks the game action adapter from a type string. Only the exact, case-sensitive value
 * "Gamesparks" gives the GameSparks adapter; anything else, null included, is logged and gives the
 * mock.
 */
using UnityEngine;
using BrataRen.Framework.Services;

namespace BrataRen.Framework.Services.GameBackend.GameAction{
	public static class GameActionRemoteAdapterFactory{
		public static IGameActionRemoteAdapter GetGameActionAdapter(string type = null){
			if("Gamesparks" == type){
				return new GameSparksGameActionRemoteAdapter();
			}
			GameBackendService.LogMock("[GameActionRemoteAdapterFactory] Using the mock adapter for game action.");
			return new MockGameActionRemoteAdapter();
		}
	}
}
