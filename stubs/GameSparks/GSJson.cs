// Stand-in for the GameSparks client SDK: the JSON reading and writing of its wire format.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    public static class GSJson
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(Plain(value));
        }

        public static IDictionary<string, object> Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, object>();
            return FromToken(JToken.Parse(json)) as IDictionary<string, object> ?? new Dictionary<string, object>();
        }

        private static object Plain(object value)
        {
            if (value is GSData gsData) return Plain(gsData.BaseData);
            if (value is IDictionary<string, object> map) return map.ToDictionary(pair => pair.Key, pair => Plain(pair.Value));
            if (value is IList<object> list) return list.Select(Plain).ToList();
            return value;
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var map = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                        map[property.Name] = FromToken(property.Value);
                    return map;
                case JTokenType.Array:
                    return token.Select(FromToken).ToList();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
