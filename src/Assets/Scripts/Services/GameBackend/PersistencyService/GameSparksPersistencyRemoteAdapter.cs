/*
 * Stores and reads per-user string values on GameSparks through the getGameData, setGameData,
 * setGameDataPartially and syncDataWithFacebookAuth log events. Each request first checks
 * GS.Authenticated, then fetches the user ID from IUserService. If either fails, the error
 * callback is called and nothing is sent. Namespaced overloads prefix the key, then delegate to or
 * mirror the plain overloads, and ClearData is SetData with an empty string. Replies are read from
 * the result.data object of the script data, and backend errors are passed on with their JSON.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using BrataRen.Framework.Services.User;

namespace BrataRen.Framework.Services.GameBackend.Persistency {
	public class GameSparksPersistencyRemoteAdapter: IPersistencyRemoteAdapter {

		public GameSparksPersistencyRemoteAdapter() {
		}

		/// <summary>
		/// Fallback prefix for the namespaced overloads when they receive a null namespace. The
		/// plain overloads never read it, and a null value here means no prefix.
		/// </summary>
		public string Namespace { get; set; }

		/// <summary>
		/// Clears by writing string.Empty through SetData. It therefore gets the same
		/// authentication and user ID checks and sends a setGameData event rather than a separate
		/// delete.
		/// </summary>
		public void ClearData( string i_dataKey, Action i_onSuccess, Action<GameBackendServiceException> i_onError ) {
			this.SetData( i_dataKey, string.Empty, i_onSuccess, i_onError );
		}

		/// <summary>
		/// Same as the plain ClearData, but the key is prefixed through the namespaced SetData.
		/// </summary>
		public void ClearData( string i_dataKey, string i_dataNamespace, Action i_onSuccess, Action<GameBackendServiceException> i_onError ) {
			this.SetData( i_dataKey, string.Empty, i_dataNamespace, i_onSuccess, i_onError );
		}

		public void GetData( string i_dataKey, Action<string, string> i_onSuccess, Action<GameBackendServiceException> i_onError ) {
            if (!GS.Authenticated)
            {
                i_onError(new GameBackendServiceException("You are not authenticated to the GameSparks service. You must complete the authentication to continue."));
                return;
            }

			// A null ID, whether the lookup threw or returned null, ends the call through
			// i_onError before any request is built.
			string servogramUserID = this._getServogramUserID();
			if( servogramUserID == null ) {
				i_onError( new GameBackendServiceException( "Failed to get data for " + i_dataKey + ", because Servogram User ID could not be get from the user service." ) );
				return;
			}

			LogEventRequest request = new LogEventRequest();
			request.SetEventKey( "getGameData" )
				.SetEventAttribute( "servogramUserID", servogramUserID )
				.SetEventAttribute( "dataKey", i_dataKey )
				.Send( ( response ) => {
					if ( !response.HasErrors ) {
						try {
							// The value is looked up in result.data under the same key that was
							// sent; if reading throws, the catch reports it through i_onError.
							string dataValue = response.ScriptData.GetGSData( "result" ).GetGSData( "data" ).GetString( i_dataKey );

							i_onSuccess( i_dataKey, dataValue );
						} catch( Exception e ) {
							i_onError( new GameBackendServiceException( "Could not read response of GetData. Error details: " + e.Message ) );
						}
					} else {
						i_onError( new GameBackendServiceException( "Could not get game data for " + i_dataKey + ". Error details: " + response.Errors.JSON, response.Errors.JSON ) );
					}
				} );
		}

		/// <summary>
		/// Unlike the plain GetData, the success callback here receives three strings: namespace,
		/// key and value.
		/// </summary>
		public void GetData( string i_dataKey, string dataNamespace, Action<string, string, string> i_onSuccess, Action<GameBackendServiceException> i_onError ) {
            if (!GS.Authenticated)
            {
                i_onError(new GameBackendServiceException("You are not authenticated to the GameSparks service. You must complete the authentication to continue."));
                return;
            }

			string servogramUserID = this._getServogramUserID();
			if( servogramUserID == null ) {
				i_onError( new GameBackendServiceException( "Failed to get data for " + i_dataKey + ", because Servogram User ID could not be get from the user service." ) );
				return;
			}

			var request = new LogEventRequest();
			// Computed once and captured by the reply callback, so the reply is read under the
			// same prefixed key that was sent.
			string namespacedDataKey = this._getNamespacedKey( i_dataKey, dataNamespace );
			request.SetEventKey( "getGameData" )
				.SetEventAttribute( "servogramUserID", servogramUserID )
				.SetEventAttribute( "dataKey", namespacedDataKey )
				.Send( ( response ) => {
					if ( !response.HasErrors ) {
						try {
							string dataValue = response.ScriptData.GetGSData( "result" ).GetGSData( "data" ).GetString( namespacedDataKey );

							// Passes back the namespace argument as given and the unprefixed key,
							// so the namespace stays null here even when the Namespace property
							// supplied the prefix.
							i_onSuccess( dataNamespace, i_dataKey, dataValue );
						} catch( Exception e ) {
							i_onError( new GameBackendServiceException( "Could not read response of GetData. Error details: " + e.Message ) );
						}
					} else {
						i_onError( new GameBackendServiceException( "Could not get game data for " + namespacedDataKey + ". Error details: " + response.Errors.JSON, response.Errors.JSON ) );
					}
				} );
		}


		/// <summary>
		/// Every write ends here: both ClearData overloads and the namespaced SetData call this
		/// method with the final key.
		/// </summary>
		public void SetData( string i_dataKey, string i_dataValue, Action i_onSuccess, Action<GameBackendServiceException> i_onError ) {
			if (!GS.Authenticated){
				i_onError(new GameBackendServiceException("You are not authenticated to the GameSparks service. You must complete the authentication to continue."));
				return;
			}

			string servogramUserID = this._getServogramUserID();
			if( servogramUserID == null ) {
				i_onError( new GameBackendServiceException( "Failed to set data for " + i_dataKey + ", because Servogram User ID could not be get from the user service." ) );
				return;
			}

			LogEventRequest request = new LogEventRequest();
			request.SetEventKey( "setGameData" )
				.SetEventAttribute( "servogramUserID", servogramUserID )
				.SetEventAttribute( "dataKey", i_dataKey )
				.SetEventAttribute( "dataValue", i_dataValue )
				.Send( ( response ) => {
					if ( !response.HasErrors ) {
						i_onSuccess();
					} else {
						i_onError( new GameBackendServiceException( "Could not set game data for " + i_dataKey + ". Error details: " + response.Errors.JSON, response.Errors.JSON ) );
					}
				} );
		}

		public void SetData( string i_dataKey, string i_dataValue, string i_dataNamespace, Action i_onSuccess, Action<GameBackendServiceException> i_onError ) {
			// Prefixes before delegating, so the setGameData event and any error message carry the
			// prefixed key.
			i_dataKey = this._getNamespacedKey( i_dataKey, i_dataNamespace );
			this.SetData( i_dataKey, i_dataValue, i_onSuccess, i_onError );
		}

		/// <summary>
		/// Same checks and reply handling as SetData, but it sends setGameDataPartially; how the
		/// value is merged is left to the backend.
		/// </summary>
		public void SetDataPartially( string i_dataKey, string i_dataValue, Action i_onSuccess, Action<GameBackendServiceException> i_onError ) {
            if (!GS.Authenticated)
            {
                i_onError(new GameBackendServiceException("You are not authenticated to the GameSparks service. You must complete the authentication to continue."));
                return;
            }

			string servogramUserID = this._getServogramUserID();
			if( servogramUserID == null ) {
				i_onError( new GameBackendServiceException( "Failed to set data partially for " + i_dataKey + ", because Servogram User ID could not be get from the user service." ) );
				return;
			}

			LogEventRequest request = new LogEventRequest();
			request.SetEventKey( "setGameDataPartially" )
				.SetEventAttribute( "servogramUserID", servogramUserID )
				.SetEventAttribute( "dataKey", i_dataKey )
				.SetEventAttribute( "dataValue", i_dataValue )
				.Send( ( response ) => {
					if ( !response.HasErrors ) {
						i_onSuccess();
					} else {
						i_onError( new GameBackendServiceException( "Could not set game data for " + i_dataKey + ". Error details: " + response.Errors.JSON, response.Errors.JSON ) );
					}
				} );
		}

		public void SetDataPartially( string i_dataKey, string i_dataValue, string i_dataNamespace, Action i_onSuccess, Action<GameBackendServiceException> i_onError ) {
			// Same prefixing as the namespaced SetData, then hands off to the plain
			// SetDataPartially.
			i_dataKey = this._getNamespacedKey( i_dataKey, i_dataNamespace );
			this.SetDataPartially( i_dataKey, i_dataValue, i_onSuccess, i_onError );
		}

		/// <summary>
		/// Sends the access token to syncDataWithFacebookAuth and returns result.data as a map from
		/// key to string.
		/// </summary>
		public void SyncDataWithFacebookAuth( string i_accessToken, Action<Dictionary<string, string>> i_onSuccess, Action<GameBackendServiceException> i_onError ) {
            if (!GS.Authenticated)
            {
                i_onError(new GameBackendServiceException("You are not authenticated to the GameSparks service. You must complete the authentication to continue."));
                return;
            }

			string servogramUserID = this._getServogramUserID();
			if( servogramUserID == null ) {
				i_onError( new GameBackendServiceException( "Failed to sync data using Facebook Authentication, because Servogram User ID could not be get from the user service." ) );
				return;
			}

			LogEventRequest request = new LogEventRequest();
			request.SetEventKey( "syncDataWithFacebookAuth" )
				.SetEventAttribute( "servogramUserID", servogramUserID )
				.SetEventAttribute( "accessToken", i_accessToken )
				.Send( ( response ) => {
					if ( !response.HasErrors ) {
						try {
							Dictionary<string, string> syncedData = new Dictionary<string, string>();
							foreach ( var pair in response.ScriptData.GetGSData( "result" ).GetGSData( "data" ).BaseData ) {
								// Each value is stored as its ToString() text, so numbers and
								// nested objects arrive as strings.
								syncedData[ pair.Key ] = pair.Value.ToString();
							}

							i_onSuccess( syncedData );
						} catch( Exception e ) {
							// A parse failure is logged and still reported as success with an
							// empty dictionary, so through these callbacks it looks the same as an
							// empty result.
							GameBackendService.Log( "Could not parse response data. Error details: " + e.Message );
							i_onSuccess( new Dictionary<string, string>() );
						}
					} else {
						i_onError( new GameBackendServiceException( "Could not sync game data using Facebook Authentication. Error details: " + response.Errors.JSON, response.Errors.JSON ) );
					}
				} );
		}

		/// <summary>
		/// Returns null when the service lookup or GetUserID throws, after logging the error, and
		/// also when GetUserID itself returns null. Every caller treats null as a failure.
		/// </summary>
		private string _getServogramUserID() {
			try {
				return ServiceLocator.Instance.GetService<IUserService>().GetUserID();
			} catch( Exception e ) {
				GameBackendService.Log( "Could not get the Servogram User ID from the UserService. Error details: " + e.Message );
			}

			return null;
		}

		/// <summary>
		/// A non-null namespace argument wins; otherwise the Namespace property is used; otherwise
		/// there is no prefix. For key "coins": namespace "save" gives "save_coins". A null
		/// namespace with Namespace "profile" gives "profile_coins", and both null gives "coins".
		/// An empty namespace gives "_coins", because only null skips the prefix.
		/// </summary>
		private string _getNamespacedKey( string dataKey, string dataNamespace = null ) {
			string finalNamespace = dataNamespace != null ? dataNamespace : this.Namespace;
			if( finalNamespace != null ) {
				dataKey = finalNamespace + "_" + dataKey;
			}

			return dataKey;
		}

	}
}
