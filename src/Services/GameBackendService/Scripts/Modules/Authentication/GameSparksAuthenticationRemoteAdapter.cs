/*
 * Authenticates the device with GameSparks and records identity data locally. Authenticate stores
 * both callbacks in fields and runs _authenticate at once if GameSparks is available, or later
 * through the GS.GameSparksAvailable hook. _authenticate pins the device ID to the first one
 * stored, skips the request when already authenticated, and otherwise sends a
 * DeviceAuthenticationRequest. OnAuthenticationResponse saves the GameSparks player ID once and
 * then sends a one-time request mapping the Servogram user ID to that player, remembered by a
 * stored flag. IsPlayerActive asks the backend through a separate event.
 */
using System;
using BrataRen.Framework.Services.Database;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using BrataRen.Framework.Services.User;
using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Services.GameBackend.Authentication
{
    internal class GameSparksAuthenticationRemoteAdapter : IAuthenticationRemoteAdapter
    {
        internal class ModifiedDeviceAuthentication : DeviceAuthenticationRequest
        {
            public ModifiedDeviceAuthentication() { }
            /// <summary>
            /// Removing deviceId before adding it means the given ID replaces whatever value the
            /// request already holds.
            /// </summary>
            public void SetDeviceId(string deviceID)
            {
                JSONData.Remove("deviceId");
                JSONData.Add("deviceId", deviceID);
            }
        }

		/// <summary>
		/// These callbacks are shared between Authenticate and the asynchronous response; a new
		/// Authenticate call replaces them, so only the latest caller is notified.
		/// </summary>
		private System.Action _onSuccess;
		private System.Action<GameBackendServiceException> _onError;

		public GameSparksAuthenticationRemoteAdapter(){}

        public bool IsAuthenticated 
		{
			get { return GS.Authenticated; }
		}

		public void Authenticate(System.Action onSuccess, System.Action<GameBackendServiceException> onError)
        {
			_onSuccess = onSuccess;
			_onError = onError;

if(GS.Available)
			{
				_authenticate(true);
			}
			else
			{
				// Assigning rather than adding replaces any earlier handler; GameSparks later
				// calls it with an availability flag, and a false value is reported through
				// _onError.
				GS.GameSparksAvailable = _authenticate;
			}
        }

		private void _authenticate(bool isAvailable)
		{
			// With either callback null, the attempt stops after logging and neither callback
			// runs.
			if(_onSuccess == null || _onError == null)
			{
				GameBackendService.Log("You should have defined onSuccess and onError actions.");
				return;
			}

			if(!isAvailable)
			{
				_onError(new GameBackendServiceException("GameSparks core is not available yet!"));
				return;
			}

			//Handle device ID settings
			string storedDeviceID = GameBackendServiceUtils.GetStoredDeviceID();
			string currentDeviceID = GS.Instance.GSPlatform.DeviceId;
			// The first run saves the platform's device ID, and from then on the stored ID wins.
			// For example, with A stored and B current, the mismatch is only logged and the
			// request still sends A. If saving fails, storedDeviceID stays null and the request
			// keeps its own device ID.
			if(storedDeviceID == null) {
				GameBackendService.Log("Device ID is not stored locally, will try to save it now");
				if(currentDeviceID == null) {
					GameBackendService.Log("Current device ID is null, which is weird. Won't save it like this");
				} else {
					IPersistencyService localStorage = GameBackendServiceUtils.GetLocalDBProvider();
					if(localStorage == null)
					{
						GameBackendService.Log("Can't save the device ID because the DB instance is null");
					}
					else
					{
						localStorage.SetString("gamesparksDeviceID", currentDeviceID, true);
						GameBackendService.Log("Saved the device ID");
						storedDeviceID = currentDeviceID;
					}
				}
			}
			else if(!storedDeviceID.Equals(currentDeviceID))
			{
				GameBackendService.Log("Device ID seems to be changed for some reason, but will still use the stored one for the DeviceAuthenticationRequest");
				GameBackendService.Log("Stored device ID: "+storedDeviceID+" | current device ID: "+currentDeviceID);
			}

			//Deal with GameSparks quirkiness
			if(GameBackendServiceUtils.IsAuthenticated())
			{
				GameBackendService.Log("Already authenticated with GameSparks, so won't try to do another DeviceAuthenticationRequest");
				_onSuccess();
				return;
			}
			ModifiedDeviceAuthentication authRequest = new ModifiedDeviceAuthentication();
			if(!string.IsNullOrEmpty(storedDeviceID))
			{
				GameBackendService.Log("There is a device ID stored locally, so will use it to complete the DeviceAuthenticationRequest");
				authRequest.SetDeviceId(storedDeviceID);
			}
			authRequest.Send(OnAuthenticationResponse);
		}

        private void OnAuthenticationResponse(AuthenticationResponse response)
        {
			if (!response.HasErrors)
            {
				GameBackendService.Log("Authentication succeeded.");
				IPersistencyService persistencyService = GameBackendServiceUtils.GetLocalDBProvider();
				if(persistencyService != null)
				{
					string gamesparksPlayerID = null;
					try 
					{
						gamesparksPlayerID = response.BaseData.GetString("userId");
						// The player ID is written only when no key exists; a differing ID in a
						// later response is logged but never replaces the stored one.
						if(!persistencyService.HasKey("gamesparksPlayerID"))
						{
							try
							{
								GameBackendService.Log("Saving GameSparks Player ID to the local database. Player ID is: "+gamesparksPlayerID);
								persistencyService.SetString("gamesparksPlayerID", gamesparksPlayerID, true);
							}
							catch (Exception pe)
							{
								GameBackendService.Log("Could not save GameSparks Player ID to the local database. Error details: " + pe.Message);
							}
						}
						else
						{
							string storedPlayerID = persistencyService.GetString("gamesparksPlayerID", null);//null check is done above with HasKey
							GameBackendService.Log("Stored GameSparks Player ID is: "+storedPlayerID);
							if(storedPlayerID != gamesparksPlayerID)
							{
								GameBackendService.Log("GameSparks Player ID found in the response is: "+gamesparksPlayerID);
								GameBackendService.Log("Stored GameSparks Player ID is different from the one found in the response. This is not normal.");
							}
						}
					}
					catch (Exception e) 
					{
						GameBackendService.Log("Could not read GameSparks Player ID from the response. Error details: " + e.Message);
					}
				}

				// The player counts as new by default: a read failure keeps true, and a null from
				// GetBoolean becomes true through the ?? below.
				bool? newPlayerStatus = true;
				try 
				{
					newPlayerStatus = response.BaseData.GetBoolean("newPlayer");
				}
				catch (Exception e) 
				{
					GameBackendService.Log("Could not read GameSparks newPlayer from the response. Error details: " + e.Message);
				}
				// Mapping is attempted even when the database is missing. Its request is not
				// awaited, so _onSuccess fires before the mapping reply arrives.
				_setServogramUserIDMapping(persistencyService, newPlayerStatus ?? true);

                if (this._onSuccess != null)
				{
                    this._onSuccess();
				}
			}
            else
            {
				// The error JSON is both appended to the message and kept as rawAsJSON on the
				// exception.
				GameBackendService.Log("Authentication failed! Error details: " + response.Errors.JSON);
				if (this._onError != null)
					this._onError(new GameBackendServiceException("Authentication failed! Error details: " + response.Errors.JSON, response.Errors.JSON));
            }
        }

		private void _setServogramUserIDMapping(IPersistencyService db, bool newUser) 
		{	
			if(db != null) 
			{
				// The stored flag makes mapping one-time: once a mapping reply succeeds, later
				// authentications return here. Without a database the flag can be neither read nor
				// written, so every authentication maps again.
				bool alreadyMapped = db.GetBool("gamesparksServogramMappingSucceeded", false);
				if(alreadyMapped) {
					GameBackendService.Log("GameSparks Player is already mapped with Servogram User");
					return;
				}
				GameBackendService.Log("GameSparks Player is not mapped with Servogram User yet. This will be done now (for the first and only time).");
			}
			else
			{
				GameBackendService.Log("Could not verify whether GameSparls Player is mapped with Servogram user or not; so will do the mapping just to be sure.");
			}
			
			string servogramUserID = GameBackendServiceUtils.GetServogramUserID();

			// No user ID means no request and no flag, so the next successful authentication
			// response tries again.
			if(servogramUserID == null) {
				GameBackendService.Log("Failed to map Servogram User ID with the GameSparks ID. Will try next time.");
				return;
			}

			// newUser is sent as bool.ToString(), so the backend receives "True" or "False".
			LogEventRequest mapRequest = new LogEventRequest();
			mapRequest.SetEventKey("mapUserWithServogram")
					  .SetEventAttribute("servogramUserID", servogramUserID)
					  .SetEventAttribute("newUser", newUser.ToString())
					  .Send((response) => {
						  if(!response.HasErrors) {
						  	  GameBackendService.Log("Successfully mapped Servogram User ID with the GameSparks ID. Response: "+response.JSONString);
							  if(db != null) {
							  	  db.SetBool("gamesparksServogramMappingSucceeded", true, true);
							  }
							  else
							  {
							  	  GameBackendService.Log("DB is not ready; so cannot save the mapping status.");
							  }
						  } else {
						      GameBackendService.Log("Failed to map Servogram User ID with the GameSparks ID due to an error from the backend. Error details: " + response.Errors.JSON);
						  }
					  });
		}

		public void IsPlayerActive(Action<bool, string> onSuccess, Action<GameBackendServiceException> onError)
		{
			// This checks GameSparks' own authenticated state, not any flag kept by this adapter.
			if(!IsAuthenticated)
			{
				onError(new GameBackendServiceException("Device must be authenticated before checking whether the user is active or not."));
				return;
			}

			string servogramUserID = GameBackendServiceUtils.GetServogramUserID();
			if(servogramUserID == null)
			{
				onError(new GameBackendServiceException("Failed to tell whether the player is active or not; because Servogram User ID is null."));
				return;
			}

			LogEventRequest req = new LogEventRequest();
			req.SetEventKey("isPlayerActive")
			   .SetEventAttribute("servogramUserID", servogramUserID)
			   .Send((response) => {
			    	if(!response.HasErrors) {
						GSData isActiveData = response.ScriptData.GetGSData("result").GetGSData("data");
						// GetBoolean returns a nullable bool, so a missing isActive counts as
						// inactive, and the reason is then read from the same data object.
						if(isActiveData.GetBoolean("isActive") == true)
						{
							onSuccess(true, null);
						}
						else
						{
							string reason = response.ScriptData.GetGSData("result").GetGSData("data").GetString("reason");
							onSuccess(false, reason);
						}
					} else {
						onError(new GameBackendServiceException("Failed to tell whether the player is active or not due to an error from the backend. Error details: " + response.Errors.JSON, response.Errors.JSON));
					}
			   });
		}
    }
}
