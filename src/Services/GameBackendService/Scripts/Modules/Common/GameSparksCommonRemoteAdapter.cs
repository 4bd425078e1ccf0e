/*
 * Sends the common calls to GameSparks as LogEventRequests keyed by event name and reads the
 * replies from ScriptData under result.data. Success results go to i_onSuccess; backend errors are
 * wrapped with their error JSON, both in the message and as rawAsJSON.
 */
using System;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using BrataRen.Framework.Services.User;
using Newtonsoft.Json;

namespace BrataRen.Framework.Services.GameBackend.Common
{
    public class GameSparksCommonRemoteAdapter : ICommonRemoteAdapter
    {
        public GameSparksCommonRemoteAdapter() {}

		public void GetCurrentServerUTC(string i_callbackPayload, Action<string, double?, double?> i_onSuccess, Action<GameBackendServiceException> i_onError)
		{
			new LogEventRequest()
                .SetEventKey("getCurrentServerUTC")
                .SetEventAttribute("callbackPayload", i_callbackPayload)
                .Send((response) => {
                    if(!response.HasErrors) {
						GSData resultData = response.ScriptData.GetGSData("result").GetGSData("data");
						string responseCallbackPayload = resultData.GetString("callbackPayload");
						// Both times are nullable and are passed on unchanged, so callers must
						// handle null.
						double? serverUTCAsS = resultData.GetDouble("serverUTCAsS");
						double? serverUTCAsMS = resultData.GetDouble("serverUTCAsMS");
						i_onSuccess(responseCallbackPayload, serverUTCAsS, serverUTCAsMS);
					} else {
						i_onError(new GameBackendServiceException("Error received from GameSparks event \"getCurrentServerUTC\". Error details: " + response.Errors.JSON, response.Errors.JSON));
					}
				});
		}

		public void GetApplicationSettings(string i_applicationID, Action<RemoteAppSettings> i_onSuccess, Action<GameBackendServiceException> i_onError)
        {
            new LogEventRequest()
                .SetEventKey("commonGetApplicationSettings")
                .SetEventAttribute("appID", i_applicationID)
                .Send((response) => {
                    if(!response.HasErrors) {
						// Newtonsoft.Json deserializes the settings object's JSON into
						// RemoteAppSettings, matching CurrentVersion, ForceUpdate and DataMap by
						// name and ignoring any other keys.
						RemoteAppSettings appSettings = JsonConvert.DeserializeObject<RemoteAppSettings>(response.ScriptData.GetGSData("result").GetGSData("data").GetGSData("settings").JSON);
						i_onSuccess(appSettings);
					} else {
						i_onError(new GameBackendServiceException("Error received from GameSparks event \"commonGetApplicationSettings\". Error details: " + response.Errors.JSON, response.Errors.JSON));
					}
				});
        }
    }
}
