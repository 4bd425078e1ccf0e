// Stand-in for the GameSparks client SDK: the messages the service pushes (the stand-in service pushes none).
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Messages
{
    public class GSMessage : GSTypedResponse
    {
        public GSMessage(IDictionary<string, object> data) : base(data) { }
    }

    public class TeamChatMessage : GSMessage
    {
        public static Action<TeamChatMessage> Listener;

        public TeamChatMessage(IDictionary<string, object> data) : base(data) { }

        public string Who { get { return BaseData.GetString("who"); } }

        public string Message { get { return BaseData.GetString("message"); } }
    }
}

namespace GameSparks.Api
{
    public static class GSMessageHandler
    {
        public static Action<Messages.GSMessage> _AllMessages;
    }
}
