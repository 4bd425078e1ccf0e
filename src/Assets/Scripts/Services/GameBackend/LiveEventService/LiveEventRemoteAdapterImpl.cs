/*
 * Stands in for the live event backend when GameSparks is not selected. Every method throws
 * NotSupportedException synchronously instead of calling either callback, so callers see an
 * exception rather than onError.
 */
using System;
using BrataRen.Framework.Services;

namespace BrataRen.Framework.Services.GameBackend.LiveEvent {
	public class LiveEventRemoteAdapterMockImpl : ILiveEventRemoteAdapter{
		public LiveEventRemoteAdapterMockImpl() : base(){
		}

		public void GetLiveEvent(string i_id, Action<LiveEventRO> onSuccess, Action<GameBackendServiceException> onError){
			throw new NotSupportedException();
		}

		public void GetActiveLiveEvent(Action<LiveEventRO> onSuccess, Action<GameBackendServiceException> onError){
			throw new NotSupportedException();
		}

		public void IsLiveEventActive(string i_id, Action<bool> onSuccess, Action<GameBackendServiceException> onError){
			throw new NotSupportedException();
		}
		
	}
}
