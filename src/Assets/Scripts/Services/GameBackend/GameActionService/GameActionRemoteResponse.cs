/*
 * Wraps the GSData a game action returned; the mock adapter passes an empty one.
 */
using GameSparks.Core;

namespace BrataRen.Framework.Services.GameBackend.GameAction{
	public class GameActionRemoteResponse{

		public GSData Data;

		public GameActionRemoteResponse(GSData data){
			Data = data;
		}
	}
}
