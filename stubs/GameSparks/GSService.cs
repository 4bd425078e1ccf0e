// Stand-in for the GameSparks service (a game server, not rebuilt): each request is answered on the next frame
// with the reply a run supplies for it, the JSON file <eventKey>.<attribute value>.json or <eventKey>.json
// (LogEventRequest) or <RequestType>.json in the folder the GAMESPARKS_REPLIES environment variable names,
// else with an empty successful reply; getCurrentServerUTC with no such file gets this machine's clock, the time a server
// would give. It holds no game logic.
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks.Api.Requests;
using UnityEngine;

namespace GameSparks.Core
{
    public static class GSService
    {
        public const string REPLIES_VARIABLE = "GAMESPARKS_REPLIES";
        private static readonly Queue<Action> pending = new Queue<Action>();
        private static GameSparksUnity updater;

        internal static void Send(GSRequest request, Action<IDictionary<string, object>> onReply)
        {
            string replyJson = ReadReply(request) ?? ServerTimeReply(request);
            Debug.Log("[GameSparks] " + request.GetType().Name + " " + GSJson.Serialize(request.JSONData) + " -> " + (replyJson == null ? "{}" : replyJson.Trim()));
            IDictionary<string, object> reply = GSJson.Parse(replyJson);
            if (updater == null)
            {
                updater = new GameObject("GameSparks").AddComponent<GameSparksUnity>();
            }
            pending.Enqueue(() => onReply(reply));
        }

        internal static void Deliver()
        {
            int count = pending.Count;
            for (int i = 0; i < count; i++)
                pending.Dequeue()();
        }

        internal static void Clear()
        {
            pending.Clear();
        }

        private static string ServerTimeReply(GSRequest request)
        {
            object eventKey;
            if (!request.JSONData.TryGetValue("eventKey", out eventKey) || !"getCurrentServerUTC".Equals(eventKey)) return null;
            object payload;
            request.JSONData.TryGetValue("callbackPayload", out payload);
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var data = new Dictionary<string, object> { { "callbackPayload", payload }, { "serverUTCAsS", now / 1000.0 }, { "serverUTCAsMS", now } };
            return GSJson.Serialize(new Dictionary<string, object> { { "scriptData", new Dictionary<string, object> { { "result", new Dictionary<string, object> { { "data", data } } } } } });
        }

        private static string ReadReply(GSRequest request)
        {
            string folder = Environment.GetEnvironmentVariable(REPLIES_VARIABLE);
            if (string.IsNullOrEmpty(folder)) return null;
            foreach (string name in request.ReplyNames())
            {
                string path = Path.Combine(folder, name + ".json");
                if (File.Exists(path)) return File.ReadAllText(path);
            }
            return null;
        }
    }

    public class GameSparksUnity : MonoBehaviour
    {
        void Update()
        {
            GSService.Deliver();
        }
    }
}
