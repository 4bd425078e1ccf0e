/*
 * In-memory IPersistencyRemoteAdapter built on a dictionary, so data lasts only as long as this
 * instance. Both methods call the success callback right away, before they return, and the error
 * callback is never used.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Services.GameBackend.Persistency {
	public class MockPersistencyRemoteAdapter : IPersistencyRemoteAdapter {
		private readonly Dictionary<string, string> data = new Dictionary<string, string>();

		public void GetData( string i_dataKey, Action<string, string> i_onSuccess, Action<GameBackendServiceException> i_onError ) {
			string dataValue;
			// A missing key is not an error: TryGetValue leaves dataValue null, and success is
			// still reported with that null value.
			data.TryGetValue( i_dataKey, out dataValue );
			i_onSuccess( i_dataKey, dataValue );
		}

		public void SetData( string i_dataKey, string i_dataValue, Action i_onSuccess, Action<GameBackendServiceException> i_onError ) {
			// Writing an existing key overwrites its previous value.
			data[ i_dataKey ] = i_dataValue;
			i_onSuccess();
		}
	}
}
