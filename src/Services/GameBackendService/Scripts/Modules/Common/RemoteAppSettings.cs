/*
 * Holds application settings deserialized from the backend's settings JSON by field name.
 */
using System.Collections.Generic;

namespace BrataRen.Framework.Services.GameBackend.Common
{
	public class RemoteAppSettings
	{
		public string CurrentVersion;
		public bool ForceUpdate;
		public Dictionary<string, string> DataMap;
	}
}
