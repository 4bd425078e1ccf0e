// Stand-in for the GameSparks client SDK: GS, the connection to the GameSparks service. The service itself
// is not rebuilt: GSService answers each request with the reply a run supplies, else with an empty success.
using System;

namespace GameSparks.Core
{
    public static class GS
    {
        public static string Version { get { return "stand-in"; } }

        public static bool Available { get { return true; } }

        public static bool Authenticated { get; internal set; }

        public static Action<bool> GameSparksAvailable;

        public static GSInstance Instance { get; } = new GSInstance();

        public static void Reset()
        {
            Authenticated = false;
            GSService.Clear();
        }
    }

    public class GSInstance
    {
        public GSPlatform GSPlatform { get; } = new GSPlatform();
    }

    public class GSPlatform
    {
        public string DeviceId { get { return "device-" + Environment.MachineName; } }
    }
}
