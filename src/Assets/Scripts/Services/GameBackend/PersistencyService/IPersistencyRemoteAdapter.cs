/*
 * Contract for a remote key-value store: GetData and SetData each report the outcome through a
 * success callback (GetData passes the key and its value) or an error callback carrying a
 * GameBackendServiceException.
 */
using System;

namespace BrataRen.Framework.Services.GameBackend.Persistency {
	public interface IPersistencyRemoteAdapter {
		void GetData( string i_dataKey, Action<string, string> i_onSuccess, Action<GameBackendServiceException> i_onError );
		void SetData( string i_dataKey, string i_dataValue, Action i_onSuccess, Action<GameBackendServiceException> i_onError );
	}
}
