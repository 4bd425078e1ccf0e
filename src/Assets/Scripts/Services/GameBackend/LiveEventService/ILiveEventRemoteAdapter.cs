/*
 * Callback-style adapter for fetching an event by id, fetching the active event and checking
 * whether an id is active; each call answers through onSuccess or onError.
 */
using System;

namespace BrataRen.Framework.Services.GameBackend.LiveEvent{
	public interface ILiveEventRemoteAdapter{
		void GetLiveEvent(string i_id, Action<LiveEventRO> onSuccess, Action<GameBackendServiceException> onError);
		void GetActiveLiveEvent(Action<LiveEventRO> onSuccess, Action<GameBackendServiceException> onError);
		void IsLiveEventActive(string i_id, Action<bool> onSuccess, Action<GameBackendServiceException> onError);
	}
}
