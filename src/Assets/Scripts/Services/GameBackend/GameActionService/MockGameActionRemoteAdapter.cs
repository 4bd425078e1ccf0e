/*
 * Succeeds synchronously for every action with an empty GSData, ignoring the request and never
 * calling onError. The factory returns it whenever the GameSparks adapter is not selected.
 */
using UnityEngine;
using System;
using GameSparks.Core;
using BrataRen.Framework.Context;

namespace BrataRen.Framework.Services.GameBackend.GameAction{
	public class MockGameActionRemoteAdapter : IGameActionRemoteAdapter{
		public MockGameActionRemoteAdapter() : base(){

		}

		public void Do(GameActionRemoteRequest actionRequest, Action<GameActionRemoteResponse> onSuccess, Action<GameBackendServiceException> onError){ 
			onSuccess(new GameActionRemoteResponse(new GSData()));
		}
	}
}
