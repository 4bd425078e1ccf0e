/*
 * Holds the definition of a live event received from the game backend. OnEventSuccess wraps the
 * response in a GGEventDefinition, and OnEventError logs the message and marks loading as
 * finished.
 */
using Entitas;
using GameSparks.Api.Requests;
using GameSparks.Core;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Services.GameBackend.LiveEvent;
using BrataRen.MergeKingdom.Events;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class LiveEventController : IInitializeSystem
	{
		private GGEventDefinition eventDefinition;
		/// <summary>
		/// Set only by the error path here.
		/// </summary>
		private bool isEventLoaded = false;

		public LiveEventController() { }

		public void Initialize()
		{
		}

		private void LoadEvent()
		{
		}

		private void OnEventSuccess(LiveEventRO liveEventRO)
		{
			eventDefinition = new GGEventDefinition(liveEventRO);
		}

		private void OnEventError(GameBackendServiceException ex)
		{
			Debug.Log("--------------------->>> GetLiveEvent-->onError " + ex.Message);
			isEventLoaded = true;
		}
	}
}
