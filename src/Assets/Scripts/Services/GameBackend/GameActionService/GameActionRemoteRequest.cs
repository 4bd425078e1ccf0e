/*
 * Pairs an action type name with its GSRequestData payload; the GameSparks adapter sends both as
 * event attributes.
 */
using GameSparks.Core;

namespace BrataRen.Framework.Services.GameBackend.GameAction {
	public class GameActionRemoteRequest {

		public string Type ;
		public GSRequestData Data;

		public GameActionRemoteRequest(string type, GSRequestData data) {
			Type = type;
			Data = data;
		}
	}
}
