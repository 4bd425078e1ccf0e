/*
 * Turns game-level requests into named remote actions on the game backend and hands the results
 * back through caller-supplied callbacks. Most methods follow one path: build a GSRequestData
 * payload, wrap it with an action name in a GameActionRemoteRequest, pass it to the action module
 * from MergeKingdomServices, and forward resp.Data to success or the exception to an error
 * callback. The class keeps no state, so calls may be made in any order, and each call fetches the
 * module afresh. GetPlayerInboxData alone reads a stored record through the persistence module and
 * checks that the backend service is available first. Error callbacks differ in shape between
 * methods: no argument, the exception, or only its message.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;
using BrataRen.Framework;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Services.GameBackend.GameAction;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	/// <summary>
	/// Static and stateless: every method builds its own payload, and no result is cached, so two
	/// calls return two separate server responses. Success delegates are invoked without a null
	/// check, so callers must pass non-null callbacks or the response handler throws a
	/// NullReferenceException.
	/// </summary>
	public static class RemoteMessageController
	{
		/// <summary>
		/// Has no error callback at all, so on failure the caller never hears back and must not
		/// wait on success to continue.
		/// </summary>
		public static void GetNearbyVillages (int x, int y, Action<GSData> success)
		{
			// Coordinates go as strings, not numbers, so the payload holds x = "3" and y = "-7"
			// for a call with 3 and -7.
			var request = new GameActionRemoteRequest("getVillageList", new GSRequestData()
				.AddString("x", x.ToString()).AddString("y", y.ToString()));
			
			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse resp)
			{
				success(resp.Data);
			}, delegate(GameBackendServiceException ex)
			{
				// The cast to object selects the Debug.LogError(object) overload; logging is the
				// only reaction to a failure here.
				Debug.LogError((object)ex);
			});
		}

		/// <summary>
		/// Failure is signalled through a parameterless onError, so callers can't tell what went
		/// wrong.
		/// </summary>
		public static void GetPlayerVillage(Action<GSData> success, Action onError)
		{
			var request = new GameActionRemoteRequest("getPlayerVillage", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse resp)
			{
				success(resp.Data);
			}, delegate(GameBackendServiceException ex)
			{
				// The exception is dropped here; only the fact of failure reaches the caller.
				onError();
			});
		}

		/// <summary>
		/// Same empty payload as GetPlayerVillage, but the error path keeps the exception for the
		/// caller.
		/// </summary>
		public static void GetAllPlayerMapDetails(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("getAllPlayerMapDetails", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse resp)
			{
				success(resp.Data);
			}, delegate(GameBackendServiceException ex)
			{
				// Logged at normal level before the exception is forwarded, so the failure shows
				// in the console even if onError ignores it.
				Debug.Log(ex);
				onError(ex);
			});
		}

		public static void GetPlayerTeam(Action<GSData> success, Action onError)
		{
			var request = new GameActionRemoteRequest("getPlayerTeam", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse resp)
			{
				success(resp.Data);
			}, delegate(GameBackendServiceException ex)
			{
				onError();
			});
		}

		/// <summary>
		/// Requests map details for another player, named by playerId, rather than for the local
		/// one.
		/// </summary>
		public static void GetPlayerMapDetails(string playerId, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var data = new GSRequestData();
			// The id is sent as given; the server decides what a null or unknown id returns.
			data.AddString("playerId", playerId);
			
			var request = new GameActionRemoteRequest("getPlayerMapDetails", data);
			
			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse resp)
			{
				success(resp.Data);
			}, delegate(GameBackendServiceException ex)
			{
				onError(ex);
			});
		}

		/// <summary>
		/// onError receives only the exception's Message string, not the exception itself.
		/// </summary>
		public static void GetPlayerDefenceData(string playerId, Action<GSData> success, Action<string> onError)
		{
			var data = new GSRequestData();
			data.AddString("playerId", playerId);

			// The remote action name differs from the method name, so a search for this call on
			// the server must use getPlayerCombatData.
			var request = new GameActionRemoteRequest("getPlayerCombatData", data);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception.Message);
			});
		}

		/// <summary>
		/// Sends the target and the chosen units in one request, and success gets whatever the
		/// server returns for that attack.
		/// </summary>
		public static void StartAttackOnPlayer(string playerId, List<string> unitList, Action<GSData> success, Action onError)
		{
			var data = new GSRequestData();
			data.AddString("playerId", playerId);
			// The unit list is stored under the key "units"; the sending and healing methods below
			// reuse the same key.
			data.AddStringList("units", unitList);
			
			var request = new GameActionRemoteRequest("asynchronousMKPvPEvent", data);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError();
			});
		}

		/// <summary>
		/// Unlike the other methods, this reads a stored persistence record instead of running a
		/// remote action, and success gets a raw string rather than GSData.
		/// </summary>
		public static void GetPlayerInboxData(Action<string> success, Action onError)
		{
			// When the service isn't available, no request is made and onError runs at once,
			// before this method returns.
			if (MergeKingdomServices.GetGameBackendService().IsAvailable)
			{
				Debug.Log((object)("<color=green>Getting " + BrataRen.MergeKingdom.Data.PersistenceManager.INBOX_DATA + " data</color>"));
				// The key is the shared INBOX_DATA constant from PersistenceManager, so whatever
				// writes the inbox under that key is what this reads back.
				MergeKingdomServices.GetGBSPersistenceModule().GetData(BrataRen.MergeKingdom.Data.PersistenceManager.INBOX_DATA, (Action<string, string>)delegate(string arg1, string arg2)
				{
					// Only the second string of the callback goes to success; the first is
					// discarded.
					success(arg2);
				}, (Action<GameBackendServiceException>)delegate(GameBackendServiceException exception)
				{
					// The failure goes to the "Global" log channel as a warning, and the
					// exception's details are not passed on.
					GGLogger.GetLogWriter("Global").Warning("Get inbox data failed.");
					onError();
				});
			}
			else
			{
				// The unavailable case reuses the same parameterless onError as a failed read, so
				// callers see both alike.
				onError();
			}
		}

		/// <summary>
		/// Empty payload; the server works out which team's log to return.
		/// </summary>
		public static void GetTeamCombatLogData(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("getTeamCombatLog", new GSRequestData());
			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException ex) {
				onError(ex);
			});
		}

		/// <summary>
		/// Unlike the other map calls, failures here reach the caller only as a parameterless
		/// onError.
		/// </summary>
		public static void JoinRegionMap(string playerId, Action<GSData> success, Action onError)
		{
			var request = new GameActionRemoteRequest("joinRegionMap", new GSRequestData().AddString("playerId", playerId));

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException ex)
			{
				onError();
			});
		}

		/// <summary>
		/// Posts the listed knights of playerId as damaged; the error path passes no exception,
		/// unlike SetTowersDamaged.
		/// </summary>
		public static void SetKnightsDamaged(string playerId, List<string> knightList, Action<GSData> success, Action onError)
		{
			var requestData = new GSRequestData();
			requestData.AddString("playerId", playerId);
			// Knights go under "units", the same key SetTowersDamaged uses for towers, so the
			// action name alone tells the server which kind it got.
			requestData.AddStringList("units", knightList);

			var request = new GameActionRemoteRequest("sendDamagedKnights", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError();
			});
		}

		public static void SetTowersDamaged(string playerId, List<string> towerList, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddString("playerId", playerId);
			// Towers are also sent under "units" here, while SendDestroyedTowers sends its list
			// under "towers".
			requestData.AddStringList("units", towerList);

			var request = new GameActionRemoteRequest("sendDamagedTowers", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Same payload shape as SetKnightsDamaged, sent to the healKnights action, with the
		/// exception passed to onError.
		/// </summary>
		public static void SetKnightsHealed(string playerId, List<string> knightList, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddString("playerId", playerId);
			requestData.AddStringList("units", knightList);

			var request = new GameActionRemoteRequest("healKnights", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Mirror of SetKnightsHealed for towers; the list again goes under "units".
		/// </summary>
		public static void SetTowersHealed(string playerId, List<string> towerList, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddString("playerId", playerId);
			requestData.AddStringList("units", towerList);

			var request = new GameActionRemoteRequest("healTowers", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Takes no player id: the payload is empty, so the server answers for the player making
		/// the call.
		/// </summary>
		public static void GetLocalPlayerDamagedTower(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();

			var request = new GameActionRemoteRequest("getDamagedTowers", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Knight counterpart of GetLocalPlayerDamagedTower, with the same empty payload.
		/// </summary>
		public static void GetLocalPlayerDamagedKnights(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();

			var request = new GameActionRemoteRequest("getDamagedKnights", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Sends both sides' ids twice over, as winner/loser and as attacker/defender, so the
		/// server can tell who won and who started the fight.
		/// </summary>
		public static void SendCombatResult(string winnerId, string loserId, int winnerTrophies, int loserTrophies, string attackerId, string defenderId, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddString("winnerId", winnerId);
			requestData.AddString("loserId", loserId);
			// Trophy values go as numbers, unlike the string coordinates in GetNearbyVillages.
			requestData.AddNumber("winnerTrophies", winnerTrophies);
			requestData.AddNumber("loserTrophies", loserTrophies);
			requestData.AddString("attackerId", attackerId);
			requestData.AddString("defenderId", defenderId);

			var request = new GameActionRemoteRequest("sendCombatResult", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Sends one message string to the team chat action; the server response comes back as
		/// GSData.
		/// </summary>
		public static void SendTeamChatMessage(string message, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddString("message", message);

			var request = new GameActionRemoteRequest("sendTeamChatMessage", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Empty payload; the history returned is whatever the server keeps for the caller's team.
		/// </summary>
		public static void GetTeamChatHistory(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("getTeamChatHistory", new GSRequestData());
			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException ex) {
				onError(ex);
			});
		}

		/// <summary>
		/// Asks for the current tournament with no id; GetTournamentDataByID below takes an
		/// explicit one.
		/// </summary>
		public static void GetTournamentData(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("getCurrTournamentDetails", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		public static void GetTournamentDataByID(int id, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			// The id is sent as a number under "tournamentId".
			requestData.AddNumber("tournamentId", id);

			var request = new GameActionRemoteRequest("getTournamentDetailsById", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		public static void GetCurrentPlayerAwards(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("getCurrentPlayerAwards", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Sends the award id to collect; what the player gains comes back in the success data.
		/// </summary>
		public static void CollectPlayerAward(string awardId, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddString("awardId", awardId);

			var request = new GameActionRemoteRequest("collectPlayerAward", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		public static void GetLeaderboardData(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("getTeamLeaderboardData", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// The list is sent under "units", and the action name is setDestroyedKnights although the
		/// method says Send.
		/// </summary>
		public static void SendDestroyedKnights(List<string> units, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddStringList("units", units);

			var request = new GameActionRemoteRequest("setDestroyedKnights", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		public static void SendDestroyedTowers(List<string> towers, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			// Uses the key "towers", unlike the damaged and healed tower calls, which use "units".
			requestData.AddStringList("towers", towers);

			var request = new GameActionRemoteRequest("setDestroyedTowers", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Calls the same action as GetRequiredClientVersion, adding the app's own version string
		/// to the payload.
		/// </summary>
		public static void SendClientVersionNumber(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			// The value comes from VersionManager.APP_VERSION, so the server sees the build's
			// version, not user input.
			requestData.AddString("versionString", VersionManager.APP_VERSION);

			var request = new GameActionRemoteRequest("getReqClientVersion", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		public static void SendGlobalChatMessage(string message, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddString("message", message);

			var request = new GameActionRemoteRequest("sendGlobalMessage", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		public static void GetGlobalChatHistory(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("getGlobalMessageHistory", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Same getReqClientVersion action as SendClientVersionNumber, but with an empty payload
		/// carrying no version string.
		/// </summary>
		public static void GetRequiredClientVersion(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("getReqClientVersion", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Sends a bare presence notice with no payload; SendPlayerWentOfflineMessage is its
		/// counterpart.
		/// </summary>
		public static void SendPlayerWentOnlineMessage(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("sendPlayerWentOnline", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		public static void SendPlayerWentOfflineMessage(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("sendPlayerWentOffline", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// The flag goes as a boolean, so the server can pick a different opponent when isTutorial
		/// is true.
		/// </summary>
		public static void GetRandomPlayerForCombat(bool isTutorial, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddBoolean("isTutorial", isTutorial);

			var request = new GameActionRemoteRequest("getRandomPlayerForCombat", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// progression is sent as a number under "progression" for the server to choose a bot by.
		/// </summary>
		public static void GetBotForCombat(int progression, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			requestData.AddNumber("progression", progression);

			var request = new GameActionRemoteRequest("getBotForCombat", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Empty payload; the trophy count comes back inside the success data.
		/// </summary>
		public static void GetNumPlayerTrophy(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var request = new GameActionRemoteRequest("getNumPlayerTrophies", new GSRequestData());

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		/// <summary>
		/// Empty payload, sent to the resetPlayerTrophyCount action; the server sets the new count.
		/// </summary>
		public static void ResetPlayerTrophyCount(Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();

			var request = new GameActionRemoteRequest("resetPlayerTrophyCount", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}

		public static void SetPlayerTrophyCount(int newTrophyCount, Action<GSData> success, Action<GameBackendServiceException> onError)
		{
			var requestData = new GSRequestData();
			// The count is sent as a number under "trophyCount", exactly as given, with no range
			// check on the client.
			requestData.AddNumber("trophyCount", newTrophyCount);

			var request = new GameActionRemoteRequest("setPlayerTrophyCount", requestData);

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse response)
			{
				success(response.Data);
			}, delegate(GameBackendServiceException exception) {
				onError(exception);
			});
		}
	}
}
