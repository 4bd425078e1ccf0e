/*
 * Sends a game action to GameSparks as a "handleGameAction" log event and turns the reply into a
 * GameActionRemoteResponse. The checks run in order: GameSparks authentication first, then the
 * user ID. If either fails, onError is called at once and nothing is sent. On a reply without
 * errors, the result.data object is wrapped and handed to onSuccess. Backend errors and read
 * failures both end in onError.
 */
using UnityEngine;
using System;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using BrataRen.Framework.Context;
using BrataRen.Framework.Services.User;

namespace BrataRen.Framework.Services.GameBackend.GameAction{
	public class GameSparksGameActionRemoteAdapter : IGameActionRemoteAdapter{
		public GameSparksGameActionRemoteAdapter() : base(){
		
		}

		public void Do(GameActionRemoteRequest actionRequest, Action<GameActionRemoteResponse> onSuccess, Action<GameBackendServiceException> onError){
            if (!GS.Authenticated)
            {
                onError(new GameBackendServiceException("You are not authenticated to the GameSparks service. You must complete the authentication to continue."));
                return;
            }

			// Comes after the authentication check; a null ID stops the call before any request is
			// built.
			string servogramUserID = GameBackendServiceUtils.GetServogramUserID();
			if(servogramUserID == null){
				onError(new GameBackendServiceException("Failed to do the action " + actionRequest.Type + ", because Servogram User ID could not be get from the user service."));
				return;
			}

			LogEventRequest request = new LogEventRequest();
			request.SetEventKey("handleGameAction")
				.SetEventAttribute("servogramUserID", servogramUserID)
				.SetEventAttribute("gameActionType", actionRequest.Type)
				.SetEventAttribute("gameActionData", actionRequest.Data )
				.Send((response) => {
					if (!response.HasErrors)
					{
						try{
							// The reply is expected to nest the payload under result, then data.
							// If reading that path throws, the catch below reports the message
							// through onError.
							onSuccess(new GameActionRemoteResponse(response.ScriptData.GetGSData("result").GetGSData("data")));
						}catch(Exception e){
							onError(new GameBackendServiceException("Could not read response of HandleGameAction. Error details: " + e.Message));
						}
					}
					else
					{
						// The raw errors JSON goes both into the message text and into the
						// exception's second argument.
						onError(new GameBackendServiceException("Could not do the action " + actionRequest.Type + ". Error details: " + response.Errors.JSON, response.Errors.JSON));
					}
				});
		}
	}
}
