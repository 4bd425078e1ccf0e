/*
 * Sends one action request; the result comes back through onSuccess, or a backend exception
 * through onError.
 */
using System;

namespace BrataRen.Framework.Services.GameBackend.GameAction{
	public interface IGameActionRemoteAdapter{
		void Do(GameActionRemoteRequest actionRequest, Action<GameActionRemoteResponse> onSuccess, Action<GameBackendServiceException> onError);
	}
}
