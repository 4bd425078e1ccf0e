/*
 * Reads live event data from GameSparks through three log events: one by ID, one for the active
 * event of the running app version, and one for an active flag by ID. Each reply is read from
 * result.data. The two event getters take the JSON of the liveEventData node and deserialize it
 * with Json.NET into LiveEventRO, so that JSON's member names must match LiveEventRO. Backend
 * errors are passed to onError with their JSON.
 */
using System;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Newtonsoft.Json;

namespace BrataRen.Framework.Services.GameBackend.LiveEvent {
	public class GameSparksLiveEventRemoteAdapter : ILiveEventRemoteAdapter{
		public GameSparksLiveEventRemoteAdapter() : base(){
		}

		public void GetLiveEvent(string i_id, Action<LiveEventRO> onSuccess, Action<GameBackendServiceException> onError){
			LogEventRequest request = new LogEventRequest();
			request.SetEventKey("liveEventGet")
				.SetEventAttribute("liveEventID", i_id)
				.Send((response) => {
					if (!response.HasErrors){
						// The node is read under LIVE_EVENT_CREATE__ATTR__DATA, the same
						// "liveEventData" name the create event uses for its payload.
						onSuccess(JsonConvert.DeserializeObject<LiveEventRO>(response.ScriptData.GetGSData("result").GetGSData("data").GetGSData(LiveEventGBSModuleConsts.GSEvent.LIVE_EVENT_CREATE__ATTR__DATA).JSON));
					}else{
						onError(new GameBackendServiceException("Cannot get live event data. Error details: " + response.Errors.JSON, response.Errors.JSON));
					}
				});
		}

		public void GetActiveLiveEvent(Action<LiveEventRO> onSuccess, Action<GameBackendServiceException> onError){
			LogEventRequest request = new LogEventRequest();
			request.SetEventKey("liveEventGetActive")
				.SetEventAttribute("appVersion", Application.version)
				.Send((response) => {
					if (!response.HasErrors){
						onSuccess(JsonConvert.DeserializeObject<LiveEventRO>(response.ScriptData.GetGSData("result").GetGSData("data").GetGSData(LiveEventGBSModuleConsts.GSEvent.LIVE_EVENT_CREATE__ATTR__DATA).JSON));
					}else{
						onError(new GameBackendServiceException("Cannot get active live event data. Error details: " + response.Errors.JSON, response.Errors.JSON));
					}
				});
		}

		public void IsLiveEventActive(string i_id, Action<bool> onSuccess, Action<GameBackendServiceException> onError){
			LogEventRequest request = new LogEventRequest();
			request.SetEventKey("liveEventIsActive")
				.SetEventAttribute("liveEventID", i_id)
				.Send((response) => {
					if (!response.HasErrors){
						// Comparing with true turns a missing or null isActive value into false.
						onSuccess((response.ScriptData.GetGSData("result").GetGSData("data").GetBoolean(LiveEventGBSModuleConsts.GSEvent.LIVE_EVENT_IS_ACTIVE__ATTR__IS_ACTIVE_FLAG) == true));
					}else{
						onError(new GameBackendServiceException("Cannot get live event is active flag. Error details: " + response.Errors.JSON, response.Errors.JSON));
					}
				});
		}
		

	}
}
