// Stand-in for the GameSparks client SDK: GSData, a JSON object of the GameSparks wire format.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameSparks.Core
{
    public class GSData
    {
        protected IDictionary<string, object> data;

        public GSData() : this(new Dictionary<string, object>()) { }

        public GSData(IDictionary<string, object> data)
        {
            this.data = data ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> BaseData { get { return data; } }

        public string JSON { get { return GSJson.Serialize(data); } }

        public string GetString(string name)
        {
            object value;
            if (!data.TryGetValue(name, out value) || value == null) return null;
            if (value is string s) return s;
            if (value is IDictionary<string, object> || value is IList<object>) return GSJson.Serialize(value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public GSData GetGSData(string name)
        {
            object value;
            if (!data.TryGetValue(name, out value)) return null;
            if (value is GSData gsData) return gsData;
            IDictionary<string, object> map = value as IDictionary<string, object>;
            return map != null ? new GSData(map) : null;
        }

        public bool? GetBoolean(string name)
        {
            object value;
            if (!data.TryGetValue(name, out value) || value == null) return null;
            if (value is bool b) return b;
            bool parsed;
            return bool.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out parsed) ? parsed : (bool?)null;
        }

        public double? GetDouble(string name)
        {
            object value;
            if (!data.TryGetValue(name, out value) || value == null) return null;
            try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }
            catch (FormatException) { return null; }
        }

        public override string ToString()
        {
            return JSON;
        }
    }
}
