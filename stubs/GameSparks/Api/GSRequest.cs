// Stand-in for the GameSparks client SDK: the requests (GSRequest, GSTypedRequest and the request types called).
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public abstract class GSRequest
    {
        private readonly GSRequestData request = new GSRequestData();
        private readonly string requestType;

        protected GSRequest(string requestType)
        {
            this.requestType = requestType;
        }

        public IDictionary<string, object> JSONData { get { return request.BaseData; } }

        internal virtual IEnumerable<string> ReplyNames()
        {
            yield return requestType;
        }
    }

    public abstract class GSTypedRequest<Req, Resp> : GSRequest
        where Req : GSTypedRequest<Req, Resp>
        where Resp : GSTypedResponse
    {
        private readonly Func<IDictionary<string, object>, Resp> responseFactory;

        protected GSTypedRequest(string requestType, Func<IDictionary<string, object>, Resp> responseFactory) : base(requestType)
        {
            this.responseFactory = responseFactory;
        }

        public void Send(Action<Resp> callback)
        {
            GSService.Send(this, reply =>
            {
                Resp response = responseFactory(reply);
                OnResponse(response);
                if (callback != null) callback(response);
            });
        }

        protected virtual void OnResponse(Resp response) { }
    }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        private string eventKey;

        public LogEventRequest() : base("LogEventRequest", data => new LogEventResponse(data)) { }

        public LogEventRequest SetEventKey(string eventKey)
        {
            this.eventKey = eventKey;
            JSONData["eventKey"] = eventKey;
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, string value)
        {
            JSONData[key] = value;
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, long value)
        {
            JSONData[key] = value;
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, GSData value)
        {
            JSONData[key] = value == null ? null : value.BaseData;
            return this;
        }

        internal override IEnumerable<string> ReplyNames()
        {
            foreach (var pair in JSONData)
            {
                if (pair.Key != "eventKey" && pair.Value is string value && value.Length > 0 && value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0)
                    yield return eventKey + "." + value;
            }
            yield return eventKey;
        }
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest", data => new AuthenticationResponse(data))
        {
            JSONData["deviceId"] = GS.Instance.GSPlatform.DeviceId;
        }

        protected override void OnResponse(AuthenticationResponse response)
        {
            if (!response.HasErrors) GS.Authenticated = true;
        }
    }
}
