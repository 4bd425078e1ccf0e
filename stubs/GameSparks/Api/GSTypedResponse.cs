// Stand-in for the GameSparks client SDK: the responses (GSTypedResponse and the response types called).
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class GSTypedResponse
    {
        private readonly GSData response;

        public GSTypedResponse(IDictionary<string, object> data)
        {
            response = new GSData(data);
        }

        public GSData BaseData { get { return response; } }

        public string JSONString { get { return response.JSON; } }

        public bool HasErrors { get { return response.BaseData.ContainsKey("error"); } }

        public GSData Errors { get { return response.GetGSData("error"); } }

        public GSData ScriptData { get { return response.GetGSData("scriptData"); } }
    }

    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(IDictionary<string, object> data) : base(data) { }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(IDictionary<string, object> data) : base(data) { }
    }
}
