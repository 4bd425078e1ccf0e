/*
 * Tracks the connection to the game backend and the server clock. SetupGame waits in turn for
 * authentication, player data, a server time sync and a full data load, then starts a loop that
 * polls connectivity every 0.2 seconds. That loop opens a session when the time is synced and the
 * backend is reachable. It closes the session when either fails, sending the static found and lost
 * events. While connected, Execute checks the required client version every 60 seconds until an
 * update is found to be needed.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Tutorial;
using System;
using System.Collections;
using UnityEngine;

using Newtonsoft.Json;
using GameSparks.Core;

namespace BrataRen.MergeKingdom.Controllers
{
	using Version = System.Version;
	public class ConnectionManager : AbstractService
	{

		public delegate void ConnectionEventDelegate();
		public static event ConnectionEventDelegate OnConnectionLost;
		public static event ConnectionEventDelegate OnConnectionFound;

		private static bool isInited = false;
		private static bool isConnected = false;

		/// <summary>
		/// Server UTC in seconds from the last successful sync; nothing here advances it between
		/// syncs.
		/// </summary>
		private static double time = 0;
		/// <summary>
		/// True once a time sync succeeds; a pause or a lost session clears it, and the polling
		/// loop treats false as disconnected.
		/// </summary>
		private bool isTimeUpdated = false;
		[ServiceDependency(typeof(PersistenceManager))]
		private PersistenceManager persistenceManager;
		[ServiceDependency(typeof(DraneDex))]
		private DraneDex draneDex; 
		/// <summary>
		/// Grows by frame time while the time is synced and resets to 0 once it passes 20 seconds.
		/// </summary>
		private float eventTimer = 0;
		private float eventTimerThreshold = 20f;
		private Action onSetupCompleteCallback;
		private Action onSessionCreated;
		private bool isCheckingServerVersion = false;
		private bool needsUpdate = false;
		/// <summary>
		/// Time.time value at or after which Execute may start the next version check.
		/// </summary>
		private float nextVersionCheckWaitTime = 0f;
		private float versionCheckWaitTime = 60f;

		public ConnectionManager(): base(null)
		{
			return;
		}

		public static double GetTime()
		{
			return time;
		}

		public bool IsTimeUpdated()
		{
			return isTimeUpdated;
		}
       
		public static bool IsConnected()
		{
			return isConnected;
		}

		public void SetTimeStatus(bool val)
		{
			isTimeUpdated = val;
		}

		public void Execute()
		{
			if (isTimeUpdated)
			{
				eventTimer += Time.deltaTime;
				if (eventTimer > eventTimerThreshold)
				{
					eventTimer = 0;
				}
			}

			// Checks stop for good once needsUpdate is set, since nothing here resets it.
			if (isConnected && !isCheckingServerVersion && !needsUpdate && Time.time >= nextVersionCheckWaitTime)
			{
				CheckServerVersion();	
			}
		}

		private float GetNextVersionCheckTime()
		{
			return Time.time + versionCheckWaitTime;
		}
        
		public IEnumerator SetupGame(Action onSetupCompleted, Action onSessionCreated)
		{
			Debug.Log("<color=green>Setup Game!</color>");
			onSetupCompleteCallback = onSetupCompleted;
            this.onSessionCreated = onSessionCreated;

			while (!MergeKingdomServices.GetGameBackendService().IsAvailable || !MergeKingdomServices.GetGameBackendService().IsAuthenticated)
			{
				Debug.Log("<color=green>Connecting</color>");
				yield return new WaitForSeconds(0.3f);
			}
			Debug.Log("<color=green>Connection established</color>");

			persistenceManager.LoadServerPlayerData();
			while (!persistenceManager.gotPlayerServerData)
			{
				Debug.Log("<color=red>Waiting for player server data</color>");
				yield return new WaitForSeconds(0.3f);
				// Repeats the load request each 0.3 seconds until the data arrives.
				if (!persistenceManager.gotPlayerServerData)
				{
					persistenceManager.LoadServerPlayerData();
				}
                Debug.Log("<color=red>Attempting to get player data again</color>");
			}

			MergeKingdomServices.GetGBSCommonModule().GetCurrentServerUTC("tSync", onGetCurrentServerUTCSuccess, onGetCurrentServerUTCError);
			while (isTimeUpdated == false)
			{
				// A non-instruction yield value just waits one frame.
				yield return 0.1f;
			}

			while (!persistenceManager.IsDataLoadComplete())
			{
				yield return new WaitForSeconds(0.3f);
			}
			
			SceneAttachment.AttachCoroutine(CheckConnection());
		
		}
		
		private IEnumerator CheckConnection()
		{
			while (true)
			{
				// Reconnects only when the clock is synced, the device is reachable and the
				// backend is available.
				if (isTimeUpdated && !isConnected && Application.internetReachability != NetworkReachability.NotReachable && MergeKingdomServices.GetGameBackendService().IsAvailable)
				{
					
					OnConnectionFound?.Invoke();
					
					draneDex.ClosePanelView("connection_error");
					Debug.Log("<color=green>Connected</color>");
					isConnected = true;
					NewSession();
					// The first version check comes 60 seconds after connecting.
					nextVersionCheckWaitTime = GetNextVersionCheckTime();
				}
				else if (!TutorialSystem.IsTutorialActive() && isConnected)
				{
					if (!isTimeUpdated || Application.internetReachability == NetworkReachability.NotReachable || !MergeKingdomServices.GetGameBackendService().IsAvailable)
					{
						draneDex.OpenPanelView("connection_error", false);
						
						Debug.Log("<color=green>Disconnected</color>");
						isConnected = false;
						isTimeUpdated = false;
						// EndSession asks for a fresh time sync, and the next connection waits for
						// it.
						EndSession();

						OnConnectionLost?.Invoke();
					}
				}
				yield return new WaitForSeconds(0.2f);
			}
		}

		private void NewSession()
		{
			float extraTime = 0;
			if (persistenceManager.SavedTime > 0)
			{
				// Seconds since the last saved time; saved 1000 and now 1300 gives 300.
				extraTime = (float)(ConnectionManager.GetTime() - persistenceManager.SavedTime);
			}
			persistenceManager.SavedTime = ConnectionManager.GetTime();

			Debug.Log("<color=green> New session: Game continue with: " + extraTime + " extra seconds</color>");
			if(onSetupCompleteCallback != null)
			{
				onSetupCompleteCallback();
				// Setup completion fires once; onSessionCreated fires on every new session.
				onSetupCompleteCallback = null;
			}
            if(onSessionCreated != null)
			{
                onSessionCreated();
            }

			persistenceManager.SaveServerPlayerData();
		
		}

		private void CheckServerVersion()
		{
			isCheckingServerVersion = true;
			// The next check is scheduled before the request, so a reply that never arrives still
			// does not leave checks stopped.
			nextVersionCheckWaitTime = nextVersionCheckWaitTime = GetNextVersionCheckTime();
			Debug.Log("Checking server version");
			RemoteMessageController.GetRequiredClientVersion((gsData) =>
			{
				ServerVersion versionJson = JsonConvert.DeserializeObject<ServerVersion>(gsData.JSON);
				Version serverVersion = new Version(versionJson.version);
				Version clientVersion = new Version(VersionManager.APP_VERSION);
				Debug.Log("SERVER VERSION: "+versionJson.version+", CLIENT VERSION: "+VersionManager.APP_VERSION);
				// Version comparison is by component: server 1.2.0 against client 1.1.9 means an
				// update is needed.
				needsUpdate = serverVersion.CompareTo(clientVersion) > 0;
				if (needsUpdate)
				{
					draneDex.OpenPanelView("update_version", true);
				}
				nextVersionCheckWaitTime = nextVersionCheckWaitTime = GetNextVersionCheckTime();
				isCheckingServerVersion = false;
			}, (exception) =>
			{
				Debug.LogError(exception.Message);
				nextVersionCheckWaitTime = nextVersionCheckWaitTime = GetNextVersionCheckTime();
				isCheckingServerVersion = false;
			});
		}

		void OnApplicationPause(bool isPaused)
		{
			if (isPaused)
			{
				// Clearing the sync flag makes the polling loop drop the connection after resume,
				// unless a tutorial is active.
				isTimeUpdated = false;
				
			}
		}
		private void EndSession()
		{
			Debug.Log("<color=green>Session quit</color>");
			
			isTimeUpdated = false;
			MergeKingdomServices.GetGBSCommonModule().GetCurrentServerUTC("tSync", onGetCurrentServerUTCSuccess, onGetCurrentServerUTCError);
		
			
		}
		void onGetCurrentServerUTCSuccess(string i_callbackPayload, double? i_serverUTCAsS, double? i_serverUTCAsMS)
		{
			Debug.Log("<color=green>TimerManager.UpdateRemoteTime.Success (i_callbackPayload:" + i_callbackPayload + " - serverUTCAsS:" + i_serverUTCAsS + " - serverUTCAsMS: " + i_serverUTCAsMS + ")</color>");

			// Stores only the seconds value; the milliseconds value is logged but not kept.
			time = (double)i_serverUTCAsS;
			isTimeUpdated = true;
		}
	
		void onGetCurrentServerUTCError(GameBackendServiceException i_ex)
		{
			Debug.Log("<color=green>TimerManager.UpdateRemoteTime.Error " + i_ex + ". Trying again</color>");
			// Retries after one second, and keeps retrying for as long as requests fail.
			SceneAttachment.AttachCoroutine(GetTimeProcess());
		}

		private IEnumerator GetTimeProcess()
		{
			yield return new WaitForSeconds(1.0f);
			MergeKingdomServices.GetGBSCommonModule().GetCurrentServerUTC("tSync", onGetCurrentServerUTCSuccess, onGetCurrentServerUTCError);

		}

		public void Awake()
		{
			return;
		}

		public void Start()
		{
			return;
		}

		public void Destroy()
		{
			return;
		}
	}
}
