// Stand-in for the GameSparks client SDK: GSRequestData, the attributes a request sends.
using System.Collections.Generic;
using System.Linq;

namespace GameSparks.Core
{
    public class GSRequestData : GSData
    {
        public GSRequestData() { }

        public GSRequestData(IDictionary<string, object> data) : base(data) { }

        public GSRequestData AddString(string paramName, string value)
        {
            data[paramName] = value;
            return this;
        }

        public GSRequestData AddNumber(string paramName, long value)
        {
            data[paramName] = value;
            return this;
        }

        public GSRequestData AddNumber(string paramName, double value)
        {
            data[paramName] = value;
            return this;
        }

        public GSRequestData AddBoolean(string paramName, bool value)
        {
            data[paramName] = value;
            return this;
        }

        public GSRequestData AddStringList(string paramName, List<string> value)
        {
            data[paramName] = value == null ? null : value.Cast<object>().ToList();
            return this;
        }
    }
}
